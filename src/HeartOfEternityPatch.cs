/*
 * Reduces Injury passed through CharacterAfflictions.AddStatus while the character's
 * HeartOfEternityProtection is active. Other status types, and characters without active
 * protection, go straight to the original method.
 */
using HarmonyLib;
using UnityEngine;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(CharacterAfflictions), "AddStatus")]
    public static class HeartOfEternityPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(
            CharacterAfflictions __instance,
            CharacterAfflictions.STATUSTYPE statusType,
            ref float amount)
        {
            if (statusType != CharacterAfflictions.STATUSTYPE.Injury)
                return true;

            if (__instance == null || __instance.character == null)
                return true;

            HeartOfEternityProtection protection =
                __instance.character.GetComponent<HeartOfEternityProtection>();

            if (protection == null || !protection.IsActive)
                return true;

            // Skeletons are fully immune while Heart of Eternity is active.
            if (__instance.character.data.isSkeleton)
            {
                amount = 0f;
                return false;
            }

            // Normal characters receive 85% or 75% less Injury.
            if (Ascents.currentAscent >= 1)
            {
                // Example: an Injury add of 0.4 becomes 0.06 at ascent 1 or higher and 0.1 below
                // that; returning true lets the original apply the reduced amount through the ref
                // parameter.
                amount *= 0.15f;
            }
            else
            {
                amount *= 0.25f;
            }

            return true;
        }
    }
}
