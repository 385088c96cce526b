/*
 * Replaces some ordinary luggage with wizard luggage whenever the map moves to a new segment. A
 * Harmony postfix on MapHandler.JumpToSegmentLogic runs on the master client in a room, skips the
 * Peak and Airport segments, and handles each segment key once through ProcessedSegments. It
 * gathers unopened luggage under the current segment's parent and campfire and keeps one entry per
 * PhotonView. It then rolls a segment-wide spawn chance and a configured amount. A shuffled list
 * decides which luggage to replace; each pick spawns the networked wizard prefab at the same pose
 * and destroys the original.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using HarmonyLib;
using PEAKLib.Core;
using UnityEngine;

namespace WizardsLuggage;

[HarmonyPatch(typeof(MapHandler), nameof(MapHandler.JumpToSegmentLogic))]
internal static class WizardLuggageSegmentPatch
{
    /// <summary>
    /// The full id is used for the registration check and to spawn. The bare name is used to spot
    /// wizard luggage by its object name.
    /// </summary>
    private const string WizardLuggagePrefab =
        "MivaRo.WizardsLuggage:SyraLixLuggage";

    // Inspector'da yönlendirilmiş ad ile aynı olmalı.
    private const string WizardLuggageName =
        "SyraLixLuggage";

    /// <summary>
    /// Segment keys that were already handled. WizardLuggageInitializePatch clears it when a map is
    /// initialized, so each segment is handled at most once per run.
    /// </summary>
    internal static readonly HashSet<int> ProcessedSegments =
        new();

    /// <summary>
    /// Harmony fills newSegment by parameter name; its int value is the key stored in
    /// ProcessedSegments, while the luggage itself is gathered from MapHandler.CurrentMapSegment.
    /// </summary>
    private static void Postfix(
        Segment newSegment)
    {
        if (!PhotonNetwork.InRoom ||
            !PhotonNetwork.IsMasterClient)
            return;

        if (!WizardLuggageConfig.Enabled.Value)
            return;

        if (newSegment == Segment.Peak ||
            newSegment == Segment.Airport)
            return;

        // This runs before the segment is marked processed, so a missing registration leaves the
        // segment unmarked and a later call can still handle it.
        if (!NetworkPrefabManager
            .HasNetworkPrefab(WizardLuggagePrefab))
        {
            Debug.LogError(
                "[Wizard Luggage] Network prefab is not registered!");
            return;
        }

        int segmentKey =
            (int)newSegment;

        // Alt sahnelerde aynı patch birden fazla kez tetiklenebilir
        if (ProcessedSegments.Contains(segmentKey))
            return;

        ProcessedSegments.Add(segmentKey);

        MapHandler.MapSegment currentSegment =
            MapHandler.CurrentMapSegment;

        // A set, so luggage found under both the parent and the campfire counts once.
        HashSet<Luggage>
            luggageInSegment = new();

        // Sadece bu segmentin kendi parent'ı
        if (currentSegment.segmentParent != null)
        {
            // The true argument includes inactive children, so luggage under objects that are not
            // active yet is also found.
            Luggage[] luggages =
                currentSegment.segmentParent
                    .GetComponentsInChildren<Luggage>(true);

            foreach (
                Luggage luggage
                in luggages)
            {
                if (luggage != null)
                    luggageInSegment.Add(
                        luggage);
            }
        }

        // Campfire de aynı segmente aittir
        if (currentSegment.segmentCampfire != null)
        {
            Luggage[] campfireLuggages =
                currentSegment.segmentCampfire
                    .GetComponentsInChildren<Luggage>(true);

            foreach (
                Luggage luggage
                in campfireLuggages)
            {
                if (luggage != null)
                    luggageInSegment.Add(
                        luggage);
            }
        }

        // Aynı PhotonView ID birden fazla alt component üzerinde görünebilir
        List<Luggage>
            luggageList = new();

        HashSet<int>
            processedViewIds = new();

        foreach (
            Luggage luggage
            in luggageInSegment)
        {
            // Luggage that is already open is never a candidate.
            if (luggage == null ||
                luggage.IsOpen)
                continue;

            PhotonView
                luggagePhotonView =
                    luggage.GetComponent<
                        PhotonView>();

            // The view may sit on a parent object; that object is what gets named, positioned and
            // destroyed later.
            if (luggagePhotonView == null)
                luggagePhotonView =
                    luggage
                        .GetComponentInParent<
                            PhotonView>();

            // A ViewID of 0 means no network id is assigned, so the object could not be destroyed
            // over the network.
            if (luggagePhotonView == null ||
                luggagePhotonView.ViewID == 0)
                continue;

            // HashSet.Add returns false for a ViewID already seen, which skips any later Luggage
            // component sharing that view.
            if (!processedViewIds.Add(
                luggagePhotonView.ViewID))
                continue;

            // Sahnede zaten yerleşik Wizard's Luggage varsa atla
            if (luggagePhotonView.gameObject.name
                .Contains(WizardLuggageName))
                continue;

            luggageList.Add(
                luggage);
        }

        Debug.Log(
            "[Wizard Luggage] Segment: "
            + newSegment
            + " | Found luggage: "
            + luggageList.Count
        );

        if (luggageList.Count == 0)
            return;

        // The chance is clamped to 0–100 and compared with a roll over 0–100; a roll at or above
        // the chance fails. Example: chance 30 and roll 42.7 mean no replacement, and a chance of
        // 0 never replaces. The segment stays marked either way, so a failed roll is not retried.
        float spawnChance =
            Mathf.Clamp(
                WizardLuggageConfig.SpawnChance
                    .Value,
                0f,
                100f
            );

        float roll =
            UnityEngine.Random.Range(
                0f,
                100f
            );

        if (roll >= spawnChance)
        {
            Debug.Log(
                "[Wizard Luggage] Segment spawn chance failed.");
            return;
        }

        // Negative amounts become zero, and a reversed minimum and maximum are swapped so the
        // range below is valid.
        int minAmount =
            Mathf.Max(
                0,
                WizardLuggageConfig.MinAmount
                    .Value
            );

        int maxAmount =
            Mathf.Max(
                0,
                WizardLuggageConfig.MaxAmount
                    .Value
            );

        if (minAmount > maxAmount)
        {
            int temp =
                minAmount;

            minAmount =
                maxAmount;

            maxAmount =
                temp;
        }

        // The integer overload excludes its upper bound, hence maxAmount + 1. Example: min 1 and
        // max 3 give 1, 2 or 3.
        int requestedAmount =
            UnityEngine.Random.Range(
                minAmount,
                maxAmount + 1
            );

        // Example: a roll of 3 with only two candidates becomes 2.
        requestedAmount =
            Mathf.Min(
                requestedAmount,
                luggageList.Count
            );

        // Fisher–Yates shuffle: each index, from the end down to 1, swaps with a random index at
        // or below it, so the first requestedAmount entries are a uniform pick of distinct
        // luggage.
        for (
            int i =
                luggageList.Count - 1;
            i > 0;
            i--
        )
        {
            int swapIndex =
                UnityEngine.Random.Range(
                    0,
                    i + 1
                );

            Luggage temp =
                luggageList[i];

            luggageList[i] =
                luggageList[swapIndex];

            luggageList[swapIndex] =
                temp;
        }

        int replacedCount = 0;

        // Skipped entries are not made up from later ones, so replacedCount can end below
        // requestedAmount.
        for (
            int i = 0;
            i < requestedAmount;
            i++)
        {
            Luggage luggageToReplace =
                luggageList[i];

            if (luggageToReplace == null)
                continue;

            PhotonView
                originalPhotonView =
                    luggageToReplace
                        .GetComponent<
                            PhotonView>();

            if (originalPhotonView == null)
                originalPhotonView =
                    luggageToReplace
                        .GetComponentInParent<
                            PhotonView>();

            if (originalPhotonView == null ||
                originalPhotonView.ViewID == 0)
                continue;

            // Sadece sahibi olan client değiştirir
            if (!originalPhotonView.IsMine)
                continue;

            // The pose is read from the PhotonView's transform, which may be a parent of the
            // Luggage component, before that object is destroyed.
            Vector3 originalPosition =
                originalPhotonView
                    .transform.position;

            Quaternion originalRotation =
                originalPhotonView
                    .transform.rotation;

            try
            {
                // Spawned in group 0 with no instantiation data.
                GameObject
                    newWizardLuggage =
                        NetworkPrefabManager
                            .SpawnNetworkPrefab(
                                WizardLuggagePrefab,
                                originalPosition,
                                originalRotation,
                                0,
                                null
                            );

                if (newWizardLuggage == null)
                    continue;

                PhotonView
                    wizardPhotonView =
                        newWizardLuggage
                            .GetComponent<
                                PhotonView>();

                // The original is destroyed only after the new object has a valid ViewID, so a
                // failed spawn leaves the old luggage in place.
                if (wizardPhotonView == null ||
                    wizardPhotonView.ViewID == 0)
                {
                    Debug.LogError(
                        "[Wizard Luggage] Invalid PhotonView on new luggage!");

                    continue;
                }

                // The names and id are captured before Destroy so the log line can still report
                // them.
                string oldName =
                    originalPhotonView
                        .gameObject.name;

                string newName =
                    newWizardLuggage.name;

                int newViewId =
                    wizardPhotonView.ViewID;

                // PhotonNetwork.Destroy removes the object for every client in the room.
                PhotonNetwork.Destroy(
                    originalPhotonView
                        .gameObject
                );

                replacedCount++;

                Debug.Log(
                    "[Wizard Luggage] REPLACED! | Segment: "
                    + newSegment
                    + " | Original: "
                    + oldName
                    + " | New: "
                    + newName
                    + " | ViewID: "
                    + newViewId
                );
            }
            catch (Exception e)
            {
                // The catch is per luggage, so one failing replacement does not stop the rest of
                // the loop.
                Debug.LogError(
                    "[Wizard Luggage] Replacement error: "
                    + e
                );
            }
        }

        Debug.Log(
            "[Wizard Luggage] SEGMENT COMPLETE: "
            + newSegment
            + " | Replaced: "
            + replacedCount
            + "/"
            + requestedAmount
        );
    }
}
