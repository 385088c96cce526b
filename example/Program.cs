// The start: BepInEx's part (the plugin added to a new GameObject, as its chainloader does) and
// the game's part (its items, a room, one segment with two ordinary luggage, a wizard's luggage
// opened and four potions drunk), run in the stand-in host from stubs/.
using System.Linq;
using Photon.Pun;
using UnityEngine;
using WizardsLuggage;

UnityEngine.Random.InitState(7);

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game's items that the plugin's loot pool names.
foreach (var (name, id) in new (string, ushort)[] { ("Cure-All", 30), ("Item 115", 115), ("Item 25", 25), ("Item 110", 110), ("Item 74", 74) })
{
    Item item = new GameObject(name).AddComponent<Item>();
    item.itemID = id;
    ItemDatabase.Add(item);
}
EngineHost.Run(0.5f);

PhotonNetwork.JoinRoom(asMasterClient: true);
MapHandler map = new GameObject("Map").AddComponent<MapHandler>();
var segmentParent = new GameObject("Tropics");
var floor = new GameObject("Floor");
floor.transform.SetParent(segmentParent.transform);
floor.transform.position = new Vector3(0f, -0.5f, 0f);
floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
for (int i = 0; i < 2; i++)
{
    var bag = new GameObject("Luggage " + (i + 1));
    bag.transform.SetParent(segmentParent.transform);
    bag.transform.position = new Vector3(i * 4f - 2f, 0f, 3f);
    bag.AddComponent<Luggage>();
    bag.AddComponent<PhotonView>().ViewID = 10 + i;
}
map.segments[(int)Segment.Tropics].segmentParent = segmentParent;
map.InitializeMap();
map.JumpToSegmentLogic(Segment.Tropics);
EngineHost.Run(6f);

Luggage wizardLuggage = Object.FindObjectsOfType<Luggage>().FirstOrDefault(l => l.name.Contains("SyraLixLuggage"));
if (wizardLuggage != null)
{
    wizardLuggage.OpenLuggageRPC(true);
}

var scout = new GameObject("Scout");
Character character = scout.AddComponent<Character>();
Player.localPlayer = scout.AddComponent<Player>();
Player.localPlayer.character = character;
Character.observedCharacter = character;
foreach (var potion in new[] { "HeartofEternityElixir", "FrostbitePotion", "Anti-PetrificationPotion", "MoonShineElixir" })
{
    ItemDatabase.TryGetItem("MivaRo.WizardsLuggage:" + potion, out Item prefab);
    Item item = Object.Instantiate(prefab.gameObject, scout.transform.position, Quaternion.identity).GetComponent<Item>();
    item.holderCharacter = character;
    item.itemState = ItemState.Held;
    if (item.CanUsePrimary())
        item.FinishCastPrimary();
    EngineHost.Run(1f);
}
EngineHost.Run(3f);
