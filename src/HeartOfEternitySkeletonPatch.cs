/*
 * Two prefixes keep a skeleton character alive while it has active HeartOfEternityProtection: one
 * skips Character.HandleLife and the other skips RPCA_Die, both by returning false. Non-skeletons,
 * characters without data, and unprotected skeletons run the original methods unchanged.
 */
using HarmonyLib;
using UnityEngine;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(Character), "HandleLife")]
    public static class HeartOfEternitySkeletonLifePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Character __instance)
        {
            if (__instance == null || __instance.data == null)
                return true;

            if (!__instance.data.isSkeleton)
                return true;

            HeartOfEternityProtection protection =
                __instance.GetComponent<HeartOfEternityProtection>();

            // If protection is active, skip normal skeleton life handling,
            // so the protected player cannot collapse.
            if (protection != null && protection.IsActive)
                return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(Character), "RPCA_Die")]
    public static class HeartOfEternitySkeletonDeathPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Character __instance)
        {
            // Same gate as the HandleLife prefix; once the timer reaches zero, the next call goes
            // through normally.
            if (__instance == null || __instance.data == null)
                return true;

            if (!__instance.data.isSkeleton)
                return true;

            HeartOfEternityProtection protection =
                __instance.GetComponent<HeartOfEternityProtection>();

            // Prevent actual death while Heart of Eternity is protecting this skeleton.
            if (protection != null && protection.IsActive)
                return false;

            return true;
        }
    }
}
