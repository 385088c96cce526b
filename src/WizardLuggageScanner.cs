/*
 * Replaces a random share of closed, scene-placed luggage in the current map segment with
 * networked wizard luggage, on the master client only. Update checks room, master status, config,
 * map readiness and excluded segments, then waits out a five-second timer before handing the
 * segment to ProcessCurrentSegment. That method filters candidate bags and rolls the configured
 * chance. It picks a random count and a random subset, spawns the wizard prefab at each chosen
 * bag's position and rotation, and destroys the original. Segments are keyed by their parent
 * object's instance ID in processedLocations, so one scanner never handles a segment twice.
 */
using System.Collections.Generic;
using Photon.Pun;
using PEAKLib.Core;
using UnityEngine;

namespace WizardsLuggage
{
    internal class WizardLuggageScanner : MonoBehaviour
    {
        /// <summary>
        /// Key used both for the registration check in Update and for every spawn.
        /// </summary>
        private const string WizardLuggagePrefab =
            "MivaRo.WizardsLuggage:SyraLixLuggage";

        /// <summary>
        /// Instance IDs of segment parents that are finished, either by a failed chance roll or by
        /// a completed pass. Segments where no candidates were found stay out of this set and are
        /// scanned again.
        /// </summary>
        private readonly HashSet<int> processedLocations =
            new HashSet<int>();

        /// <summary>
        /// Accumulates only on frames that pass every check in Update. It is not reset when the
        /// segment changes, so leftover time carries over to the next segment.
        /// </summary>
        private float scanTimer = 0f;
        /// <summary>
        /// Kept separate from scanTimer so status logging continues every five seconds even when a
        /// check in Update returns early.
        /// </summary>
        private float debugTimer = 0f;

        private const float ScanInterval = 5f;

        private void Awake()
        {
            Debug.Log(
                "[Wizard Luggage] SCANNER AWAKE!"
            );
        }

        private void Update()
        {
            debugTimer += Time.deltaTime;

            if (debugTimer >= 5f)
            {
                debugTimer = 0f;

                Debug.Log(
                    $"[Wizard Luggage] SCANNER STATUS | " +
                    $"Master: {PhotonNetwork.IsMasterClient} | " +
                    $"InRoom: {PhotonNetwork.InRoom} | " +
                    $"Map: {MapHandler.ExistsAndInitialized} | " +
                    $"Enabled: {WizardLuggageConfig.Enabled.Value}"
                );

                // Segment details are logged only under the same initialization condition Update
                // requires before it reads CurrentMapSegment.
                if (MapHandler.ExistsAndInitialized)
                {
                    GameObject parent =
                        MapHandler.CurrentMapSegment.segmentParent;

                    Debug.Log(
                        $"[Wizard Luggage] SEGMENT CHECK | " +
                        $"Segment: {MapHandler.CurrentSegmentNumber} | " +
                        $"Parent exists: {parent != null} | " +
                        $"Parent name: {(parent != null ? parent.name : "NULL")} | " +
                        $"Processed: {parent != null && processedLocations.Contains(parent.GetInstanceID())}"
                    );
                }
            }


            // Only the master client inside a room performs replacements.
            if (
                !PhotonNetwork.InRoom ||
                !PhotonNetwork.IsMasterClient
            ) return;

            if (!WizardLuggageConfig.Enabled.Value)
                return;

            if (!MapHandler.ExistsAndInitialized)
                return;

            Segment currentSegment =
                MapHandler.CurrentSegmentNumber;

            if (
                currentSegment == Segment.SecretArea ||
                currentSegment == Segment.TheScoutmasters
            )
            {
                return;
            }

            GameObject currentSegmentParent =
                MapHandler.CurrentMapSegment.segmentParent;

            if (currentSegmentParent == null)
                return;

            // The parent's instance ID identifies the segment in processedLocations. Unity
            // instance IDs are unique only within the running session.
            int locationID =
                currentSegmentParent.GetInstanceID();

            if (processedLocations.Contains(locationID))
                return;

            // The timer advances only after all checks above pass, so an already processed segment
            // adds no time.
            scanTimer += Time.deltaTime;

            if (scanTimer < ScanInterval)
                return;

            // The timer is reset before the prefab check, so a missing registration is checked
            // again five seconds later rather than every frame.
            scanTimer = 0f;

            if (!NetworkPrefabManager.HasNetworkPrefab(
                    WizardLuggagePrefab))
            {
                return;
            }

            ProcessCurrentSegment(
                currentSegment,
                currentSegmentParent,
                locationID
            );
        }

