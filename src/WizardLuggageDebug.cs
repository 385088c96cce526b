/*
 * A host-only test spawner. While the F8 setting is on, each press of F8 network-spawns the
 * luggage prefab two units in front of the local character. It then logs the spawned object's
 * renderers so a maintainer can see whether the luggage should be visible.
 */
using HarmonyLib;
using Photon.Pun;
using PEAKLib.Core;
using UnityEngine;

namespace WizardsLuggage
{
    internal class WizardLuggageDebug : MonoBehaviour
    {
        /// <summary>
        /// The setting's Value is read on every frame, so a change to the entry applies on the next
        /// frame. GetKeyDown is true only on the frame the key goes down, so holding F8 spawns
        /// once.
        /// </summary>
        private void Update()
        {
            if (Plugin.EnableF8DebugSpawn == null
                || !Plugin.EnableF8DebugSpawn.Value)
                return;
            if (!Input.GetKeyDown(KeyCode.F8))
                return;

            Debug.Log("[Wizard Luggage] F8 PRESSED!");

            // Only the master client spawns. Other players get a warning and nothing is sent.
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogWarning(
                    "[Wizard Luggage] Only host can spawn luggage!"
                );
                return;
            }

            if (Player.localPlayer == null)
            {
                Debug.LogWarning(
                    "[Wizard Luggage] Local player not found!"
                );
                return;
            }

            Character character =
                Player.localPlayer.character;

            if (character == null)
            {
                Debug.LogWarning(
                    "[Wizard Luggage] Character not found!"
                );
                return;
            }

            // The position is two units along the character's facing direction, with the rotation
            // facing the same way. A character at (0, 0, 0) facing +z spawns the luggage at (0, 0,
            // 2).
            Vector3 forward =
                character.transform.forward;

            Vector3 spawnPosition =
                character.transform.position +
                forward * 2f;

            Quaternion spawnRotation =
                Quaternion.LookRotation(forward);

            try
            {
                // This id must match the luggage prefab's name under the mod prefix, as registered
                // in Plugin.
                GameObject spawned =
                    NetworkPrefabManager.SpawnNetworkPrefab(
                        "MivaRo.WizardsLuggage:SyraLixLuggage",
                        spawnPosition,
                        spawnRotation,
                        0
                    );

                Debug.Log(
                    "[Wizard Luggage] SPAWNED: " +
                    spawned.name
                );

                Debug.Log(
                    "[Wizard Luggage] Position: " +
                    spawned.transform.position
                );

                Debug.Log(
                    "[Wizard Luggage] Active: " +
                    spawned.activeInHierarchy
                );

                // Passing true includes inactive children, so the log lists every renderer whether
                // or not it is switched on.
                Renderer[] renderers =
                    spawned.GetComponentsInChildren<Renderer>(true);

                Debug.Log(
                    "[Wizard Luggage] Renderer count: " +
                    renderers.Length
                );

                foreach (var renderer in renderers)
                {
                    Debug.Log(
                        "[Wizard Luggage] Renderer: " +
                        renderer.name +
                        " | Enabled: " +
                        renderer.enabled +
                        " | Active: " +
                        renderer.gameObject.activeInHierarchy +
                        " | Bounds center: " +
                        renderer.bounds.center
                    );
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the spawn or the logging is caught here, so Update keeps
                // running. A null return from the spawn call also surfaces here, as the exception
                // from reading spawned.name.
                Debug.LogError(
                    "[Wizard Luggage] Spawn failed: " +
                    ex
                );
            }
        }
    }
}
