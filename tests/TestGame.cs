/*
 * Holds the single started plugin and the helpers that tests use to build game objects, set config
 * values and read console output. Start does its work only on the first call: it redirects the
 * console to a buffer, points the config at a fresh temp folder, adds the plugin and a set of game
 * items, then runs one frame. Parallel test runs are turned off because every test shares this
 * static state: the plugin, the item database, the console buffer and the scene view counter.
 */
using System;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Console output collects here until TakeLog reads and empties it.
        /// </summary>
        private static readonly StringWriter Output = new StringWriter();

        /// <summary>
        /// Ids registered as game items. Start adds 180 and 182 as the spawn-refusing subclasses
        /// instead of as plain items.
        /// </summary>
        public static readonly ushort[] NumberedItems =
            { 115, 25, 110, 173, 67, 175, 74, 43, 58, 183, 47, 192, 180, 182, 179, 170 };

        public static Plugin Plugin { get; private set; }

        public static string ConfigFile { get; private set; }

        public static void Start()
        {
            // Plugin doubles as the started flag, so later calls return at once.
            if (Plugin != null)
                return;
            Console.SetOut(Output);
            // A new folder per run keeps configs from earlier runs out, so the config file is
            // written fresh.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "wizardsluggage-tests-" + Guid.NewGuid().ToString("N"));
            ConfigFile = Path.Combine(Paths.ConfigPath, "MivaRo.WizardsLuggage.cfg");
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            AddGameItem<Item>("Cure-All", 30);
            // 180 and 182 are left out here and added below, so each id is registered once.
            foreach (ushort id in NumberedItems.Except(new ushort[] { 180, 182 }))
                AddGameItem<Item>("Item " + id, id);
            // Two of the game's items that may not spawn, one of them through a fault.
            AddGameItem<UnspawnableItem>("Item 180", 180);
            AddGameItem<FaultyItem>("Item 182", 182);
            // One engine frame, so the new components' start-up code runs before any test.
            EngineHost.RunFrame();
        }

        private class UnspawnableItem : Item
        {
            public override bool IsValidToSpawn() => false;
        }

        private class FaultyItem : Item
        {
            public override bool IsValidToSpawn() => throw new InvalidOperationException("no spawn data");
        }

        public static Item AddGameItem<T>(string name, ushort id) where T : Item
        {
            Item item = new GameObject(name).AddComponent<T>();
            item.itemID = id;
            ItemDatabase.Add(item);
            return item;
        }

        /// <summary>
        /// Scene view ids start at 100 and rise with each bag, so no two bags share one.
        /// </summary>
        private static int nextSceneViewId = 100;

        public static void SetLuggage(float spawnChance, int minAmount, int maxAmount)
        {
            // Also turns the luggage feature on, so tests that set chances need not do it
            // separately.
            WizardLuggageConfig.Enabled.Value = true;
            WizardLuggageConfig.SpawnChance.Value = spawnChance;
            WizardLuggageConfig.MinAmount.Value = minAmount;
            WizardLuggageConfig.MaxAmount.Value = maxAmount;
        }

        public static void SetSurprise(float mushroom, float spore, float poison, float drowsy, float none)
        {
            WizardLuggageConfig.MushroomChance.Value = mushroom;
            WizardLuggageConfig.SporeChance.Value = spore;
            WizardLuggageConfig.PoisonChance.Value = poison;
            WizardLuggageConfig.DrowsyChance.Value = drowsy;
            WizardLuggageConfig.NoSurpriseChance.Value = none;
        }

        /// <summary>A new, uninitialized map in place of the last one, so nothing spawns by itself.</summary>
        public static MapHandler NewMap()
        {
            // Segment parents are destroyed along with the old map, so content placed by earlier
            // tests goes too.
            if (MapHandler.Instance != null)
            {
                foreach (var segment in MapHandler.Instance.segments)
                {
                    if (segment.segmentParent != null)
                        UnityEngine.Object.Destroy(segment.segmentParent);
                }
                UnityEngine.Object.Destroy(MapHandler.Instance.gameObject);
            }
            return new GameObject("Map").AddComponent<MapHandler>();
        }

        public static GameObject AddSegment(MapHandler map, Segment segment)
        {
            var parent = new GameObject(segment + " segment");
            // The segment enum value is used as the index into the map's segments array.
            map.segments[(int)segment].segmentParent = parent;
            return parent;
        }

        /// <summary>An ordinary luggage with a scene view, as the game places them.</summary>
        public static Luggage AddBag(GameObject parent, Vector3 position, Quaternion rotation)
        {
            var bag = new GameObject("Luggage");
            bag.transform.SetParent(parent.transform);
            bag.transform.position = position;
            bag.transform.rotation = rotation;
            bag.AddComponent<PhotonView>().ViewID = nextSceneViewId++;
            return bag.AddComponent<Luggage>();
        }

        public static BoxCollider AddBox(GameObject parent, Vector3 position, Vector3 size)
        {
            var box = new GameObject("Ground");
            // A null parent leaves the box at the scene root.
            if (parent != null)
                box.transform.SetParent(parent.transform);
            box.transform.position = position;
            BoxCollider collider = box.AddComponent<BoxCollider>();
            collider.size = size;
            return collider;
        }

        public static Luggage[] WizardLuggage() =>
            UnityEngine.Object.FindObjectsOfType<Luggage>().Where(l => l.name.Contains("SyraLixLuggage")).ToArray();

        public static GameObject[] NetworkObjectsAt(string nameFragment, Vector3 position) =>
            UnityEngine.Object.FindObjectsOfType<PhotonView>()
                .Where(v => v.name.Contains(nameFragment) && Vector3.Distance(v.transform.position, position) < 0.01f)
                .Select(v => v.gameObject)
                .ToArray();

        public static Character AddCharacter(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<Character>();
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
