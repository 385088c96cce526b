/*
 * Adds a random surprise when the master client opens wizard luggage with item spawning on. A
 * Harmony postfix on Luggage.OpenLuggageRPC checks the object name, master status and a
 * per-instance set, then starts a coroutine on the plugin object. After a delay, the coroutine
 * reads five configured weights and rolls once across them. If an effect is selected, it
 * network-instantiates that effect's prefab at the luggage's position. The normal opening goes
 * ahead either way; this patch only adds an effect on top of it.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage;

[HarmonyPatch(typeof(Luggage), "OpenLuggageRPC")]
public static class WizardLuggageOpenPatch
{
    /// <summary>
    /// Holds the instances that already had a surprise started. Postfix checks and fills it, so
    /// repeated open calls for one object start at most one coroutine while the object stays in the
    /// set.
    /// </summary>
    private static readonly
        HashSet<Luggage>
            TriggeredLuggage = new();

    /// <summary>
    /// Matched as a substring of the object name, so a name with extra text around it, such as a
    /// clone suffix, still matches.
    /// </summary>
    private const string
        WizardLuggageName =
            "SyraLixLuggage";

    /// <summary>
    /// Harmony passes the opened luggage as __instance and fills spawnItems by matching the patched
    /// method's parameter name.
    /// </summary>
    private static void Postfix(
        Luggage __instance,
        bool spawnItems)
    {
        if (__instance == null)
            return;

        if (!spawnItems)
            return;

        if (!__instance.name.Contains(WizardLuggageName))
            return;

        // Only the master client goes on, so the networked effect is created once for the room
        // rather than once per client.
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (TriggeredLuggage.Contains(
            __instance))
        {
            return;
        }

        TriggeredLuggage.Add(
            __instance);

        Plugin.Instance.LogInfo(
            "[Wizard Surprise] Wizard luggage detected!"
        );

        // The coroutine runs on the plugin's MonoBehaviour, not on the luggage, so it keeps
        // running if the luggage is destroyed; SpawnSurprise checks for that after its delay.
        Plugin.Instance.StartCoroutine(
            SpawnSurprise(
                __instance
            )
        );
    }

    private static IEnumerator SpawnSurprise(
        Luggage luggage)
    {
        Plugin.Instance.LogInfo(
            "[Wizard Surprise] Random selection started!"
        );

        yield return new WaitForSeconds(
            2.3f
        );

        // During the wait the luggage may have been destroyed, which Unity's null check detects,
        // and the master role may have moved to another client, so both are checked again.
        if (luggage == null)
            yield break;

        if (!PhotonNetwork.IsMasterClient)
            yield break;

        // Negative config values are raised to zero so they cannot shrink the cumulative limits
        // below.
        float mushroomChance =
            Mathf.Max(
                0f,
                WizardLuggageConfig
                    .MushroomChance.Value
            );

        float sporeChance =
            Mathf.Max(
                0f,
                WizardLuggageConfig
                    .SporeChance.Value
            );

        float poisonChance =
            Mathf.Max(
                0f,
                WizardLuggageConfig
                    .PoisonChance.Value
            );

        float drowsyChance =
            Mathf.Max(
                0f,
                WizardLuggageConfig
                    .DrowsyChance.Value
            );

        float noSurpriseChance =
            Mathf.Max(
                0f,
                WizardLuggageConfig
                    .NoSurpriseChance.Value
            );

        float totalChance =
            mushroomChance +
            sporeChance +
            poisonChance +
            drowsyChance +
            noSurpriseChance;

        // The roll spans at least 100. When the weights sum to less than 100 they act as
        // percentages, and the leftover range selects nothing; when they sum to more, the range
        // grows so each weight keeps its share of the total. Example: weights 10, 10, 10, 10 and
        // 20 give a total of 60 and a range of 100, so a roll of 60 or more picks no surprise.
        float rollRange =
            Mathf.Max(
                100f,
                totalChance
            );

        Plugin.Instance.LogInfo(
            "[Wizard Surprise] Config chances: "
            + "Mushroom="
            + mushroomChance
            + "%, Spore="
            + sporeChance
            + "%, Poison="
            + poisonChance
            + "%, Drowsy="
            + drowsyChance
            + "%, NoSurprise="
            + noSurpriseChance
            + "%"
        );

        Plugin.Instance.LogInfo(
            "[Wizard Surprise] Total: "
            + totalChance.ToString("F2")
            + "% | Roll range: "
            + rollRange.ToString("F2")
        );

        // Only reached when every clamped weight is zero; with no bands to land in, no roll is
        // made.
        if (totalChance <= 0f)
        {
            Plugin.Instance.LogInfo(
                "[Wizard Surprise] All chances are zero. Normal opening."
            );

            yield break;
        }

        float roll =
            Random.Range(
                0f,
                rollRange
            );

        string prefabId =
            "";

        string surpriseName =
            "";

        // Cumulative band check: each branch adds its weight to currentLimit and takes the first
        // band the roll falls under. Example with 10, 10, 10, 10 and 20: the limits are 10, 20,
        // 30, 40 and 60, so a roll of 35 fails the first three and selects Drowsy Cloud.
        float currentLimit =
            0f;

        currentLimit +=
            mushroomChance;

        if (roll < currentLimit)
        {
            prefabId =
                Plugin.MushroomExplosionPrefabId;

            surpriseName =
                "Mushroom Explosion";
        }
        else
        {
            currentLimit +=
                sporeChance;

            if (roll < currentLimit)
            {
                prefabId =
                    Plugin.SporeCloudPrefabId;

                surpriseName =
                    "Spore Cloud";
            }
            else
            {
                currentLimit +=
                    poisonChance;

                if (roll < currentLimit)
                {
                    prefabId =
                        Plugin.PoisonCloudPrefabId;

                    surpriseName =
                        "Poison Cloud";
                }
                else
                {
                    currentLimit +=
                        drowsyChance;

                    if (roll < currentLimit)
                    {
                        prefabId =
                            Plugin.DrowsyCloudPrefabId;

                        surpriseName =
                            "Drowsy Cloud";
                    }
                    else
                    {
                        currentLimit +=
                            noSurpriseChance;

                        // The explicit no-surprise band sets only a name; prefabId stays empty, so
                        // it ends as a normal opening, just like a roll past every band.
                        if (roll < currentLimit)
                        {
                            surpriseName =
                                "No Surprise";
                        }
                    }
                }
            }
        }

        // An empty name means the roll fell past all bands, which is also logged as No Surprise.
        Plugin.Instance.LogInfo(
            "[Wizard Surprise] Roll: "
            + roll.ToString("F2")
            + " / "
            + rollRange.ToString("F2")
            + " | Selected: "
            + (
                string.IsNullOrEmpty(
                    surpriseName
                )
                ?
                "No Surprise"
                :
                surpriseName
              )
        );

        if (string.IsNullOrEmpty(
            prefabId))
        {
            Plugin.Instance.LogInfo(
                "[Wizard Surprise] Normal opening. No surprise."
            );

            yield break;
        }

        // Instantiating by id needs the id registered with the network prefab manager, so an
        // unregistered id is logged and skipped without an attempt.
        if (!PEAKLib.Core.NetworkPrefabManager
            .HasNetworkPrefab(prefabId))
        {
            Plugin.Instance.LogError(
                "[Wizard Surprise] Prefab not registered: "
                + prefabId
            );

            yield break;
        }

        GameObject spawnedEffect;

        try
        {
            // The effect is created by the master client at the luggage's current position, with
            // identity rotation and in group 0.
            spawnedEffect =
                PhotonNetwork.Instantiate(
                    prefabId,
                    luggage.transform.position,
                    Quaternion.identity,
                    0
                );
        }
        catch (System.Exception ex)
        {
            Plugin.Instance.LogError(
                "[Wizard Surprise] Spawn exception: "
                + ex
            );

            yield break;
        }

        // A null result is only logged; nothing is retried.
        if (spawnedEffect != null)
        {
            Plugin.Instance.LogInfo(
                "[Wizard Surprise] "
                + surpriseName
                + " spawned successfully!"
            );
        }
        else
        {
            Plugin.Instance.LogError(
                "[Wizard Surprise] Instantiate returned NULL: "
                + surpriseName
            );
        }
    }
}
