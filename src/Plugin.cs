/*
 * Loads the mod's content and its item draw. Awake binds the settings, applies the Harmony patches
 * and the localization, and then asks for the asset bundle. OnBundleLoaded registers four effect
 * prefabs and the luggage prefab for network spawning. It also stores sound clips in static fields
 * and builds the item pool that WizardLuggage draws from. WizardLuggage replaces the base
 * luggage's spawn list with a weighted random draw from that static pool, checking each entry with
 * the game's spawn-validity test at draw time. PotionSoundNetwork plays a potion sound at a
 * position for everyone in the room through a Photon event, using the clips OnBundleLoaded stored.
 * A Harmony postfix logs segment and biome details on the host after each segment jump.
 */
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using PEAKLib.Core;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zorro.Core;
namespace WizardsLuggage
{
    /// <summary>
    /// The GUID in this attribute appears again, word for word, as the Harmony id in Awake and as
    /// the text before ':' in the hard-coded network prefab and item ids below.
    /// </summary>
    [BepInPlugin("MivaRo.WizardsLuggage", "Wizard's Luggage: Items from Another World", "1.0.0")]
    [BepInDependency("com.github.PEAKModding.PEAKLib.Items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.github.PEAKModding.PEAKLib.Core", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Stays null until Awake assigns it. WizardLuggage's pool and draw methods log through it,
        /// so they depend on Awake having run first.
        /// </summary>
        public static Plugin Instance { get; private set; } = null!;

        /// <summary>
        /// Bound in Awake. WizardLuggageDebug reads its Value on every frame, and OnBundleLoaded
        /// reports it once after registration.
        /// </summary>
        public static ConfigEntry<bool> EnableF8DebugSpawn { get; private set; } = null!;
  
        /// <summary>
        /// Each of these four ids is assigned in OnBundleLoaded only when its prefab is found in
        /// the bundle. Otherwise it keeps its initial value for the rest of the session.
        /// </summary>
        public static string PoisonCloudPrefabId { get; private set; } = "";

        public static string SporeCloudPrefabId { get; private set; } = "";

        public static string MushroomExplosionPrefabId { get; private set; } = "";

        public static string DrowsyCloudPrefabId { get; private set; } = "";

        /// <summary>
        /// The BepInEx Logger is protected on the plugin class. These two wrappers let static code
        /// such as WizardLuggage write to the same log source.
        /// </summary>
        public void LogInfo(string message)
        {
            Logger.LogInfo(message);
        }

        public void LogError(string message)
        {
            Logger.LogError(message);
        }

  
        /// <summary>
        /// The order matters. Instance is set first so later code can log through it, and the
        /// settings are bound before anything can read them. The bundle request comes last, because
        /// all content registration happens in its callback.
        /// </summary>
        private void Awake() {
            Instance = this;
            // The guard keeps a second copy off this GameObject. The component's OnEnable sets its
            // static instance and registers it for Photon events, which PotionSoundNetwork.Play
            // needs.
            if (GetComponent<PotionSoundNetwork>() == null)
                {
                    gameObject.AddComponent<PotionSoundNetwork>();
                }
            // Fills the static entries in WizardLuggageConfig. Until this call they are all null.
            WizardLuggageConfig.Bind(Config);

            EnableF8DebugSpawn = Config.Bind(
                "Experimental", "EnableF8DebugSpawn", false,
                "Enables spawning Wizard's Luggage using F8 for testing purposes.");

            var harmony = new Harmony("MivaRo.WizardsLuggage");
            // PatchAll scans this assembly for [HarmonyPatch] classes, so the biome logging
            // postfix below is applied here.
            harmony.PatchAll();

            // Локализации
            WizardLuggageLocalization.Apply();

            Logger.LogInfo("Wizard's Luggage: Items from Another World loaded!");
            // The file name must match the bundle shipped with the plugin. Everything in
            // OnBundleLoaded waits for this callback.
            BundleLoader.LoadBundleWithName(this, "wizardsluggage_itemsfromanotherworld.peakbundle", OnBundleLoaded);
        }

  
        /// <summary>
        /// Returns the first asset whose path contains assetNamePart, ignoring case, and that loads
        /// as an AudioClip. For example, "moonshine_sound" matches any path holding that text. A
        /// matching asset that is not audio loads as null, and the scan moves on. If nothing fits,
        /// the method logs an error and returns null, and PlayLocal later reports that clip as
        /// missing.
        /// </summary>
        private AudioClip LoadAudioClip(PeakBundle peakBundle, string assetNamePart)
        {
            foreach (var assetName in peakBundle.GetAllAssetNames())
            {
                if (assetName.IndexOf(assetNamePart, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                var clip = peakBundle.LoadAsset<AudioClip>(assetName);

                if (clip != null)
                    return clip;
            }

            Logger.LogError("Sound not found: " + assetNamePart);

            return null;
        }

        /// <summary>
        /// Runs once when the bundle arrives. It registers four effect prefabs, loads the sound
        /// clips, prepares the potion items and fills the weighted pool, and then registers the
        /// luggage prefab. Each step logs its own failure and lets the later steps go on, except a
        /// missing luggage prefab.
        /// </summary>
        private void OnBundleLoaded(PeakBundle peakBundle) {
            // This runs before the ItemDatabase lookups below that search for the mod's potion
            // ids.
            peakBundle.Mod.RegisterContent();
            var bundleAssetNames = peakBundle.GetAllAssetNames();
            GameObject customPoisonExplosionPrefab = null;
            GameObject customSporeCloudPrefab = null;
            GameObject customMushroomExplosionPrefab = null;
            GameObject customDrowsyCloudPrefab = null;
            // Each check compares the end of the full asset path, leading slash included and
            // ignoring case, so only an asset with exactly that file name matches. If two assets
            // ended the same way, the later one would overwrite the earlier.
            foreach (var assetName in bundleAssetNames)
            {
                if (assetName.EndsWith("/wizard_vfx_poisonexplo.prefab", StringComparison.OrdinalIgnoreCase))
                {
                    customPoisonExplosionPrefab = peakBundle.LoadAsset<GameObject>(assetName);
                }

                if (assetName.EndsWith("/wizard_vfx_sporeexplo.prefab", StringComparison.OrdinalIgnoreCase))
                {
                    customSporeCloudPrefab = peakBundle.LoadAsset<GameObject>(assetName);
                }

                 if (assetName.EndsWith("/wizard_vfx_sporeexploexplo.prefab", StringComparison.OrdinalIgnoreCase))
                {
                    customMushroomExplosionPrefab = peakBundle.LoadAsset<GameObject>(assetName);
                }

                if (assetName.EndsWith("/wizard_vfx_drowsyexplo.prefab", StringComparison.OrdinalIgnoreCase))
                {
                    customDrowsyCloudPrefab = peakBundle.LoadAsset<GameObject>(assetName);
                }
            }
            // The same four steps repeat for each effect prefab. A PhotonView is added if missing,
            // because Photon network instantiation needs one on the prefab. Then the prefab is
            // registered, its id is stored, and HasNetworkPrefab checks the id. A registration
            // under a different name therefore lands in the error branch.
            if (customPoisonExplosionPrefab != null)
            {
                if (customPoisonExplosionPrefab.GetComponent<PhotonView>() == null)
                {
                    customPoisonExplosionPrefab.AddComponent<PhotonView>();
                }

                NetworkPrefabManager.RegisterNetworkPrefab(peakBundle.Mod, customPoisonExplosionPrefab);

                PoisonCloudPrefabId = "MivaRo.WizardsLuggage:Wizard_VFX_PoisonExplo";

                if (NetworkPrefabManager.HasNetworkPrefab(PoisonCloudPrefabId))
                {
                    Logger.LogInfo("Poison cloud registered!");
                }
                else
                {
                    Logger.LogError("Poison cloud network registration failed!");
                }
            }
            else
            {
                Logger.LogError("Custom Wizard_VFX_PoisonExplo prefab not found in bundle!");
            }

            if (customSporeCloudPrefab != null)
            {
                if (customSporeCloudPrefab.GetComponent<PhotonView>() == null)
                {
                    customSporeCloudPrefab.AddComponent<PhotonView>();
                }

                NetworkPrefabManager.RegisterNetworkPrefab(peakBundle.Mod, customSporeCloudPrefab);

                SporeCloudPrefabId = "MivaRo.WizardsLuggage:Wizard_VFX_SporeExplo";

                if (NetworkPrefabManager.HasNetworkPrefab(SporeCloudPrefabId))
                {
                    Logger.LogInfo("Spore cloud registered!");
                }
                else
                {
                    Logger.LogError("Spore cloud network registration failed!");
                }
            }
            else
            {
                Logger.LogError("Custom Wizard_VFX_SporeExplo prefab not found in bundle!");
            }




            if (customMushroomExplosionPrefab != null)
            {
                if (customMushroomExplosionPrefab.GetComponent<PhotonView>() == null)
                {
                    customMushroomExplosionPrefab.AddComponent<PhotonView>();
                }

                NetworkPrefabManager.RegisterNetworkPrefab(peakBundle.Mod, customMushroomExplosionPrefab);

                // This id belongs to the sporeexploexplo asset. It is kept apart from the spore
                // cloud's SporeExplo id set above.
                MushroomExplosionPrefabId = "MivaRo.WizardsLuggage:Wizard_VFX_SporeExploExplo";

                if (NetworkPrefabManager.HasNetworkPrefab(MushroomExplosionPrefabId))
                {
                    Logger.LogInfo("Mushroom explosion registered!");
                }
                else
                {
                    Logger.LogError("Mushroom explosion network registration failed!");
                }
            }
            else
            {
                Logger.LogError("Custom Wizard_VFX_SporeExploExplo prefab not found in bundle!");
            }

            if (customDrowsyCloudPrefab != null)
            {
                if (customDrowsyCloudPrefab.GetComponent<PhotonView>() == null)
                {
                    customDrowsyCloudPrefab.AddComponent<PhotonView>();
                }

                NetworkPrefabManager.RegisterNetworkPrefab(peakBundle.Mod, customDrowsyCloudPrefab);

                DrowsyCloudPrefabId = "MivaRo.WizardsLuggage:Wizard_VFX_DrowsyExplo";

                if (NetworkPrefabManager.HasNetworkPrefab(DrowsyCloudPrefabId))
                {
                    Logger.LogInfo("Drowsy cloud registered!");
                }
                else
                {
                    Logger.LogError("Drowsy cloud network registration failed!");
                }
            }
            else
            {
                Logger.LogError("Custom Wizard_VFX_DrowsyExplo prefab not found in bundle!");
            }
            // PotionSoundNetwork.GetClip reads the first four of these static fields, and
            // MoonShineHeldSound reads HeldClip. Any clip not found stays null.
            FrostbiteSoundNetwork.FrostbiteClip = LoadAudioClip(peakBundle, "frostbitesound");
            HeartOfEternitySoundNetwork.HeartOfEternityClip = LoadAudioClip(peakBundle, "heartofeternity_sound");
            MoonShineSoundNetwork.MoonShineClip = LoadAudioClip(peakBundle, "moonshine_sound");
            AntiPetrificationSoundNetwork.AntiPetrificationClip = LoadAudioClip(peakBundle, "anti-petrificationpotion_sound");
            MoonShineHeldSound.HeldClip = LoadAudioClip(peakBundle, "took_moonshine_elixir");
            // Four ids carry the mod prefix. "Cure-All" is looked up exactly as written, and it
            // only joins the pool, with no component setup.
            string[] potionItemIds = new string[]
            {
                "MivaRo.WizardsLuggage:MoonShineElixir",
                "MivaRo.WizardsLuggage:HeartofEternityElixir",
                "MivaRo.WizardsLuggage:FrostbitePotion",
                "MivaRo.WizardsLuggage:Anti-PetrificationPotion",
                "Cure-All"
            };
            var potionPool = new List<GameObject>();
            foreach (var id in potionItemIds)
            {
                if (ItemDatabase.TryGetItem(id, out Item potionItem))
                {
                    // Each potion gets its action component, added only if missing. The three
                    // flags are set so that only OnCastFinished is enabled, and all four potions
                    // get the same setting. The ids differ, so at most one of these separate if
                    // blocks runs per item.
                    if (id == "MivaRo.WizardsLuggage:MoonShineElixir")
                    {
                        var action = potionItem.gameObject.GetComponent<MoonShineElixirAction>();
                        if (action == null)
                            action = potionItem.gameObject.AddComponent<MoonShineElixirAction>();
                        action.OnConsumed = false;
                        action.OnPressed = false;
                        action.OnCastFinished = true;
                        // MoonShine alone also gets MoonShineHeldSound, which plays the HeldClip
                        // loaded above.
                        var sound = potionItem.gameObject.GetComponent<MoonShineHeldSound>();
                        if (sound == null)
                            potionItem.gameObject.AddComponent<MoonShineHeldSound>();
                    }
                    if (id == "MivaRo.WizardsLuggage:FrostbitePotion")
                    {
                        var action = potionItem.gameObject.GetComponent<FrostbitePotionAction>();
                        if (action == null)
                            action = potionItem.gameObject.AddComponent<FrostbitePotionAction>();
                        action.OnConsumed = false;
                        action.OnPressed = false;
                        action.OnCastFinished = true;
                    }
                    if (id == "MivaRo.WizardsLuggage:HeartofEternityElixir")
                    {
                        var action = potionItem.gameObject.GetComponent<HeartOfEternityElixirAction>();
                        if (action == null)
                            action = potionItem.gameObject.AddComponent<HeartOfEternityElixirAction>();
                        action.OnConsumed = false;
                        action.OnPressed = false;
                        action.OnCastFinished = true;
                    }
                    if (id == "MivaRo.WizardsLuggage:Anti-PetrificationPotion")
                    {
                        var action = potionItem.gameObject.GetComponent<AntiPetrificationPotionSoundAction>();
                        if (action == null)
                            action = potionItem.gameObject.AddComponent<AntiPetrificationPotionSoundAction>();
                        action.OnConsumed = false;
                        action.OnPressed = false;
                        action.OnCastFinished = true;
                    }
                    // The Contains check stops the same GameObject from entering the pool twice,
                    // for example if two ids resolved to one object.
                    if (!potionPool.Contains(potionItem.gameObject))
                    {
                        potionPool.Add(potionItem.gameObject);
                    }
                }
                else
                {
                    // A missing potion is skipped, and the pool is just one entry smaller.
                    Logger.LogError("Potion item not found: " + id);
                }
            }
            // These are numeric item ids. Each of these sixteen also has an entry in
            // WizardLuggage.ItemWeights, which sets its draw weight. An id added here without a
            // weight there would draw at DefaultWeight 100.
            var additionalObjects = new ushort[]
            {
                115,
                25,
                110,
                173,
                67,
                175,
                74,
                43,
                58,
                183,
                47,
                192,
                180,
                182,
                179,
                170,
            };
            foreach (var itemId in additionalObjects)
            {
                if (ItemDatabase.TryGetItem(itemId, out Item item))
                {
                    if (!potionPool.Contains(item.gameObject))
                    {
                        potionPool.Add(item.gameObject);
                    }
                }
                else
                {
                    // An unknown id is only warned about, and the remaining ids are still
                    // processed.
                    Logger.LogWarning("Additional item not found, ID: " + itemId);
                }
            }
            // SetPotionPool turns these GameObjects into weighted entries. It drops any without an
            // Item component or with a weight of 0 or less, so the count logged next can exceed
            // the final pool. The call comes before the luggage prefab is loaded, so the pool is
            // set even when that prefab is missing.
            WizardLuggage.SetPotionPool(potionPool);
            Logger.LogInfo("Wizard's Luggage item pool size: " + potionPool.Count);
            // This load uses an exact bundle path rather than the suffix scan above, so it returns
            // null if the path is not exactly this one.
            var luggagePrefab = peakBundle.LoadAsset<GameObject>("assets/_МОД/БАГАЖ/wizard's luggage.prefab");
            if (luggagePrefab == null)
            {
                Logger.LogError("Wizard's Luggage prefab not found in bundle!");
                // Returning here skips registration, and neither the debug spawner nor the scanner
                // is added.
                return;
            }
            // The rename comes before registration. The F8 spawn and the check below look the
            // luggage up by this name under the mod's prefix.
            luggagePrefab.name = "SyraLixLuggage";
            // Added before registration, so the registered prefab already carries the sounds
            // component.
            var sounds = luggagePrefab.GetComponent<WizardLuggageSounds>();
            if (sounds == null)
            {
                luggagePrefab.AddComponent<WizardLuggageSounds>();
            }

            NetworkPrefabManager.RegisterNetworkPrefab(
                peakBundle.Mod,
                luggagePrefab
            );
            // The check uses the same hard-coded id that WizardLuggageDebug spawns with.
            bool luggageRegistered =
                NetworkPrefabManager.HasNetworkPrefab("MivaRo.WizardsLuggage:SyraLixLuggage");
            if (luggageRegistered)
            {
                // The F8 spawner and the scanner are attached only once the luggage prefab is
                // confirmed registered.
                if (GetComponent<WizardLuggageDebug>() == null)
                {
                    gameObject.AddComponent<WizardLuggageDebug>();
                }
                if (GetComponent<WizardLuggageScanner>() == null)
                {
                    gameObject.AddComponent<WizardLuggageScanner>();
                }
                Logger.LogInfo("Wizard's Luggage registered!");
                // This logs the setting as it stands now. WizardLuggageDebug reads the entry again
                // on every frame.
                Logger.LogInfo("F8 Debug Spawn: " + (EnableF8DebugSpawn.Value ? "Enabled" : "Disabled"));
            }
            else
            {
                Logger.LogError("Wizard's Luggage network registration failed!");
            }

            Logger.LogInfo("Wizard's Luggage: bundle content registered!");
        }
    }
    /// <summary>
    /// One copy sits on the plugin's GameObject, added in Awake. The static field lets the static
    /// Play method reach it. It receives Photon events only while enabled, since OnEnable and
    /// OnDisable add and remove it as a callback target.
    /// </summary>
    public class PotionSoundNetwork : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// Photon keeps event codes 200 and above for its own use, so 199 is the highest custom
        /// code. OnEvent ignores every other code.
        /// </summary>
        private const byte SoundEventCode = 199;
        /// <summary>
        /// The last copy to be enabled wins. OnDisable and OnDestroy clear the field only if it
        /// still points at that copy, so losing a second copy leaves the first one's reference
        /// intact.
        /// </summary>
        private static PotionSoundNetwork instance;
        private void OnEnable()
        {
            instance = this;

            PhotonNetwork.AddCallbackTarget(this);

            Debug.Log("[Potion Sound] Network listener registered.");
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);

            if (instance == this)
                instance = null;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// There are three paths. With no listener it logs an error and plays nothing. Outside a
        /// room it plays only locally. In a room it sends a reliable event to everyone, including
        /// this client, so the sender also hears it through OnEvent rather than by a direct call.
        /// Only a failed send falls back to local playback on this client alone.
        /// </summary>
        public static void Play(
            PotionSoundType soundType,
            Vector3 position
        )
        {
            if (instance == null)
            {
                Debug.LogError(
                    "[Potion Sound] Network listener is not initialized!"
                );

                return;
            }

            // Локальная игра
            if (!PhotonNetwork.InRoom)
            {
                instance.PlayLocal(soundType, position);
                return;
            }

            // The payload is the enum value as a byte, then x, y and z as floats. OnEvent's type
            // checks depend on exactly this order and these types.
            object[] data =
            {
                (byte)soundType,
                position.x,
                position.y,
                position.z
            };

            bool success =
                PhotonNetwork.RaiseEvent(
                    SoundEventCode,
                    data,
                    new RaiseEventOptions
                    {
                        Receivers = ReceiverGroup.All
                    },
                    SendOptions.SendReliable
                );

            if (!success)
            {
                Debug.LogWarning(
                    "[Potion Sound] Network event failed. " +
                    "Playing locally."
                );

                instance.PlayLocal(
                    soundType,
                    position
                );
            }
        }

        /// <summary>
        /// Reads the event back into a sound and a position. For example, a payload of a byte and
        /// the floats 1, 2 and 3 plays that enum value at (1, 2, 3). A payload shorter than four
        /// elements, or with any element of another type, is logged and dropped.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != SoundEventCode)
                return;

            object[] data =
                photonEvent.CustomData as object[];

            if (data == null || data.Length < 4)
            {
                Debug.LogWarning(
                    "[Potion Sound] Invalid event data."
                );

                return;
            }

            if (
                !(data[0] is byte) ||
                !(data[1] is float) ||
                !(data[2] is float) ||
                !(data[3] is float)
            )
            {
                Debug.LogWarning(
                    "[Potion Sound] Incorrect event data types."
                );

                return;
            }

            PotionSoundType soundType =
                (PotionSoundType)(byte)data[0];

            Vector3 position =
                new Vector3(
                    (float)data[1],
                    (float)data[2],
                    (float)data[3]
                );

            // Playback goes through the static field rather than this object. The check covers the
            // case where that field has been cleared.
            if (instance == null)
                return;

            instance.PlayLocal(
                soundType,
                position
            );
        }

        /// <summary>
        /// Makes a temporary 3D sound object at the position. With linear rolloff, volume 0.5 holds
        /// within 5 units and falls to zero at 500. A listener at 252.5 units gets half of it,
        /// since (500 - 252.5) / 495 is 0.5. A Doppler level of 0 keeps the pitch fixed when the
        /// listener moves.
        /// </summary>
        private void PlayLocal(
            PotionSoundType soundType,
            Vector3 position
        )
        {
            AudioClip clip =
                GetClip(soundType);

            if (clip == null)
            {
                Debug.LogError(
                    "[Potion Sound] AudioClip is missing: " +
                    soundType
                );

                return;
            }

            GameObject soundObject =
                new GameObject(
                    "PotionSound_" + soundType
                );

            soundObject.transform.position =
                position;

            AudioSource source =
                soundObject.AddComponent<AudioSource>();

            source.clip = clip;
            source.volume = 0.5f;
            source.pitch = 1f;
            source.spatialBlend = 1f;
            source.rolloffMode =
                AudioRolloffMode.Linear;
            source.minDistance = 5f;
            source.maxDistance = 500f;
            source.dopplerLevel = 0f;
            source.Play();

            // The object is destroyed half a second after the clip ends. A 2-second clip, for
            // example, is removed at 2.5 seconds.
            Destroy(
                soundObject,
                clip.length + 0.5f
            );

            Debug.Log(
                "[Potion Sound] Playing: " +
                soundType
            );
        }

        /// <summary>
        /// Maps each sound type to a static clip stored by OnBundleLoaded. Any type not listed, or
        /// a clip that failed to load, gives null, which PlayLocal logs.
        /// </summary>
        private AudioClip GetClip(
            PotionSoundType soundType
        )
        {
            switch (soundType)
            {
                case PotionSoundType.AntiPetrification:
                    return AntiPetrificationSoundNetwork
                        .AntiPetrificationClip;

                case PotionSoundType.Frostbite:
                    return FrostbiteSoundNetwork
                        .FrostbiteClip;

                case PotionSoundType.HeartOfEternity:
                    return HeartOfEternitySoundNetwork
                        .HeartOfEternityClip;

                case PotionSoundType.MoonShine:
                    return MoonShineSoundNetwork
                        .MoonShineClip;
            }

            return null;
        }
    }

    /// <summary>
    /// The GetObjectsToSpawn override is the only link between the base luggage and the static
    /// pool, which every instance shares.
    /// </summary>
    public class WizardLuggage : Luggage
    {
  
        /// <summary>
        /// Used for any item found in neither weight table.
        /// </summary>
        private const float DefaultWeight = 100f;

        /// <summary>
        /// Keys are item ids. Weights only matter relative to each other within one draw. With both
        /// 74 and 183 available, 74 at 15 is 150 times as likely per pick as 183 at 0.1.
        /// </summary>
        private static readonly Dictionary<ushort, float> ItemWeights =
            new Dictionary<ushort, float>
            {
                { 74, 15f },
                { 183, 0.1f },
                { 173, 20f },
                { 110, 20f },
                { 43, 32f },
                { 115, 35f },
                { 47, 1f },
                { 175, 21f },
                { 67, 10f },
                { 25, 18.5f },
                { 192, 15f },
                { 58, 15f },
                { 180, 1f },
                { 182, 1f },
                { 179, 1f },
                { 170, 1f },
            };

   
        /// <summary>
        /// Keys are matched against prefab names with the mod's "<id>:" prefix stripped, so they
        /// carry no mod prefix.
        /// </summary>
        private static readonly Dictionary<string, float> PotionWeights =
            new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase)
            {
                { "Cure-All", 35f },
                { "MoonShineElixir", 20f },
                { "HeartofEternityElixir", 13f },
                { "FrostbitePotion", 25f },
                { "Anti-PetrificationPotion", 40f },
            };

        /// <summary>
        /// Stores the Item component and the weight once, when the pool is built, so a draw does
        /// not look them up again.
        /// </summary>
        private class WeightedItem
        {
            public GameObject Prefab;
            public Item ItemComponent;
            public float Weight;

            public WeightedItem(GameObject prefab, Item itemComponent, float weight)
            {
                Prefab = prefab;
                ItemComponent = itemComponent;
                Weight = weight;
            }
        }

        /// <summary>
        /// Static, so every WizardLuggage instance draws from one list. Only SetPotionPool replaces
        /// its contents.
        /// </summary>
        private static readonly List<WeightedItem> PotionPool =
            new List<WeightedItem>();

        /// <summary>
        /// Lookup order: the numeric itemID table first, then the prefab name with "(Clone)" and
        /// the mod's "<id>:" prefix stripped, matched case-insensitively. Anything else gets
        /// DefaultWeight 100, which outweighs every listed entry; for example, 100 against 183's
        /// 0.1.
        /// </summary>
        private static float GetItemWeight(Item item)
        {
            // A null item gets 0, which SetPotionPool treats as disabled.
            if (item == null)
                return 0f;

            if (ItemWeights.TryGetValue(item.itemID, out float configWeight))
            {
                // Mathf.Max turns a negative table value into 0, which also excludes the item.
                return Mathf.Max(0f, configWeight);
            }

            string prefabName = item.gameObject.name;

            prefabName = prefabName.Replace("(Clone)", "").Trim();
            // For example, "Mod:FrostbitePotion(Clone)" becomes "Mod:FrostbitePotion" and then
            // "FrostbitePotion", which weighs 25. With no colon, IndexOf returns -1, so the
            // substring starts at 0 and keeps the whole name.
            prefabName = prefabName.Substring(prefabName.IndexOf(':') + 1);

            if (PotionWeights.TryGetValue(prefabName, out float potionWeight))
            {
                return Mathf.Max(0f, potionWeight);
            }

            return DefaultWeight;
        }

        /// <summary>
        /// Clearing comes first, so each call replaces the pool, and a null list leaves it empty.
        /// Null entries, entries without an Item, and weights of 0 or less are skipped. The last
        /// two are logged at Info level.
        /// </summary>
        public static void SetPotionPool(List<GameObject> potions)
        {
            PotionPool.Clear();

            if (potions == null)
                return;

            foreach (var potion in potions)
            {
                if (potion == null)
                    continue;

                Item item = potion.GetComponent<Item>();

                if (item == null)
                {
                    Plugin.Instance.LogInfo(
                        "[Wizard Luggage] Item component missing: " +
                        potion.name
                    );

                    continue;
                }

                float weight = GetItemWeight(item);

                if (weight <= 0f)
                {
                    Plugin.Instance.LogInfo(
                        "[Wizard Luggage] Item disabled by weight: " +
                        potion.name
                    );

                    continue;
                }

                PotionPool.Add(new WeightedItem(potion, item, weight));
            }

            Plugin.Instance.LogInfo(
                "[Wizard Luggage] Weighted item pool size: " +
                PotionPool.Count
            );
        }

        /// <summary>
        /// Null parts make an entry invalid. The game's IsValidToSpawn is asked on every draw, so
        /// an entry stays in the pool while being left out of draws in which the check fails. An
        /// exception thrown there counts as invalid.
        /// </summary>
        private static bool IsItemValid(WeightedItem entry)
        {
            if (entry == null ||
                entry.ItemComponent == null ||
                entry.Prefab == null)
            {
                return false;
            }

            try
            {
                return entry.ItemComponent.IsValidToSpawn();
            }
            catch (Exception ex)
            {
                Plugin.Instance.LogError(
                    "[Wizard Luggage] IsValidToSpawn failed for " +
                    entry.Prefab.name +
                    ": " +
                    ex.Message
                );

                return false;
            }
        }

        /// <summary>
        /// A weighted draw over the entries that pass IsItemValid. It returns an empty list for an
        /// empty pool, a spawnCount of 0 or less, or no valid entries.
        /// </summary>
        public static List<GameObject> GetRandomPotions(
            int spawnCount,
            bool canRepeat = false
        )
        {
            var result = new List<GameObject>();

            if (PotionPool.Count == 0 || spawnCount <= 0)
                return result;

            var availableItems = new List<WeightedItem>();

            foreach (var entry in PotionPool)
            {
                if (IsItemValid(entry))
                {
                    availableItems.Add(entry);
                }

            }

            if (availableItems.Count == 0)
            {
                Plugin.Instance.LogInfo(
                    "[Wizard Luggage] No valid items available!"
                );

                return result;
            }

            // Without repeats the count is capped at the number of valid entries. For example,
            // asking for 6 with 4 valid returns 4. With repeats, all 6 are drawn.
            int countToSpawn = canRepeat
                ? spawnCount
                : Mathf.Min(spawnCount, availableItems.Count);

            for (int i = 0; i < countToSpawn; i++)
            {
                // The total is summed again on each pass, because without repeats the previous
                // pick has left the list.
                float totalWeight = 0f;

                foreach (var item in availableItems)
                {
                    totalWeight += item.Weight;
                }

                // SetPotionPool keeps only positive weights, and the list never runs empty within
                // countToSpawn, so this break is only a guard.
                if (totalWeight <= 0f)
                {
                    break;
                }

                // Unity's float Random.Range can return its upper bound. The strict < below then
                // matches nothing, and the default pick holds.
                float randomWeight = UnityEngine.Random.Range(0f, totalWeight);

                float currentWeight = 0f;

                // Starts on the last entry, so a roll that no entry claims still returns an item.
                WeightedItem selectedItem =
                    availableItems[availableItems.Count - 1];

                // A cumulative walk. With weights 35, 40 and 0.1, the total is 75.1. A roll of 50
                // passes 35, then stops at 75 because 50 < 75, so the second entry is chosen.
                foreach (var item in availableItems)
                {
                    currentWeight += item.Weight;

                    if (randomWeight < currentWeight)
                    {
                        selectedItem = item;
                        break;
                    }
                }

                result.Add(selectedItem.Prefab);

                Plugin.Instance.LogInfo(
                    "[Wizard Luggage] Selected item: " +
                    selectedItem.Prefab.name +
                    " | Weight: " +
                    selectedItem.Weight
                );

                // Without repeats the chosen entry is removed, so the next pass shares the weight
                // among the rest. With repeats, the same entry can come up again.
                if (!canRepeat)
                {
                    availableItems.Remove(selectedItem);
                }
            }

            return result;
        }

        protected override List<GameObject> GetObjectsToSpawn(
            int spawnCount,
            bool canRepeat = false
        )
        {
            return GetRandomPotions(spawnCount, canRepeat);
        }
    }

  
    /// <summary>
    /// The target method is named by a string, so that string must match a method on MapHandler
    /// exactly.
    /// </summary>
    [HarmonyPatch(typeof(MapHandler), "JumpToSegmentLogic")]
    internal static class WizardLuggageBiomeDebug
    {
        /// <summary>
        /// Harmony fills newSegment only if its name matches the target method's parameter name.
        /// Only the master client logs anything.
        /// </summary>
        private static void Postfix(Segment newSegment)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
                return;

