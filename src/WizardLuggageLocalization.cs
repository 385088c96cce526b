using System.Collections.Generic;
using HarmonyLib;

namespace WizardsLuggage
{
    /// <summary>
    /// Adds this mod's item names to the game's shared localization table. Each list holds one name
    /// per language, and a name's position in the list selects its language. Inserting or dropping
    /// a line shifts every language after it, so each list must keep all fifteen entries in the
    /// same order.
    /// </summary>
    public static class WizardLuggageLocalization
    {
        public static void Apply()
        {
            // Entries are set through the indexer, so running Apply again overwrites our keys
            // instead of throwing on a duplicate key.
            Dictionary<string, List<string>> table = LocalizedText.mainTable;

            // Potions

            table["NAME_MOON SHINE ELIXIR"] = new List<string>
            {
                "MOON SHINE ELIXIR", // English
                "ÉLIXIR DE LUMIÈRE LUNAIRE", // French
                "ELISIRIO DEL CHIARO DI LUNA", // Italian
                "MONDSCHEIN-ELIXIER", // German
                "ELIXIR DE LUZ DE LUNA", // Spanish
                "ELIXIR DE LUZ DE LUNA", // Spanish (Latin America fallback)
                "ELIXIR DO LUAR", // Portuguese
                "ЭЛИКСИР ЛУННОГО СВЕТА", // Russian
                "ЕЛІКСИР МІСЯЧНОГО СЯЙВА", // Ukrainian
                "月光灵药", // ChineseSimplified
                "月光靈藥", // ChineseTraditional
                "月光のエリクサー", // Japanese
                "달빛 영약", // Korean
                "ELIXIR KSIĘŻYCOWEGO BLASKU", // Polish
                "AY IŞIĞI İKSİRİ" // Turkish
            };

            // Keep the order English, French, Italian, German, Spanish, Spanish again for the
            // Latin America slot, Portuguese, Russian, Ukrainian, Chinese Simplified, Chinese
            // Traditional, Japanese, Korean, Polish, Turkish.
            table["NAME_HEART OF ETERNITY ELIXIR"] = new List<string>
            {
                "HEART OF ETERNITY ELIXIR", // English
                "ÉLIXIR DU CŒUR ÉTERNEL", // French
                "ELISIR DEL CUORE ETERNO", // Italian
                "ELIXIER DES EWIGEN HERZENS", // German
                "ELIXIR DEL CORAZÓN ETERNO", // Spanish
                "ELIXIR DEL CORAZÓN ETERNO", // Spanish (Latin America fallback)
                "ELIXIR DO CORAÇÃO ETERNO", // Portuguese
                "ЭЛИКСИР СЕРДЦА ВЕЧНОСТИ", // Russian
                "ЕЛІКСИР СЕРЦЯ ВІЧНОСТІ", // Ukrainian
                "永恒之心灵药", // ChineseSimplified
                "永恆之心靈藥", // ChineseTraditional
                "永遠の心のエリクサー", // Japanese
                "영원의 심장 영약", // Korean
                "ELIXIR WIECZNEGO SERCA", // Polish
                "EBEDİYET KALBİ İKSİRİ" // Turkish
            };

            table["NAME_FROSTBITE POTION"] = new List<string>
            {
                "FROSTBITE POTION", // English
                "POTION DE GELURE", // French
                "POZIONE DEL CONGELAMENTO", // Italian
                "ERFRIERUNGSTRANK", // German
                "POCIÓN DE CONGELACIÓN", // Spanish
                "POCIÓN DE CONGELACIÓN", // Spanish (Latin America fallback)
                "POÇÃO DE CONGELAMENTO", // Portuguese
                "ЗЕЛЬЕ ОБМОРОЖЕНИЯ", // Russian
                "ЗІЛЛЯ ОБМОРОЖЕННЯ", // Ukrainian
                "冻伤药水", // ChineseSimplified
                "凍傷藥水", // ChineseTraditional
                "凍傷のポーション", // Japanese
                "동상 물약", // Korean
                "MIKSTURA ODMROŻEŃ", // Polish
                "DONMA İKSİRİ" // Turkish
            };

            table["NAME_ANTI-PETRIFICATION POTION"] = new List<string>
            {
                "ANTI-PETRIFICATION", // English
                "ANTI-PÉTRIFICATION", // French
                "ANTIPETRIFICAZIONE", // Italian
                "ENTPETRIFIZIERUNG", // German
                "ANTIPETRIFICACIÓN", // Spanish
                "ANTIPETRIFICACIÓN", // Spanish (Latin America fallback)
                "ANTIPETRIFICAÇÃO", // Portuguese
                "ПРОТИВООКАМЕНЕНИЕ", // Russian
                "ПРОТИВОКАМ'ЯНІННЯ", // Ukrainian
                "反石化", // ChineseSimplified
                "反石化", // ChineseTraditional
                "石化解除", // Japanese
                "석화 방지", // Korean
                "ANTYPETRYFIKACJA", // Polish
                "TAŞLAŞMA ÖNLEYİCİ" // Turkish
            };


            // The luggage name is registered under this prefixed key and again under the bare key
            // below, so a lookup by either form finds a translation. Edit both lists together.
            table["NAME_WIZARD'S LUGGAGE"] = new List<string>
            {
                "WIZARD'S LUGGAGE", // English
                "BAGAGE DU SORCIER", // French
                "BAGAGLIO DEL MAGO", // Italian
                "ZAUBERER-GEPÄCK", // German
                "EQUIPAJE DEL MAGO", // Spanish
                "EQUIPAJE DEL MAGO", // Spanish (Latin America fallback)
                "BAGAGEM DO MAGO", // Portuguese
                "БАГАЖ ВОЛШЕБНИКА", // Russian
                "БАГАЖ ЧАРІВНИКА", // Ukrainian
                "巫师的行李", // ChineseSimplified
                "巫師的行李", // ChineseTraditional
                "魔法使いの荷物", // Japanese
                "마법사의 짐", // Korean
                "BAGAŻ CZARODZIEJA", // Polish
                "BÜYÜCÜNÜN BAGAJI" // Turkish
            };

            // This list duplicates the prefixed entry above and must stay identical to it.
            table["WIZARD'S LUGGAGE"] = new List<string>
            {
                "WIZARD'S LUGGAGE", // English
                "BAGAGE DU SORCIER", // French
                "BAGAGLIO DEL MAGO", // Italian
                "ZAUBERER-GEPÄCK", // German
                "EQUIPAJE DEL MAGO", // Spanish
                "EQUIPAJE DEL MAGO", // Spanish (Latin America fallback)
                "BAGAGEM DO MAGO", // Portuguese
                "БАГАЖ ВОЛШЕБНИКА", // Russian
                "БАГАЖ ЧАРІВНИКА", // Ukrainian
                "巫师的行李", // ChineseSimplified
                "巫師的行李", // ChineseTraditional
                "魔法使いの荷物", // Japanese
                "마법사의 짐", // Korean
                "BAGAŻ CZARODZIEJA", // Polish
                "BÜYÜCÜNÜN BAGAJI" // Turkish
            };
        }
    }
    /// <summary>
    /// A postfix runs after LoadMainTable has filled the table. That way our entries are written on
    /// top of the loaded data each time the table is loaded.
    /// </summary>
    [HarmonyPatch(typeof(LocalizedText), "LoadMainTable")]
    public static class WizardLuggageLocalizationPatch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            WizardLuggageLocalization.Apply();
        }
    }
}
