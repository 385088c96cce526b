// Stand-in for the game's own classes (global namespace, Peak.Afflictions, Zorro.Core), which no
// registry serves. Written from what the plugin calls and patches: items and their actions,
// characters with their statuses and afflictions, interaction, the stamina bar, spawners and
// luggage, the map and its segments, localization and the item database. Methods that the plugin
// patches keep its names and parameter names and are never inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;
using Object = UnityEngine.Object;

public enum ItemState
{
    Ground,
    Held,
    InBackpack
}

public class Item : MonoBehaviour
{
    public ushort itemID;
    public Character holderCharacter;
    private ItemState state;

    public event Action<ItemState> OnStateChange;

    /// <summary>A change of state fires OnStateChange.</summary>
    public ItemState itemState
    {
        get => state;
        set
        {
            if (state == value)
                return;
            state = value;
            OnStateChange?.Invoke(value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanUsePrimary() => itemState == ItemState.Held && holderCharacter != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanUseSecondary() =>
        CanUsePrimary() && Interaction.instance != null && Interaction.instance.hasValidTargetCharacter;

    public void FinishCastPrimary() => RunCastActions(holderCharacter);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishCastSecondary() => RunCastActions(Interaction.instance?.bestCharacter?.character);

    public void CancelUseSecondary() => Debug.Log("[Item] " + name + ": secondary use cancelled.");

    public virtual bool IsValidToSpawn() => true;

    /// <summary>Runs the item's actions that are set to fire when a cast finishes, on the target.</summary>
    private void RunCastActions(Character target)
    {
        foreach (var action in gameObject.components.OfType<ItemAction>().ToArray())
        {
            if (!action.OnCastFinished)
                continue;
            action.character = target;
            action.RunAction();
        }
    }
}

public class ItemAction : MonoBehaviour
{
    public bool OnConsumed;
    public bool OnPressed;
    public bool OnCastFinished;

    /// <summary>The character the use is on.</summary>
    public Character character { get; internal set; }

    public virtual void RunAction() { }
}

public class CharacterData
{
    public bool isSkeleton;
    public bool passedOut;
    public bool dead;
}

public class Character : MonoBehaviour
{
    public class CharacterRefs
    {
        public CharacterAfflictions afflictions;
        public CharacterCustomization customization;
    }

    public static Character observedCharacter;

    public CharacterRefs refs;
    public CharacterData data;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        data = new CharacterData();
        refs = new CharacterRefs
        {
            afflictions = GetComponent<CharacterAfflictions>() ?? gameObject.AddComponent<CharacterAfflictions>(),
            customization = GetComponent<CharacterCustomization>() ?? gameObject.AddComponent<CharacterCustomization>()
        };
        refs.afflictions.character = this;
        if (GetComponent<CharacterInteractible>() == null)
            gameObject.AddComponent<CharacterInteractible>().character = this;
    }

    private void Update() => HandleLife();

    /// <summary>Full statuses make a character pass out, and kill a skeleton.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleLife()
    {
        if (data.dead)
            return;
        bool full = refs.afflictions.statusSum >= 1f;
        if (full && data.isSkeleton)
            RPCA_Die();
        else
            data.passedOut = full;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die()
    {
        data.dead = true;
    }
}

public class CharacterCustomization : MonoBehaviour
{
    public Color statusPulseColor;
    public float statusPulseStrength;

    public void PulseStatus(Color color, float strength = 1f)
    {
        statusPulseColor = color;
        statusPulseStrength = strength;
    }

    private void Update() => statusPulseStrength = Mathf.Max(0f, statusPulseStrength - Time.deltaTime);
}

public class CharacterInteractible : MonoBehaviour
{
    public Character character;
}

public class CharacterClimbing : MonoBehaviour
{
    public Character character;

    /// <summary>How far the character fell since it last checked.</summary>
    public float fallDistance;

    private void Awake() => character = GetComponent<Character>();

    /// <summary>Falls of over 2 units injure, 5% for each unit past that.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckFallDamage()
    {
        float distance = fallDistance;
        fallDistance = 0f;
        if (distance > 2f)
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, (distance - 2f) * 0.05f);
    }
}

public class CharacterAfflictions : MonoBehaviour
{
    /// <summary>
    /// The game's own status list also holds Hunger and other statuses, so these numbers need not
    /// match the game's.
    /// </summary>
    public enum STATUSTYPE
    {
        Injury,
        Cold,
        Poison,
        Crab,
        Drowsy,
        Weight,
        Hot,
        Thorns,
        Spores,
        Web,
        Ghost,
        BogWater,
        StretchedM
    }

    public Character character;
    public readonly List<Affliction> afflictionList = new List<Affliction>();
    private readonly float[] statuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];

    public float statusSum => statuses.Sum();

    public float GetCurrentStatus(STATUSTYPE statusType) => statuses[(int)statusType];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddStatus(STATUSTYPE statusType, float amount, bool fromRPC = false) =>
        SetStatus(statusType, GetCurrentStatus(statusType) + amount);

    public void SubtractStatus(STATUSTYPE statusType, float amount, bool fromRPC = false) =>
        SetStatus(statusType, GetCurrentStatus(statusType) - amount);

    /// <summary>No status ever goes below 0.</summary>
    public void SetStatus(STATUSTYPE statusType, float amount, bool pushStatus = true) =>
        statuses[(int)statusType] = Mathf.Max(0f, amount);

    /// <summary>An affliction whose type is already present is stacked onto that one.</summary>
    public void AddAffliction(Affliction affliction)
    {
        if (HasAfflictionType(affliction.GetAfflictionType(), out Affliction existing))
        {
            existing.Stack(affliction);
            return;
        }
        affliction.character = character;
        afflictionList.Add(affliction);
    }

    public bool HasAfflictionType(Affliction.AfflictionType type, out Affliction affliction)
    {
        affliction = afflictionList.FirstOrDefault(a => a.GetAfflictionType() == type);
        return affliction != null;
    }

    private void Update()
    {
        foreach (var affliction in afflictionList.ToArray())
        {
            affliction.timeElapsed += Time.deltaTime;
            affliction.UpdateEffectNetworked();
            if (affliction.timeElapsed >= affliction.totalTime)
                afflictionList.Remove(affliction);
        }
    }
}

public class Player : MonoBehaviour
{
    public static Player localPlayer;

