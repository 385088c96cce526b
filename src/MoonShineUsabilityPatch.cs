/*
 * Blocks use of the Moon Shine elixir on skeletons and on characters that already have a shield.
 * Items are recognised by GameObject name. The primary-use check tests the item's holder, while
 * the secondary-use check and its finish step test the character found by MoonShineTargetFinder.
 * The Can-use postfixes only ever turn an allowed result into a refusal. The finish prefix repeats
 * the test and cancels the cast instead of completing it.
 */
using UnityEngine;
using HarmonyLib;

namespace WizardsLuggage
{
    public static class MoonShineItemCheck
    {
        public static bool IsMoonShine(Item item)
        {
            if (item == null || item.gameObject == null)
                return false;

            string rawName = item.gameObject.name;
            // Example: "MoonShineElixir(Clone)" becomes "MoonShineElixir"; Contains also accepts
            // any longer name that includes this text.
            string cleanedName = rawName.Replace("(Clone)", "").Trim();

            return cleanedName.Contains("MoonShineElixir");
        }
    }

    [HarmonyPatch(typeof(Item), "CanUsePrimary")]
    public static class MoonShineCanUsePrimaryPatch
    {
        [HarmonyPostfix]
        static void Postfix(Item __instance, ref bool __result)
        {
            // Results that are already refused, and other items, are left alone, so this never
            // grants use.
            if (!__result || !MoonShineItemCheck.IsMoonShine(__instance))
                return;

            Character target = __instance.holderCharacter;
            if (target == null)
                return;

            if (target.data != null && target.data.isSkeleton)
            {
                __result = false;
                return;
            }

            if (MoonShineShieldCheck.HasAnyShield(target))
            {
                __result = false;
                return;
            }
        }
    }

    [HarmonyPatch(typeof(Item), "CanUseSecondary")]
    public static class MoonShineCanUseSecondaryPatch
    {
        [HarmonyPostfix]
        static void Postfix(Item __instance, ref bool __result)
        {
            if (!__result || !MoonShineItemCheck.IsMoonShine(__instance))
                return;

            Character target = MoonShineTargetFinder.GetTarget();
            // With no target found, the game's own result stands.
            if (target == null)
                return;

            if (target.data != null && target.data.isSkeleton)
            {
                __result = false;
                return;
            }

            if (MoonShineShieldCheck.HasAnyShield(target))
            {
                __result = false;
                return;
            }
        }
    }

    [HarmonyPatch(typeof(Item), "FinishCastSecondary")]
    public static class MoonShineFinishCastSecondaryPatch
    {
        [HarmonyPrefix]
        static bool Prefix(Item __instance)
        {
            if (!MoonShineItemCheck.IsMoonShine(__instance))
                return true;

            Character target = MoonShineTargetFinder.GetTarget();

            if (target == null)
                return true;

            bool targetIsSkeleton = target.data != null && target.data.isSkeleton;
            bool targetHasShield = MoonShineShieldCheck.HasAnyShield(target);

            // Re-checking here catches a target that became a skeleton or gained a shield during
            // the cast; returning false skips the original finish.
            if (!targetIsSkeleton && !targetHasShield)
                return true;

            Debug.Log("[Moon Shine] Feeding cancelled: target is skeleton or already has a shield.");

            __instance.CancelUseSecondary();
            return false;
        }
    }
}