        /// <summary>
        /// Runs one replacement pass for a segment. When no candidates exist it returns without
        /// marking the segment, so Update retries after another interval. It marks the segment once
        /// the chance roll fails or the pass completes, however many replacements succeeded.
        /// </summary>
        private void ProcessCurrentSegment(
            Segment segment,
            GameObject segmentParent,
            int locationID)
        {
            if (segmentParent == null)
                return;

            // Confirms the segment passed in is still the current one before any bag is touched.
            if (MapHandler.CurrentSegmentNumber != segment)
                return;

            if (MapHandler.CurrentMapSegment.segmentParent
                != segmentParent)
            {
                return;
            }

            // Includes inactive luggage so the log lists every bag; inactive ones are then dropped
            // by the filter below.
            Luggage[] allLuggage =
            segmentParent
                .GetComponentsInChildren<Luggage>(
                    true
                );

            List<Luggage> normalLuggage =
                new List<Luggage>();

            foreach (Luggage luggage in allLuggage)
            {
                if (luggage == null)
                {
                    continue;
                }

                PhotonView photonView =
                    luggage.GetComponent<PhotonView>();

                Debug.Log(
                    $"[Wizard Luggage] BAG FOUND | " +
                    $"Name: {luggage.name} | " +
                    $"Type: {luggage.GetType().FullName} | " +
                    $"Active: {luggage.gameObject.activeInHierarchy} | " +
                    $"IsOpen: {luggage.IsOpen} | " +
                    $"PhotonView: {photonView != null} | " +
                    $"ViewID: {(photonView != null ? photonView.ViewID : 0)} | " +
                    $"IsRoomView: {photonView != null && photonView.IsRoomView} | " +
                    $"IsMine: {photonView != null && photonView.IsMine}"
                );

                if (!luggage.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (luggage.IsOpen)
                {
                    continue;
                }

                // Skips wizard luggage, recognized by name, so a replaced bag is never replaced
                // again.
                if (
                    luggage.name.Contains(
                        "SyraLixLuggage"
                    )
                )
                {
                    continue;
                }

                // Only scene room views with an assigned ViewID qualify, and only those this
                // client owns, because the original is later removed with PhotonNetwork.Destroy.
                if (photonView == null ||
                    photonView.ViewID == 0 ||
                    !photonView.IsRoomView)
                {
                    continue;
                }

                if (!photonView.IsMine)
                {
                    continue;
                }

                normalLuggage.Add(luggage);
            }

            Debug.Log(
                $"[Wizard Luggage] LOCATION SCAN | " +
                $"Segment: {segment} | " +
                $"Found: {allLuggage.Length} | " +
                $"Candidates: {normalLuggage.Count}"
            );

            if (normalLuggage.Count == 0)
            {
                Debug.Log(
                    "[Wizard Luggage] No suitable luggage found. Retrying."
                );

                return;
            }

            // The config percent is clamped to 0..100, and a failed roll marks the segment, so
            // each segment gets one roll. A roll of 42.7 against a chance of 30 fails; a chance of
            // 0 always fails, since every roll is at least 0.
            float spawnChance =
                Mathf.Clamp(
                    WizardLuggageConfig.SpawnChance.Value,
                    0f,
                    100f
                );

            if (Random.Range(0f, 100f) >= spawnChance)
            {
                processedLocations.Add(locationID);

                Debug.Log(
                    "[Wizard Luggage] Spawn chance failed."
                );

                return;
            }

            // Negative config values become 0, and reversed bounds are swapped: MinAmount 3 with
            // MaxAmount 1 gives the range 1..3.
            int minimum =
                Mathf.Max(
                    0,
                    WizardLuggageConfig.MinAmount.Value
                );

            int maximum =
                Mathf.Max(
                    0,
                    WizardLuggageConfig.MaxAmount.Value
                );

            if (minimum > maximum)
            {
                int swap = minimum;
                minimum = maximum;
                maximum = swap;
            }

            // Integer Random.Range excludes its upper bound, hence maximum + 1. The result is then
            // capped by the candidate count, so 3 drawn with 2 candidates gives 2. A result of 0
            // replaces nothing but still marks the segment.
            int amountToSpawn =
                Random.Range(
                    minimum,
                    maximum + 1
                );

            amountToSpawn =
                Mathf.Min(
                    amountToSpawn,
                    normalLuggage.Count
                );

            Debug.Log(
                $"[Wizard Luggage] Selected replacements: {amountToSpawn}"
            );

            // Fisher-Yates shuffle
            for (
                int i = normalLuggage.Count - 1;
                i > 0;
                i--
            )
            {
                // Drawing from 0..i inclusive makes every ordering equally likely, so the first
                // amountToSpawn entries form a uniform random subset.
                int randomIndex =
                    Random.Range(0, i + 1);

                Luggage temp =
                    normalLuggage[i];

                normalLuggage[i] =
                    normalLuggage[randomIndex];

                normalLuggage[randomIndex] =
                    temp;
            }

            int successfulSpawns = 0;

            for (
                int i = 0;
                i < amountToSpawn;
                i++
            )
            {
                Luggage originalBag =
                    normalLuggage[i];

                // Unity's overloaded null check also catches a bag destroyed since the scan.
                if (originalBag == null)
                    continue;

                Vector3 position =
                    originalBag.transform.position;

                Quaternion rotation =
                    originalBag.transform.rotation;

                try
                {
                    // The new bag is spawned before the original is destroyed, so a failed spawn
                    // leaves the original bag in place.
                    GameObject wizardBag =
                        NetworkPrefabManager.SpawnNetworkPrefab(
                            WizardLuggagePrefab,
                            position,
                            rotation
                        );

                    if (wizardBag == null)
                    {
                        Debug.LogError(
                            "[Wizard Luggage] Spawn returned NULL!"
                        );
                        continue;
                    }

                    PhotonView wizardPhotonView =
                        wizardBag.GetComponent<PhotonView>();

                    // When the new bag has no valid view, the original is kept and the new bag is
                    // not counted.
                    if (
                        wizardPhotonView == null ||
                        wizardPhotonView.ViewID == 0)
                    {
                        Debug.LogError(
                            "[Wizard Luggage] New bag has " +
                            "no valid PhotonView!"
                        );
                        continue;
                    }

                    string originalName =
                        originalBag.name;

                    PhotonNetwork.Destroy(
                        originalBag.gameObject
                    );

                    successfulSpawns++;

                    Debug.Log(
                        $"[Wizard Luggage] REPLACED | " +
                        $"Original: {originalName} | " +
                        $"New: {wizardBag.name} | " +
                        $"Position: {position} | " +
                        $"ViewID: " +
                        $"{wizardPhotonView.ViewID}"
                    );
                }
                catch (System.Exception e)
                {
                    // Errors are caught per bag, so one failure does not stop the remaining
                    // replacements.
                    Debug.LogError(
                        "[Wizard Luggage] Replacement error: " +
                        e
                    );
                }
            }

            // The segment is marked whatever the success count, so failed replacements are not
            // retried.
            processedLocations.Add(locationID);

            Debug.Log(
                $"[Wizard Luggage] FINISHED | " +
                $"Replaced: {successfulSpawns} | " +
                $"Selected: {amountToSpawn}"
            );
        }
    }
}
