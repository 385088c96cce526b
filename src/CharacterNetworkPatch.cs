/*
 * After each Character Awake, this adds the four sound-network components to the character's
 * GameObject, so RPCs sent to that object can find the matching [PunRPC] methods. Each component
 * is added only when it is missing, so a repeated Awake or a component that is already there never
 * leads to duplicates.
 */
using HarmonyLib;
using UnityEngine;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class CharacterNetworkPatch
    {
        [HarmonyPostfix]
        static void Postfix(Character __instance)
        {
            if (__instance == null)
                return;

            if (__instance.GetComponent<FrostbiteSoundNetwork>() == null)
                __instance.gameObject.AddComponent<FrostbiteSoundNetwork>();

            if (__instance.GetComponent<HeartOfEternitySoundNetwork>() == null)
                __instance.gameObject.AddComponent<HeartOfEternitySoundNetwork>();

            if (__instance.GetComponent<MoonShineSoundNetwork>() == null)
                __instance.gameObject.AddComponent<MoonShineSoundNetwork>();

            if (__instance.GetComponent<AntiPetrificationSoundNetwork>() == null)
                __instance.gameObject.AddComponent<AntiPetrificationSoundNetwork>();
        }
    }
}