    public Character character;
}

public static class Ascents
{
    public static int currentAscent;
}

public class Interaction : MonoBehaviour
{
    public static Interaction instance;

    public CharacterInteractible bestCharacter;

    public bool hasValidTargetCharacter => bestCharacter != null && bestCharacter.character != null;

    private void Awake() => instance = this;
}

public class StaminaBar : MonoBehaviour
{
    public Transform staminaBar;
    public Image backing;

    /// <summary>Builds the bar's parts, as the HUD prefab holds them, when none were given.</summary>
    private void Awake()
    {
        if (staminaBar != null)
            return;
        staminaBar = AddImage(transform, "Bar", new Color(0.95f, 0.7f, 0.2f)).transform;
        backing = AddImage(transform, "Backing", new Color(0.1f, 0.1f, 0.1f));
        Transform outline = AddImage(transform, "OutlineMask", Color.white).transform;
        outline = AddImage(outline, "Outline", Color.white).transform;
        AddImage(outline, "OutlineImage", new Color(1f, 0.55f, 0.1f));
        AddImage(outline, "OutlineCap", Color.white);
    }

    private static Image AddImage(Transform parent, string name, Color color)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        Image image = go.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>The bar shows only while an observed character is alive.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Character observed = Character.observedCharacter;
        staminaBar.gameObject.SetActive(observed != null && !observed.data.dead);
    }
}

public class SFX_PlayOneShot : MonoBehaviour
{
    public AudioClip clip;

    public void Play()
    {
        AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        source.PlayOneShot(clip);
    }
}

public class Spawner : MonoBehaviour
{
    public List<GameObject> possibleItems = new List<GameObject>();
    public bool canRepeatSpawns;

    /// <summary>Picks at random from the spawner's own list.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual List<GameObject> GetObjectsToSpawn(int spawnCount, bool canRepeat = false)
    {
        var pool = possibleItems.Where(p => p != null).ToList();
        var result = new List<GameObject>();
        for (int i = 0; i < spawnCount && pool.Count > 0; i++)
        {
            int index = UnityEngine.Random.Range(0, pool.Count);
            result.Add(pool[index]);
            if (!canRepeat)
                pool.RemoveAt(index);
        }
        return result;
    }

    /// <summary>The children of a SpawnSpots child; a spawner with none has one spot, itself.</summary>
    public List<Transform> GetSpawnSpots()
    {
        Transform spots = transform.Find("SpawnSpots");
        if (spots == null || spots.childCount == 0)
            return new List<Transform> { transform };
        return Enumerable.Range(0, spots.childCount).Select(spots.GetChild).ToList();
    }

    /// <summary>Instantiates one of the objects to spawn at each spot.</summary>
    public List<GameObject> SpawnItems()
    {
        List<Transform> spots = GetSpawnSpots();
        List<GameObject> objects = GetObjectsToSpawn(spots.Count, canRepeatSpawns);
        var spawned = new List<GameObject>();
        for (int i = 0; i < objects.Count && i < spots.Count; i++)
            spawned.Add(Object.Instantiate(objects[i], spots[i].position, spots[i].rotation));
        return spawned;
    }
}

