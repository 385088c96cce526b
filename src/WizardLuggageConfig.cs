/*
 * Declares the mod's BepInEx settings as static entries and binds them to the plugin's config
 * file. Plugin.Awake calls Bind once, and until then every entry here is null.
 */
using BepInEx.Configuration;

namespace WizardsLuggage
{
    internal static class WizardLuggageConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> SpawnChance;
        public static ConfigEntry<int> MinAmount;
        public static ConfigEntry<int> MaxAmount;
        public static ConfigEntry<float> MushroomChance;
        public static ConfigEntry<float> SporeChance;
        public static ConfigEntry<float> PoisonChance;
        public static ConfigEntry<float> DrowsyChance;
        public static ConfigEntry<float> NoSurpriseChance;

        /// <summary>
        /// Bind creates each entry with its default if it is absent and otherwise reads the stored
        /// value. These calls attach no range, so the 0–100 and 1–6 limits appear only in the
        /// description text.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            Enabled = config.Bind(
                "Wizard Luggage", "Enabled", true,
                "Enable or disable Wizard's Luggage spawning.");

            SpawnChance = config.Bind(
                "Wizard Luggage", "SpawnChance", 85f,
                "Individual chance for each Wizard's Luggage to spawn (0-100%).");

            MinAmount = config.Bind(
                "Wizard Luggage", "MinAmount", 1,
                "Minimum number of potential Wizard's Luggage spawns (1-6).");

            MaxAmount = config.Bind(
                "Wizard Luggage", "MaxAmount", 6,
                "Maximum number of potential Wizard's Luggage spawns (1-6).");

            // The five surprise values are described as relative chances. Their defaults add up to
            // 253, and NoSurprise at 100 is the largest of them.
            MushroomChance = config.Bind(
                "Surprise Chances", "MushroomExplosion", 33f,
                "Relative chance of Mushroom Explosion.");

            SporeChance = config.Bind(
                "Surprise Chances", "SporeCloud", 40f,
                "Relative chance of Spore Cloud.");

            PoisonChance = config.Bind(
                "Surprise Chances", "PoisonCloud", 30f,
                "Relative chance of Poison Cloud.");

            DrowsyChance = config.Bind(
                "Surprise Chances", "DrowsyCloud", 50f,
                "Relative chance of Drowsy Cloud.");

            NoSurpriseChance = config.Bind(
                "Surprise Chances", "NoSurprise", 100f,
                "Relative chance of opening luggage without a surprise.");
        }
    }
}
