/*
 * Replaces the loot chosen by Spawner.GetObjectsToSpawn for wizard luggage only, which is
 * recognized by its object name containing "SyraLixLuggage". The list comes from
 * WizardLuggage.GetRandomPotions with the same count and repeat flag. Every other spawner runs the
 * game's own method unchanged.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(Spawner), "GetObjectsToSpawn")]
    internal static class WizardLuggagePatch
    {
        private static bool Prefix(
            Spawner __instance,
            int spawnCount,
            bool canRepeat,
            ref List<GameObject> __result)
        {
            // Without an instance there is no name to test, so the original method decides.
            if (__instance == null)
                return true;

            Debug.Log(
                $"[Wizard Luggage DEBUG] GetObjectsToSpawn called! | " +
                $"Name: {__instance.name} | " +
                $"Type: {__instance.GetType().FullName} | " +
                $"Count: {spawnCount}"
            );

            // Only affect our own luggage.
            if (!__instance.name.Contains("SyraLixLuggage"))
            {
                Debug.Log(
                    "[Wizard Luggage DEBUG] Not our luggage. " +
                    "Original method used."
                );

                return true;
            }

            Debug.Log(
                "[Wizard Luggage DEBUG] OUR LUGGAGE DETECTED!"
            );

            // Becomes the method's return value, because the Harmony prefix returns false below.
            __result =
                WizardLuggage.GetRandomPotions(
                    spawnCount,
                    canRepeat
                );

            Debug.Log(
                $"[Wizard Luggage] Custom potion selection: " +
                $"{__result.Count}"
            );

            // Returning false makes Harmony skip the original GetObjectsToSpawn.
            return false;
        }
    }
}