public class Luggage : Spawner
{
    public bool IsOpen { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenLuggageRPC(bool spawnItems)
    {
        if (IsOpen)
            return;
        IsOpen = true;
        if (spawnItems)
            SpawnItems();
    }
}

public enum Segment
{
    Beach,
    Tropics,
    Alpine,
    Caldera,
    TheKiln,
    Peak,
    TheScoutmasters,
    SecretArea,
    Airport
}

public class Biome : MonoBehaviour
{
    public enum BiomeType
    {
        Shore,
        Tropics,
        Alpine,
        Mesa,
        Volcano,
        Peak
    }

    public BiomeType biomeType;
}

public class MapHandler : Singleton<MapHandler>
{
    [Serializable]
    public class MapSegment
    {
        public GameObject segmentParent;
        public GameObject segmentCampfire;
        public Biome.BiomeType biome;
    }

    /// <summary>One entry for each Segment, indexed by its number.</summary>
    public MapSegment[] segments =
        Enum.GetValues(typeof(Segment)).Cast<Segment>().Select(_ => new MapSegment()).ToArray();

    private bool initialized;
    private Segment currentSegment;

    public static bool ExistsAndInitialized => Instance != null && Instance.initialized;

    public static Segment CurrentSegmentNumber => Instance.currentSegment;

    public static MapSegment CurrentMapSegment => Instance.segments[(int)Instance.currentSegment];

    public static Biome.BiomeType GetBiomeForSegment(int segment) => Instance.segments[segment].biome;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitializeMap()
    {
        initialized = true;
        currentSegment = Segment.Beach;
        ShowCurrentSegment();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JumpToSegmentLogic(Segment newSegment)
    {
        currentSegment = newSegment;
        ShowCurrentSegment();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (initialized)
            ShowCurrentSegment();
    }

    /// <summary>Only the current segment's parent is shown.</summary>
    private void ShowCurrentSegment()
    {
        for (int i = 0; i < segments.Length; i++)
            segments[i].segmentParent?.SetActive(i == (int)currentSegment);
    }
}

public static class LocalizedText
{
    public static Dictionary<string, List<string>> mainTable = GameTable();

    /// <summary>Reloads the game's own table, dropping anything added to it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadMainTable()
    {
        mainTable = GameTable();
    }

    private static Dictionary<string, List<string>> GameTable() => new Dictionary<string, List<string>>
    {
        ["NAME_CURE-ALL"] = new List<string> { "CURE-ALL" },
        ["NAME_BANDAGES"] = new List<string> { "BANDAGES" }
    };
}

public static class ItemDatabase
{
    private static readonly Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();

    /// <summary>Host call: the game's items. The database holds prefabs, out of the scene.</summary>
    public static void Add(Item item)
    {
        EngineHost.MakeAsset(item.gameObject);
        itemLookup[item.itemID] = item;
    }

    internal static ushort NextFreeId() => (ushort)(itemLookup.Count == 0 ? 1 : itemLookup.Keys.Max() + 1);

    public static bool TryGetItem(ushort itemID, out Item item) =>
        itemLookup.TryGetValue(itemID, out item) && item != null;

    public static bool TryGetItem(string prefabName, out Item item)
    {
        item = itemLookup.Values.FirstOrDefault(i => i != null && i.gameObject.name == prefabName);
        return item != null;
    }
}

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() => Instance = (T)this;

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
                Instance = null;
        }
    }
}

namespace Peak.Afflictions
{
    public abstract class Affliction
    {
        public enum AfflictionType
        {
            Blind,
            Sunscreen,
            BingBongShield,
            StatusShield
        }

        public float totalTime;
        public float timeElapsed;
        public Character character;

        public abstract AfflictionType GetAfflictionType();

        /// <summary>Stacking restarts the affliction and keeps the longer time.</summary>
        public virtual void Stack(Affliction incomingAffliction)
        {
            totalTime = Mathf.Max(totalTime, incomingAffliction.totalTime);
            timeElapsed = 0f;
        }

        public virtual void UpdateEffectNetworked() { }
    }

    public class Affliction_Blind : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Blind;
    }

    public class Affliction_BingBongShield : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.BingBongShield;
    }

    public class Affliction_Sunscreen : Affliction
    {
        public Affliction_Sunscreen() { }

        public Affliction_Sunscreen(float totalTime) => this.totalTime = totalTime;

        public override AfflictionType GetAfflictionType() => AfflictionType.Sunscreen;

        /// <summary>A second sunscreen adds its time.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stack(Affliction incomingAffliction)
        {
            totalTime += incomingAffliction.totalTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void UpdateEffectNetworked()
        {
            character?.refs.customization.PulseStatus(Color.yellow, 1f);
        }
    }
}
