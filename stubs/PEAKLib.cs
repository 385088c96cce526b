// Stand-in for PEAKLib.Core, the game's modding library, which no registry serves. Written from
// what the plugin calls: loading its bundle, registering the bundle's items in the game's
// ItemDatabase, and registering and spawning network prefabs through Photon. The bundle it reads
// is the plugin's placeholder, a text file: one asset a line, "path | components"; a path that goes
// on past a prefab's file name is a child object of that prefab; an AudioClip line gives the
// clip's length in seconds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PEAKLib.Core
{
    public class ModDefinition
    {
        internal readonly List<GameObject> itemPrefabs = new List<GameObject>();

        public string Id { get; internal set; }

        /// <summary>
        /// Puts the bundle's items into the game's ItemDatabase, each prefab named "Id:name" and
        /// given an item id that no item has.
        /// </summary>
        public void RegisterContent()
        {
            foreach (var prefab in itemPrefabs)
            {
                Item item = prefab.GetComponent<Item>();
                prefab.name = Id + ":" + prefab.name;
                item.itemID = ItemDatabase.NextFreeId();
                ItemDatabase.Add(item);
            }
            itemPrefabs.Clear();
        }
    }

    public class PeakBundle
    {
        private readonly Dictionary<string, Object> assets =
            new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public ModDefinition Mod { get; }

        internal PeakBundle(string guid, IEnumerable<string> lines)
        {
            Mod = new ModDefinition { Id = guid };
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split('|');
                string path = parts[0].Trim();
                string[] tokens = parts.Length > 1
                    ? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    : new string[0];
                AddAsset(path, tokens);
            }
            Mod.itemPrefabs.AddRange(assets.Values.OfType<GameObject>().Where(g => g.GetComponent<Item>() != null));
        }

        private void AddAsset(string path, string[] tokens)
        {
            if (tokens.Length > 0 && tokens[0] == nameof(AudioClip))
            {
                float seconds = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                assets[path] = AudioClip.Create(FileName(path), (int)(seconds * 44100), 1, 44100, false);
                return;
            }
            int prefabEnd = path.IndexOf(".prefab", StringComparison.OrdinalIgnoreCase) + ".prefab".Length;
            string prefabPath = path.Substring(0, prefabEnd);
            GameObject target;
            if (prefabEnd == path.Length)
            {
                target = new GameObject(FileName(path), true);
                assets[path] = target;
            }
            else
            {
                target = (GameObject)assets[prefabPath];
                foreach (string childName in path.Substring(prefabEnd + 1).Split('/'))
                {
                    Transform child = target.transform.Find(childName);
                    if (child == null)
                    {
                        var created = new GameObject(childName, true);
                        created.transform.SetParent(target.transform);
                        child = created.transform;
                    }
                    target = child.gameObject;
                }
            }
            foreach (string typeName in tokens)
                target.AddComponent(FindComponentType(typeName));
        }

        private static string FileName(string path) => Path.GetFileNameWithoutExtension(path);

        private static Type FindComponentType(string typeName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            return type ?? throw new InvalidDataException("Unknown component in bundle: " + typeName);
        }

        private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>Asset paths in lower case, as Unity lists them.</summary>
        public string[] GetAllAssetNames() =>
            assets.Keys.Select(k => k.ToLowerInvariant()).ToArray();

        public T LoadAsset<T>(string name) where T : Object =>
            assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }

    public static class BundleLoader
    {
        /// <summary>
        /// Finds the bundle under the plugin's folder, reads it and hands it on a later frame.
        /// </summary>
        public static void LoadBundleWithName(BaseUnityPlugin plugin, string fileName, Action<PeakBundle> onLoaded)
        {
            string folder = Path.GetDirectoryName(plugin.Info.Location);
            string file = Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault();
            if (file == null)
            {
                Debug.LogError("[PEAKLib] Bundle not found: " + fileName + " under " + folder);
                return;
            }
            var bundle = new PeakBundle(plugin.Info.Metadata.GUID, File.ReadAllLines(file));
            EngineHost.OnNextFrame(() => onLoaded(bundle));
        }
    }

    public static class NetworkPrefabManager
    {
        /// <summary>Registers the prefab under the id "mod Id:name".</summary>
        public static void RegisterNetworkPrefab(ModDefinition mod, GameObject prefab)
        {
            string id = mod.Id + ":" + prefab.name;
            if (PhotonNetwork.PrefabPool.ResourceCache.ContainsKey(id))
                throw new ArgumentException("A network prefab is already registered as " + id);
            PhotonNetwork.PrefabPool.ResourceCache[id] = prefab;
        }

        public static bool HasNetworkPrefab(string id) => PhotonNetwork.PrefabPool.ResourceCache.ContainsKey(id);

        /// <summary>Spawns a registered prefab as a room object; only the master can.</summary>
        public static GameObject SpawnNetworkPrefab(string id, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!HasNetworkPrefab(id))
                throw new KeyNotFoundException("No network prefab is registered as " + id);
            if (!PhotonNetwork.IsMasterClient)
                throw new InvalidOperationException("Only the master client can spawn " + id);
            return PhotonNetwork.InstantiateRoomObject(id, position, rotation, group, data);
        }
    }
}
