/*
 * While the observed character has active HeartOfEternityProtection, this pulses the stamina bar
 * in red, and otherwise puts back its original colors. On each StaminaBar's first complete Update,
 * its stamina, backing, outline and cap colors are stored, and those stored colors are what gets
 * restored. The pulse comes from two Gaussian bumps over a 1.25-second cycle, mapped to a 0.35–1
 * blend between the deep and bright colors.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace WizardsLuggage
{
    [HarmonyPatch(typeof(StaminaBar), "Update")]
    public static class HeartOfEternityBarEffect
    {
        private class BarColors
        {
            public Color Stamina;
            public Color Backing;
            public Color Outline;
            public Color OutlineCap;
        }

        /// <summary>
        /// Keyed by bar instance; an entry is added once and never replaced, so later color changes
        /// made by other code are not captured.
        /// </summary>
        private static readonly Dictionary<StaminaBar, BarColors> OriginalColors =
            new Dictionary<StaminaBar, BarColors>();

        private static readonly Color DeepRed =
            new Color(0.55f, 0.015f, 0.035f, 1f);

        private static readonly Color BrightRed =
            new Color(0.85f, 0.015f, 0.045f, 1f);

        private static readonly Color DeepBacking =
            new Color(0.12f, 0.005f, 0.015f, 1f);

        private static readonly Color BrightBacking =
            new Color(0.28f, 0.008f, 0.025f, 1f);

        private static readonly Color DeepOutline =
            new Color(0.35f, 0.015f, 0.035f, 1f);

        private static readonly Color BrightOutline =
            new Color(1f, 0.12f, 0.18f, 1f);

        [HarmonyPostfix]
        static void Postfix(StaminaBar __instance)
        {
            if (__instance == null || __instance.staminaBar == null)
                return;

            Image staminaImage =
                __instance.staminaBar.GetComponent<Image>();

            // Falls back to a child Image, including inactive ones, when the staminaBar object has
            // none of its own.
            if (staminaImage == null)
            {
                staminaImage =
                    __instance.staminaBar.GetComponentInChildren<Image>(true);
            }

            if (staminaImage == null || __instance.backing == null)
                return;

            // The vanilla orange line is in the Outline child.
            Transform outlineTransform =
                __instance.transform.Find("OutlineMask/Outline/OutlineImage");

            // Any missing element returns before the color cache is filled, so such a bar is left
            // untouched.
            if (outlineTransform == null)
                return;

            Image outlineImage =
                outlineTransform.GetComponent<Image>();

            if (outlineImage == null)
                return;

            // The vanilla outline has a separate cap image at the end.
            Transform capTransform =
                __instance.transform.Find("OutlineMask/Outline/OutlineCap");

            Image outlineCap = null;

            if (capTransform != null)
            {
                outlineCap = capTransform.GetComponent<Image>();
            }

            if (!OriginalColors.ContainsKey(__instance))
            {
                // A bar with no cap stores white as a placeholder; it is never applied, because
                // every write to the cap checks for null first.
                OriginalColors.Add(__instance, new BarColors
                {
                    Stamina = staminaImage.color,
                    Backing = __instance.backing.color,
                    Outline = outlineImage.color,
                    OutlineCap = outlineCap != null ?
                        outlineCap.color :
                        Color.white
                });
            }

            BarColors original = OriginalColors[__instance];

            // The bar follows Character.observedCharacter; when there is none, or it has no
            // protection component, the vanilla colors are restored.
            Character character = Character.observedCharacter;

            HeartOfEternityProtection protection = null;

            if (character != null)
            {
                protection =
                    character.GetComponent<HeartOfEternityProtection>();
            }

            if (protection == null || !protection.IsActive)
            {
                // Restore normal vanilla stamina bar behavior.
                staminaImage.color = original.Stamina;
                __instance.backing.color = original.Backing;
                outlineImage.color = original.Outline;

                if (outlineCap != null)
                    outlineCap.color = original.OutlineCap;

                return;
            }

            // Human heartbeat rhythm:
            // beat 1 -> soft pause -> beat 2 -> stronger pause
            float cycle = Time.time % 1.25f;

            float firstBeat =
                Mathf.Exp(-Mathf.Pow((cycle - 0.10f) / 0.075f, 2f));

            float secondBeat =
                Mathf.Exp(-Mathf.Pow((cycle - 0.32f) / 0.090f, 2f));

            float heartbeat =
                Mathf.Max(firstBeat, secondBeat * 0.80f);

            // Worked values: at cycle 0.10, firstBeat is 1 and t is 1 (full BrightRed). At 0.32,
            // secondBeat is 1, scaled to 0.8, so t = 0.35 + 0.8 × 0.65 = 0.87. From about 0.6 to
            // 1.25, both are near 0 and t rests at 0.35.
            float t =
                0.35f + heartbeat * 0.65f;

            staminaImage.color =
                Color.Lerp(DeepRed, BrightRed, t);

            __instance.backing.color =
                Color.Lerp(DeepBacking, BrightBacking, t);

            Color outlineColor =
                Color.Lerp(DeepOutline, BrightOutline, t);

            outlineImage.color = outlineColor;

            if (outlineCap != null)
            {
                outlineCap.color = outlineColor;
            }
        }
    }
}