            MapHandler mapHandler =
                Singleton<MapHandler>.Instance;

            if (mapHandler == null)
            {
                UnityEngine.Debug.Log(
                    "[Wizard Luggage BIOME DEBUG] MapHandler is NULL!"
                );
                return;
            }

            MapHandler.MapSegment selectedSegment =
                MapHandler.CurrentMapSegment;

            UnityEngine.Debug.Log(
                "[Wizard Luggage BIOME DEBUG] Segment: " +
                newSegment +
                " | Current segment index: " +
                MapHandler.CurrentSegmentNumber +
                " | Selected biome: " +
                selectedSegment.biome
            );

            UnityEngine.GameObject segmentParent =
                selectedSegment.segmentParent;

            if (segmentParent == null)
            {
                UnityEngine.Debug.Log(
                    "[Wizard Luggage BIOME DEBUG] Segment parent is NULL!"
                );
                return;
            }

            // Passing true includes inactive children, so the Active field in the log shows which
            // biome objects are switched on.
            Biome[] biomes =
                segmentParent.GetComponentsInChildren<Biome>(true);

            foreach (var biome in biomes)
            {
                UnityEngine.Debug.Log(
                    "[Wizard Luggage BIOME DEBUG] Biome object: " +
                    biome.gameObject.name +
                    " | BiomeType: " +
                    biome.biomeType +
                    " | Active: " +
                    biome.gameObject.activeInHierarchy
                );
            }
        }
    }
}
