/*
 * Sets a per-thread flag while CharacterClimbing.CheckFallDamage runs and exposes it through
 * IsClimbingFallDamage. The prefix saves the previous value in __state before setting the flag.
 * The finalizer restores that value even if the method throws, then rethrows by returning the
 * exception, so nested calls unwind correctly.
 */
using HarmonyLib;
using UnityEngine;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(CharacterClimbing), "CheckFallDamage")]
    public static class HeartOfEternityClimbingFallPatch
    {
        [System.ThreadStatic]
        private static bool isClimbingFallDamage;

        public static bool IsClimbingFallDamage => isClimbingFallDamage;

        [HarmonyPrefix]
        private static void Prefix(out bool __state)
        {
            __state = isClimbingFallDamage;
            isClimbingFallDamage = true;
        }

        [HarmonyFinalizer]
        private static System.Exception Finalizer(
            System.Exception __exception,
            bool __state)
        {
            isClimbingFallDamage = __state;
            return __exception;
        }
    }
}
