/*
 * Scatters networked wizard luggage onto random walkable surfaces of each map segment, driven from
 * MapHandler.Update on the master client. Tick limits polling to every half second and passes the
 * current segment to TrySpawnForSegment. On its first visit to a segment, that method rolls how
 * many bags the segment gets and stores the count in PendingSpawns. Each poll rebuilds the segment
 * bounds and collider set, casts random downward rays, checks slope and clearance, and spawns
 * until the count is met or the attempts run out. ResetRun clears all of this state when a new map
 * is initialized.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using PEAKLib.Core;
using UnityEngine;

namespace WizardsLuggage
{
    internal static class WizardLuggageSpawnManager
    {
        /// <summary>
        /// Key passed to NetworkPrefabManager.SpawnNetworkPrefab for every random spawn.
        /// </summary>
        private const string PrefabKey =
            "MivaRo.WizardsLuggage:SyraLixLuggage";

        /// <summary>
        /// Segment indices needing no further spawns this run. Because the class is static the set
        /// lasts across polls, and only ResetRun clears it.
        /// </summary>
        private static readonly HashSet<int> ProcessedSegments =
            new HashSet<int>();

        /// <summary>
        /// Unscaled time before which Tick does nothing. It is 0 after ResetRun, so the first poll
        /// of a map runs at once.
        /// </summary>
        private static float nextPollTime;

        private const float PollInterval = 0.5f;
        /// <summary>
        /// Each owed bag gets 50 surface searches per poll; 3 owed bags allow 150 attempts.
        /// </summary>
        private const int AttemptsPerItem = 50;
        /// <summary>
        /// Extra height above the bounds for the first ray's start, and extra reach below the
        /// bounds for every ray.
        /// </summary>
        private const float RayHeight = 5f;
        /// <summary>
        /// Minimum upward component of a hit normal; 0.55 accepts slopes up to about 56 degrees
        /// from horizontal.
        /// </summary>
        private const float MinimumGroundNormal = 0.55f;
        /// <summary>
        /// Number of rays tried down one random x,z column before that column is given up.
        /// </summary>
        private const int VerticalSamples = 5;

        /// <summary>
        /// int.MinValue never matches a real index, so the first segment seen is always logged.
        /// </summary>
        private static int lastLoggedSegment = int.MinValue;

        /// <summary>
        /// Clears all per-run state, bags still owed included, so a new map starts with no segment
        /// processed.
        /// </summary>
        public static void ResetRun()
        {
            ProcessedSegments.Clear();
            PendingSpawns.Clear();
            nextPollTime = 0f;
            lastLoggedSegment = int.MinValue;

            Debug.Log(
                "[Wizard Luggage] New run: spawn history reset."
            );
        }

        public static void Tick()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;

            if (!PhotonNetwork.InRoom)
                return;

            if (!WizardLuggageConfig.Enabled.Value)
                return;

            if (!MapHandler.ExistsAndInitialized)
                return;

            // Unscaled time keeps the half-second poll independent of the game's time scale.
            if (Time.unscaledTime < nextPollTime)
                return;

            nextPollTime =
                Time.unscaledTime + PollInterval;

            int currentSegment =
                (int)MapHandler.CurrentSegmentNumber;

            // Negative indices and the two excluded segments never receive random spawns.
            if (
                currentSegment < 0 ||
                MapHandler.CurrentSegmentNumber == Segment.SecretArea ||
                MapHandler.CurrentSegmentNumber == Segment.TheScoutmasters
            )
            {
                return;
            }

            if (currentSegment != lastLoggedSegment)
            {
                lastLoggedSegment = currentSegment;

                Debug.Log(
                    $"[Wizard Luggage] Random surface spawn: " +
                    $"segment {currentSegment}"
                );
            }

            // Called on every poll; processed segments return at once inside TrySpawnForSegment.
            TrySpawnForSegment(currentSegment);
        }

        /// <summary>
        /// Builds one world-space box around the enabled, non-trigger colliders and enabled
        /// renderers of the segment parent, plus the campfire if present. It refills
        /// SegmentColliders as a side effect, so it must run before TryFindRandomSurface. Only the
        /// parent's colliders are collected, so a surface belonging only to the campfire is never
        /// chosen. Returns false when nothing valid was found.
        /// </summary>
        private static bool TryGetSegmentBounds(
            GameObject segmentParent,
            GameObject segmentCampfire,
            out Bounds bounds)
        {
            bounds = default;
            bool initialized = false;

            if (segmentParent == null)
                return false;

            // Cleared on each call so colliders from a previous segment cannot be accepted as
            // ground.
            SegmentColliders.Clear();

            AddBoundsFromRoot(
                segmentParent,
                ref bounds,
                ref initialized,
                collectColliders: true
            );

            if (segmentCampfire != null)
            {
                AddBoundsFromRoot(
                    segmentCampfire,
                    ref bounds,
                    ref initialized,
                    collectColliders: false
                );
            }

            return initialized;
        }

        /// <summary>
        /// Grows bounds over the valid colliders and renderers under root. Inactive children are
        /// fetched but then skipped by the activeInHierarchy test.
        /// </summary>
        private static void AddBoundsFromRoot(
            GameObject root,
            ref Bounds bounds,
            ref bool initialized,
            bool collectColliders)
        {
            Collider[] colliders =
                root.GetComponentsInChildren<Collider>(true);

            foreach (Collider collider in colliders)
            {
                if (
                    collider == null ||
                    !collider.enabled ||
                    !collider.gameObject.activeInHierarchy ||
                    collider.isTrigger
                )
                {
                    continue;
                }

                if (collectColliders)
                    SegmentColliders.Add(collider);

                // The first valid box replaces the default instead of being merged into it.
                // Default Bounds sits at the world origin and would otherwise stretch the box to
                // include it.
                if (!initialized)
                {
                    bounds = collider.bounds;
                    initialized = true;
                }
                else
                {
                    bounds.Encapsulate(collider.bounds);
                }
            }

            // Renderers widen the box but never enter SegmentColliders, so a mesh without a
            // collider can extend the search area but never serve as ground.
            Renderer[] renderers =
                root.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                if (
                    renderer == null ||
                    !renderer.enabled ||
                    !renderer.gameObject.activeInHierarchy
                )
                {
                    continue;
                }

                if (!initialized)
                {
                    bounds = renderer.bounds;
                    initialized = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
        }

        /// <summary>
        /// Reused result buffer with no allocation per ray; a ray with more than 256 hits reports
        /// only 256 of them.
        /// </summary>
        private static readonly RaycastHit[] RaycastBuffer =
            new RaycastHit[256];

        private static readonly Collider[] OverlapBuffer =
            new Collider[128];

        /// <summary>
        /// Colliders of the current segment parent; TryFindRandomSurface accepts a hit only on one
        /// of these.
        /// </summary>
        private static readonly HashSet<Collider> SegmentColliders =
            new HashSet<Collider>();

        /// <summary>
        /// Checks a bag-sized box above the candidate point for any non-trigger collider other than
        /// the ground that was hit. With half extents 0.35, 0.55, 0.35 centred 0.6 up, the box
        /// spans 0.05 to 1.15 units above the point and 0.7 units across.
        /// </summary>
        private static bool HasClearance(
            Vector3 position,
            Collider groundCollider)
        {
            Vector3 center =
                position + Vector3.up * 0.6f;

            Vector3 halfExtents =
                new Vector3(0.35f, 0.55f, 0.35f);

            int count =
                Physics.OverlapBoxNonAlloc(
                    center,
                    halfExtents,
                    OverlapBuffer,
                    Quaternion.identity,
                    Physics.DefaultRaycastLayers,
                    QueryTriggerInteraction.Ignore
                );

            // A full buffer may mean overlaps were dropped, so the spot counts as blocked.
            if (count >= OverlapBuffer.Length)
                return false;

            for (int i = 0; i < count; i++)
            {
                Collider collider = OverlapBuffer[i];

                if (collider == null)
                    continue;

                // The ground collider can reach into the box on uneven ground, so it alone does
                // not block the spot.
                if (collider == groundCollider)
                    continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks one random x,z column inside the bounds and casts up to VerticalSamples rays down
        /// it. For each ray it keeps the nearest hit on a segment collider that is flat enough and
        /// within 2 units of the bounds' vertical range, then requires clearance above that hit.
        /// The first accepted hit gives a position just off the surface and a rotation aligned to
        /// its normal with random yaw. Otherwise it returns false with a zero position and identity
        /// rotation.
        /// </summary>
        private static bool TryFindRandomSurface(
            Bounds bounds,
            out Vector3 position,
            out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;

            float x =
                Random.Range(
                    bounds.min.x,
                    bounds.max.x
                );

            float z =
                Random.Range(
                    bounds.min.z,
                    bounds.max.z
                );

            for (int sample = 0; sample < VerticalSamples; sample++)
            {
                float startHeight;

                // First sample is near the top.
                // Remaining samples are random vertical layers.
                if (sample == 0)
                {
                    startHeight =
                        bounds.max.y + RayHeight;
                }
                else
                {
                    // Starting inside the bounds lets a ray reach floors under overhangs that the
                    // top ray would hit first.
                    startHeight =
                        Random.Range(
                            bounds.min.y + 0.5f,
                            bounds.max.y
                        );
                }

                Vector3 rayStart =
                    new Vector3(
                        x,
                        startHeight,
                        z
                    );

                // From any start, the ray reaches RayHeight below the bottom of the bounds. With
                // bounds y 10..60, the top ray starts at 65 with length 60 and ends at 5. The
                // 1-unit minimum keeps the length positive.
                float rayLength =
                    Mathf.Max(
                        1f,
                        startHeight -
                        bounds.min.y +
                        RayHeight
                    );

                int hitCount =
                    Physics.RaycastNonAlloc(
                        rayStart,
                        Vector3.down,
                        RaycastBuffer,
                        rayLength,
                        Physics.DefaultRaycastLayers,
                        QueryTriggerInteraction.Ignore
                    );

                if (hitCount == 0)
                    continue;

                // Always select the closest valid hit along
                // the ray. No sorting required.
                float closestDistance =
                    float.MaxValue;

                RaycastHit closestHit = default;
                bool validHitFound = false;

                for (int i = 0; i < hitCount; i++)
                {
                    RaycastHit hit =
                        RaycastBuffer[i];

                    if (hit.collider == null)
                        continue;

                    if (!SegmentColliders.Contains(
                            hit.collider))
                    {
                        continue;
                    }

                    if (hit.distance >= closestDistance)
                        continue;

                    if (hit.normal.y < MinimumGroundNormal)
                        continue;

                    // Hits more than 2 units above or below the bounds are rejected.
                    if (
                        hit.point.y <
                        bounds.min.y - 2f
                        ||
                        hit.point.y >
                        bounds.max.y + 2f)
                    {
                        continue;
                    }

                    closestDistance = hit.distance;
                    closestHit = hit;
                    validHitFound = true;
                }

                if (!validHitFound)
                    continue;

                // The point is lifted 0.05 units along the normal so the bag does not start inside
                // the surface.
                Vector3 candidatePosition =
                    closestHit.point +
                    closestHit.normal * 0.05f;

                if (!HasClearance(
                        candidatePosition,
                        closestHit.collider))
                    continue;

                position =
                    candidatePosition;

                Quaternion surfaceAlignment =
                    Quaternion.FromToRotation(
                        Vector3.up,
                        closestHit.normal
                    );

                float yaw =
                    Random.Range(
                        0f,
                        360f
                    );

                // Yaw is applied in the surface-aligned frame, so the bag turns about the surface
                // normal rather than world up.
                rotation =
                    surfaceAlignment *
                    Quaternion.Euler(
                        0f,
                        yaw,
                        0f
                    );

                return true;
            }

            return false;
        }

        /// <summary>
        /// Bags still owed per segment index between polls. An entry exists only while a segment
        /// has rolled a nonzero count that has not all spawned.
        /// </summary>
        private static readonly Dictionary<int, int>
            PendingSpawns =
            new Dictionary<int, int>();

        /// <summary>
        /// Rolls how many bags a segment gets: first a count between the clamped amounts, then one
        /// independent percent roll per bag. Both amounts are clamped to 1..6, with the maximum
        /// never below the minimum. So MinAmount 0 with MaxAmount 10 gives 1..6, and MinAmount 4
        /// with MaxAmount 2 gives exactly 4. With 4 bags at 50%, anywhere from 0 to 4 pass.
        /// </summary>
        private static int
            CalculateSuccessfulSpawnChecks(
                int segmentIndex)
        {
            int minimumAmount =
                Mathf.Clamp(
                    WizardLuggageConfig
                        .MinAmount.Value,
                    1,
                    6
                );

            int maximumAmount =
                Mathf.Clamp(
                    WizardLuggageConfig
                        .MaxAmount.Value,
                    minimumAmount,
                    6
                );

            // The + 1 is needed because integer Random.Range excludes its upper bound.
            int potentialLuggageCount =
                Random.Range(
                    minimumAmount,
                    maximumAmount + 1
                );

            float individualSpawnChance =
                Mathf.Clamp(
                    WizardLuggageConfig
                        .SpawnChance.Value,
                    0f,
                    100f
                );

            int successfulChecks = 0;

            Debug.Log(
                $"[Wizard Luggage] Starting individual " +
                $"spawn checks. | " +
                $"Segment: {segmentIndex} | " +
                $"Potential luggage: " +
                $"{potentialLuggageCount} | " +
                $"Individual chance: " +
                $"{individualSpawnChance}%"
            );

            for (
                int i = 0;
                i < potentialLuggageCount;
                i++)
            {
                float roll =
                    Random.Range(
                        0f,
                        100f
                    );

                // A chance of 0 never passes, since no roll is below 0.
                bool passed =
                    roll < individualSpawnChance;

                Debug.Log(
                    $"[Wizard Luggage] " +
                    $"Chance check " +
                    $"{i + 1}/" +
                    $"{potentialLuggageCount} | " +
                    $"Roll: {roll:F2} | " +
                    $"Chance: " +
                    $"{individualSpawnChance} | " +
                    $"Result: " +
                    $"{(passed ? "PASSED" : "FAILED")}"
                );

                if (passed)
                {
                    successfulChecks++;
                }
            }

            Debug.Log(
                $"[Wizard Luggage] " +
                $"Segment {segmentIndex} | " +
                $"Potential: {potentialLuggageCount} | " +
                $"Passed: {successfulChecks}"
            );

            return successfulChecks;
        }

        /// <summary>
        /// Spawns the bags owed to the given segment, on the master client and only while that
        /// segment is current. The count is rolled once per segment and kept in PendingSpawns, so
        /// later polls retry placing the rest without rolling again. The segment is marked
        /// processed only when nothing was rolled or everything owed has spawned.
        /// </summary>
        public static void TrySpawnForSegment(
            int segmentIndex)
        {
            if (ProcessedSegments.Contains(
                    segmentIndex))
            {
                return;
            }

            // Checked again because this public method can be called without Tick's guards.
            if (!PhotonNetwork.IsMasterClient)
                return;

            if (!MapHandler.ExistsAndInitialized)
                return;

            if (
                MapHandler.CurrentSegmentNumber ==
                Segment.SecretArea ||
                MapHandler.CurrentSegmentNumber ==
                Segment.TheScoutmasters)
            {
                return;
            }

            MapHandler.MapSegment currentSegment =
                MapHandler.CurrentMapSegment;

            if (currentSegment == null ||
                currentSegment.segmentParent == null)
            {
                return;
            }

            GameObject segmentParent =
                currentSegment.segmentParent;

            GameObject segmentCampfire =
                currentSegment.segmentCampfire;

            // Bounds and SegmentColliders are rebuilt on every poll, so the search follows
            // colliders that appear or toggle while the segment is current.
            if (!TryGetSegmentBounds(
                    segmentParent,
                    segmentCampfire,
                    out Bounds bounds))
            {
                Debug.LogWarning(
                    "[Wizard Luggage] Could not get segment bounds."
                );
                return;
            }

            // First attempt for this segment:
            // roll the individual chances once.
            if (!PendingSpawns.ContainsKey(
                    segmentIndex))
            {
                int confirmedSpawns =
                    CalculateSuccessfulSpawnChecks(
                        segmentIndex
                    );

                PendingSpawns[
                    segmentIndex] =
                    confirmedSpawns;

                // Immediately mark segments that
                // selected zero luggage items as
                // completed. No further processing needed.
                if (confirmedSpawns <= 0)
                {
                    PendingSpawns.Remove(
                        segmentIndex
                    );

                    ProcessedSegments.Add(
                        segmentIndex
                    );

                    Debug.Log(
                        $"[Wizard Luggage] " +
                        $"Segment {segmentIndex}: " +
                        $"no luggage passed " +
                        $"individual spawn checks."
                    );

                    return;
                }
            }

            int remainingSpawns =
                PendingSpawns[segmentIndex];

            int successfulSpawns = 0;

            // The budget follows the bags still owed: 2 remaining at 50 attempts each allows 100
            // tries this poll.
            int maximumAttempts =
                remainingSpawns *
                AttemptsPerItem;

            Debug.Log(
                $"[Wizard Luggage] Searching surfaces. | " +
                $"Segment: {segmentIndex} | " +
                $"Biome: {currentSegment.biome} | " +
                $"Requested: {remainingSpawns} | " +
                $"Attempts: {maximumAttempts} | " +
                $"Bounds: {bounds}"
            );

            for (
                int attempt = 0;
                attempt < maximumAttempts &&
                successfulSpawns < remainingSpawns;
                attempt++)
            {
                // Stop once the map is gone or the
                // group has moved on to another segment.
                if (
                    !MapHandler.ExistsAndInitialized ||
                    MapHandler.CurrentSegmentNumber !=
                        (Segment)segmentIndex
                )
                {
                    // Returning here skips the bookkeeping below, leaving the PendingSpawns entry
                    // as it was before this poll.
                    return;
                }

                if (!TryFindRandomSurface(
                        bounds,
                        out Vector3 position,
                        out Quaternion rotation))
                {
                    continue;
                }

                try
                {
                    GameObject spawnedObject =
                        NetworkPrefabManager
                            .SpawnNetworkPrefab(
                                PrefabKey,
                                position,
                                rotation
                            );

                    // A null result uses up an attempt without counting as a spawn.
                    if (spawnedObject == null)
                        continue;

                    successfulSpawns++;

                    Debug.Log(
                        $"[Wizard Luggage] RANDOM SPAWNED | " +
                        $"Biome: {currentSegment.biome} | " +
                        $"Segment: {segmentIndex} | " +
                        $"Position: {position}"
                    );
                }
                catch (System.Exception e)
                {
                    // An exception costs one attempt, and the loop goes on with the next.
                    Debug.LogError(
                        "[Wizard Luggage] Spawn failed: " +
                        e
                    );
                }
            }

            if (successfulSpawns > 0)
            {
                // With 3 owed and 2 spawned, 1 remains for later polls; 3 of 3 removes the entry
                // and marks the segment done.
                int unresolvedSpawns =
                    Mathf.Max(
                        0,
                        PendingSpawns[segmentIndex] -
                        successfulSpawns
                    );

                if (unresolvedSpawns == 0)
                {
                    PendingSpawns.Remove(
                        segmentIndex
                    );

                    ProcessedSegments.Add(
                        segmentIndex
                    );
                }
                else
                {
                    PendingSpawns[
                        segmentIndex] =
                        unresolvedSpawns;
                }

                Debug.Log(
                    $"[Wizard Luggage] " +
                    $"Segment {segmentIndex}: " +
                    $"spawned {successfulSpawns} | " +
                    $"Remaining: " +
                    $"{unresolvedSpawns}"
                );
            }
            else
            {
                // Nothing spawned, so the entry stays as it was and the next poll searches again
                // for the same count.
                Debug.LogWarning(
                    "[Wizard Luggage] " +
                    "No valid random surface found. " +
                    "Will retry without rerolling " +
                    "individual chances."
                );
            }
        }
    }


    /// <summary>
    /// Clears the spawn history at the start of each map, on every client, so one that becomes
    /// master during the run does not carry over the history of a run it hosted before.
    /// </summary>
    [HarmonyPatch(typeof(MapHandler), "InitializeMap")]
    internal static class WizardLuggageInitializePatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            WizardLuggageSpawnManager.ResetRun();
            // Also clears WizardLuggageSegmentPatch.ProcessedSegments, so that patch's history
            // restarts with the map as well.
            WizardLuggageSegmentPatch.ProcessedSegments.Clear();
        }
    }

    /// <summary>
    /// Runs Tick after every MapHandler.Update; Tick's own checks and half-second poll decide
    /// whether anything happens.
    /// </summary>
    [HarmonyPatch(typeof(MapHandler), "Update")]
    internal static class WizardLuggageAutomaticSpawnPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            WizardLuggageSpawnManager.Tick();
        }
    }
}
