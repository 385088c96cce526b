/*
 * Logs segment changes for diagnostics, as a second postfix on MapHandler.JumpToSegmentLogic.
 * Every client logs the segment and its master status. Only the master client also logs the biome,
 * and only outside Peak and Airport once the map handler is initialized.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage;

[HarmonyPatch(typeof(MapHandler), nameof(MapHandler.JumpToSegmentLogic))]
internal static class WizardLuggageSegmentTrace
{
    private static void Postfix(
        Segment newSegment)
    {
        Debug.Log(
            "[Wizard Luggage DEBUG] JumpToSegmentLogic Postfix CALLED! | Segment: "
            + newSegment
        );

        Debug.Log(
            "[Wizard Luggage DEBUG] IsMasterClient: "
            + PhotonNetwork.IsMasterClient
        );

        if (!PhotonNetwork.IsMasterClient)
            return;

        if (newSegment == Segment.Peak ||
            newSegment == Segment.Airport)
        {
            Debug.Log(
                "[Wizard Luggage] Peak/Void excluded: "
                + newSegment
            );

            return;
        }

        Debug.Log(
            "[Wizard Luggage DEBUG] MapHandler initialized: "
            + MapHandler.ExistsAndInitialized
        );

        if (!MapHandler.ExistsAndInitialized)
            return;

        // The biome is looked up from MapHandler.CurrentSegmentNumber, not from newSegment.
        Biome.BiomeType biome =
            MapHandler.GetBiomeForSegment(
                (int)MapHandler.CurrentSegmentNumber
            );

        Debug.Log(
            "[Wizard Luggage BIOME DEBUG] Segment: "
            + newSegment
            + " | Biome: "
            + biome
        );
    }
}
