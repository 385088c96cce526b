/*
 * Two Harmony patches give special handling to any sunscreen affliction whose totalTime is within
 * 0.0001 of 150.001, the value the frostbite potion passes. After Stack runs, a matching incoming
 * affliction resets the total to that value. During the networked effect update, the game's pulse
 * is replaced by a blue one. Every other sunscreen runs the game's code unchanged.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Peak.Afflictions;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(Affliction_Sunscreen), "Stack")]
    public static class FrostbiteSunscreenStackPatch
    {
        private static void Postfix(Affliction_Sunscreen __instance, Affliction incomingAffliction)
        {
            if (incomingAffliction == null)
                return;

            // Preserve the custom total 150.001 when stacking.
            if (Mathf.Abs(incomingAffliction.totalTime - 150.001f) < 0.0001f)
            {
                __instance.totalTime = 150.001f;
            }
        }
    }

    // Replaces the vanilla yellow sunscreen pulse with a blue pulse.
    [HarmonyPatch(typeof(Affliction_Sunscreen), "UpdateEffectNetworked")]
    public static class FrostbiteSunscreenColorPatch
    {
        private static bool Prefix(Affliction_Sunscreen __instance)
        {
            if (Mathf.Abs(__instance.totalTime - 150.001f) >= 0.0001f)
                return true;

            FieldInfo characterField =
                AccessTools.Field(typeof(Affliction), "character");

            // The character is read through reflection; if the field or its value is missing, the
            // original update is still skipped for this sunscreen.
            Character character = characterField?.GetValue(__instance) as Character;

            if (character == null)
                return false;

            Color blue = new Color(0.2f, 0.55f, 1f);

            character.refs.customization.PulseStatus(blue, 1f);

            return false;
        }
    }
}
