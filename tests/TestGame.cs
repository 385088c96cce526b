using System;
using System.IO;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using WizardsLuggage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WizardsLuggage.Tests
{
    /// <summary>
    /// The one game of the test run: the plugin is started once, as the example starts it, since a
    /// second start would apply every Harmony patch twice.
    /// </summary>
    internal static class TestGame
    {
        private static readonly StringWriter Output = new StringWriter();

        public static readonly ushort[] NumberedItems =
            { 115, 25, 110, 173, 67, 175, 74, 43, 58, 183, 47, 192, 180, 182, 179, 170 };

        public static Plugin Plugin { get; private set; }

        public static string ConfigFile { get; private set; }

        public static void Start()
        {
            if (Plugin != null)
                return;
            Console.SetOut(Output);
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "wizardsluggage-tests-" + Guid.NewGuid().ToString("N"));
            ConfigFile = Path.Combine(Paths.ConfigPath, "MivaRo.WizardsLuggage.cfg");
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            AddGameItem("Cure-All", 30);
            foreach (ushort id in NumberedItems)
                AddGameItem("Item " + id, id);
            EngineHost.RunFrame();
        }

        public static Item AddGameItem(string name, ushort id)
        {
            Item item = new GameObject(name).AddComponent<Item>();
            item.itemID = id;
            ItemDatabase.Add(item);
            return item;
        }

        /// <summary>What the console got since the last call.</summary>
        public static string TakeLog()
        {
            string text = Output.ToString();
            Output.GetStringBuilder().Clear();
            return text;
        }
    }
}
