/*
 * Tests for the wizard luggage: its item pool and weights when opened, a delayed surprise cloud,
 * replacing ordinary luggage when the map jumps to a segment, a timed scanner and surface
 * placement, and the F8 debug spawn. Each test drives game time with EngineHost.Run and reads the
 * log with TestGame.TakeLog, which is called after each step so that an assertion sees only text
 * logged since the previous call. Every test uses its own x position, so position lookups do not
 * match objects left by another test.
 */
using System.Collections.Generic;
using System.Linq;
using PEAKLib.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace WizardsLuggage.Tests
{
    public class LuggageTests
    {
        private const string LuggageId = "MivaRo.WizardsLuggage:SyraLixLuggage";

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test: the local
        /// player becomes master client, there is a fresh map, all surprise chances are zero so no
        /// cloud appears unless a test sets one, F8 is off, and earlier log text is drained.
        /// </summary>
        public LuggageTests()
        {
            TestGame.Start();
            PhotonNetwork.JoinRoom(asMasterClient: true);
            TestGame.NewMap();
            TestGame.SetSurprise(0f, 0f, 0f, 0f, 0f);
            Plugin.EnableF8DebugSpawn.Value = false;
            TestGame.TakeLog();
        }

        private static Luggage SpawnWizardLuggage(Vector3 position) =>
            NetworkPrefabManager.SpawnNetworkPrefab(LuggageId, position, Quaternion.identity).GetComponent<Luggage>();

        /// <summary>
        /// Matches items within 0.01 units, so only items spawned exactly at the luggage position
        /// are counted.
        /// </summary>
        private static Item[] ItemsAt(Vector3 position) =>
            Object.FindObjectsOfType<Item>().Where(i => Vector3.Distance(i.transform.position, position) < 0.01f).ToArray();

        [Fact]
        public void OpenedWizardLuggageSpawnsDistinctItemsFromThePool()
        {
            var position = new Vector3(300f, 0f, 0f);
            // The argument true opens the luggage with items;
            // ClientsAndOpeningsWithoutItemsRollNothing passes false for an opening without them.
            SpawnWizardLuggage(position).OpenLuggageRPC(true);

            string[] names = ItemsAt(position).Select(i => i.name).ToArray();
            // Three items and three distinct names mean the pool is drawn without repeats for a
            // normal opening.
            Assert.Equal(3, names.Length);
            Assert.Equal(3, names.Distinct().Count());
            Assert.All(names, n => Assert.True(
                n == "Cure-All(Clone)" || n.StartsWith("Item ") || n.StartsWith("MivaRo.WizardsLuggage:"), n));
        }

        [Fact]
        public void LootFollowsTheWeightsRepeatsAndValidity()
        {
            // A fixed seed makes the 20000 single draws repeatable, so the share checks below
            // cannot fail at random.
            UnityEngine.Random.InitState(3);
            var counts = new Dictionary<string, int>();
            for (int i = 0; i < 20000; i++)
            {
                string name = WizardLuggage.GetRandomPotions(1)[0].name;
                counts[name] = counts.GetValueOrDefault(name) + 1;
            }
            // Drains the log here, so the check at the end of this test must be met by the two
            // calls below, not by the draws in the loop.
            TestGame.TakeLog();
            // Valid weights add up to 337.6: the sixteen numbered items less 180 and 182, and the
            // potions with Cure-All.
            AssertShare(counts, "MivaRo.WizardsLuggage:MoonShineElixir", 20f / 337.6f);
            // For example, Moon Shine expects 20/337.6, about 0.0592, so it passes with roughly
            // 1007 to 1362 hits out of 20000.
            AssertShare(counts, "MivaRo.WizardsLuggage:HeartofEternityElixir", 13f / 337.6f);
            AssertShare(counts, "MivaRo.WizardsLuggage:Anti-PetrificationPotion", 40f / 337.6f);
            AssertShare(counts, "Cure-All", 35f / 337.6f);
            AssertShare(counts, "Item 115", 35f / 337.6f);
            // Items 180 and 182 fail validity, so they never appear and their weights are not part
            // of the 337.6 total.
            Assert.False(counts.ContainsKey("Item 180"));
            Assert.False(counts.ContainsKey("Item 182"));

            // Without repeats the result is capped at the valid pool: 14 numbered items plus five
            // others give 19, even though 50 were asked for.
            List<GameObject> once = WizardLuggage.GetRandomPotions(50, false);
            Assert.Equal(19, once.Count);
            Assert.Equal(19, once.Distinct().Count());
            // With repeats allowed, exactly the requested count comes back.
            List<GameObject> repeated = WizardLuggage.GetRandomPotions(50, true);
            Assert.Equal(50, repeated.Count);
            Assert.Contains("IsValidToSpawn failed for Item 182", TestGame.TakeLog());
        }

        private static void AssertShare(Dictionary<string, int> counts, string name, float share)
        {
            // The tolerance is relative: the observed share must lie within 15 percent of the
            // expected share, above or below.
            float seen = counts.GetValueOrDefault(name) / 20000f;
            Assert.InRange(seen, share * 0.85f, share * 1.15f);
        }

        [Fact]
        public void OtherSpawnersKeepTheGamesPick()
        {
            ItemDatabase.TryGetItem(115, out Item gameItem);
            var position = new Vector3(310f, 0f, 0f);
            // A plain bag on a GameObject that is not the wizard prefab, holding only item 115,
            // shows that the game's own pick is left alone: one item 115 clone and no three-item
            // pool.
            Luggage bag = TestGame.AddBag(new GameObject("Elsewhere"), position, Quaternion.identity);
            bag.possibleItems.Add(gameItem.gameObject);

            bag.OpenLuggageRPC(true);

            Assert.Equal(new[] { "Item 115(Clone)" }, ItemsAt(position).Select(i => i.name));
        }

        [Fact]
        public void OpeningRollsTheSurpriseCloudOnceAfterTheDelay()
        {
            // Only the poison band is nonzero, so this opening always rolls the poison cloud.
            TestGame.SetSurprise(0f, 0f, 100f, 0f, 0f);
            var position = new Vector3(320f, 0f, 0f);
            Luggage luggage = SpawnWizardLuggage(position);

            luggage.OpenLuggageRPC(true);
            EngineHost.Run(2.2f);
            // No cloud at 2.2 seconds but one by 2.4 seconds puts the delay between those two
            // times.
            Assert.Empty(TestGame.NetworkObjectsAt("Wizard_VFX_PoisonExplo", position));
            EngineHost.Run(0.2f);
            Assert.Single(TestGame.NetworkObjectsAt("Wizard_VFX_PoisonExplo", position));

            // Opening the same luggage a second time rolls nothing more, so there is still a
            // single cloud.
            luggage.OpenLuggageRPC(true);
            EngineHost.Run(2.5f);
            Assert.Single(TestGame.NetworkObjectsAt("Wizard_VFX_PoisonExplo", position));
        }

        [Theory]
        [InlineData(0f, 0f, 0f, 0f, 0f, "All chances are zero")]
        [InlineData(0f, 0f, 0f, 0f, 100f, "Selected: No Surprise")]
        [InlineData(0f, 0.001f, 0f, 0f, 0f, "Normal opening. No surprise.")]
        public void SurpriseBandsThatSpawnNothing(float mushroom, float spore, float poison, float drowsy, float none, string logged)
        {
            // The arguments are, in order, mushroom, spore, poison, drowsy and none. The three
            // cases give all zero, only the none band, and a tiny spore band that still ends as a
            // normal opening.
            TestGame.SetSurprise(mushroom, spore, poison, drowsy, none);
            var position = new Vector3(330f, 0f, 0f);
            SpawnWizardLuggage(position).OpenLuggageRPC(true);
            EngineHost.Run(2.5f);

            // The prefix matches any cloud type.
            Assert.Empty(TestGame.NetworkObjectsAt("Wizard_VFX_", position));
            Assert.Contains(logged, TestGame.TakeLog());
        }

        [Fact]
        public void OneBandAloneSpawnsItsCloud()
        {
            TestGame.SetSurprise(0f, 0f, 0f, 100f, 0f);
            var position = new Vector3(335f, 0f, 0f);
            SpawnWizardLuggage(position).OpenLuggageRPC(true);
            EngineHost.Run(2.5f);

            Assert.Single(TestGame.NetworkObjectsAt("Wizard_VFX_DrowsyExplo", position));
        }

        [Fact]
        public void ClientsAndOpeningsWithoutItemsRollNothing()
        {
            // A certain mushroom cloud would appear if either opening rolled at all.
            TestGame.SetSurprise(100f, 0f, 0f, 0f, 0f);
            var withoutItems = new Vector3(340f, 0f, 0f);
            var onClient = new Vector3(341f, 0f, 0f);
            Luggage first = SpawnWizardLuggage(withoutItems);
            Luggage second = SpawnWizardLuggage(onClient);

            // The first luggage is opened without items while this player is still master; the
            // second is opened with items after becoming a client.
            first.OpenLuggageRPC(false);
            PhotonNetwork.JoinRoom(asMasterClient: false);
            second.OpenLuggageRPC(true);
            EngineHost.Run(2.5f);

            Assert.Empty(TestGame.NetworkObjectsAt("Wizard_VFX_", withoutItems));
            Assert.Empty(TestGame.NetworkObjectsAt("Wizard_VFX_", onClient));
        }

        [Fact]
        public void JumpingToASegmentReplacesItsOrdinaryLuggage()
        {
            // Chance 100 with minimum and maximum 3 replaces exactly three bags.
            TestGame.SetLuggage(100f, 3, 3);
            MapHandler map = TestGame.NewMap();
            GameObject parent = TestGame.AddSegment(map, Segment.Tropics);
            var campfire = new GameObject("Campfire");
            map.segments[(int)Segment.Tropics].segmentCampfire = campfire;
            var bags = new[]
            {
                TestGame.AddBag(parent, new Vector3(10f, 0f, 0f), Quaternion.Euler(0f, 30f, 0f)),
                TestGame.AddBag(parent, new Vector3(12f, 0f, 0f), Quaternion.Euler(0f, 60f, 0f)),
                TestGame.AddBag(campfire, new Vector3(14f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f))
            };
            Luggage opened = TestGame.AddBag(parent, new Vector3(16f, 0f, 0f), Quaternion.identity);
            // The already opened bag must survive the jump.
            opened.OpenLuggageRPC(false);
            // Poses are taken before the jump because the replaced bags are destroyed.
            var poses = bags.Select(b => (b.transform.position, b.transform.forward)).ToArray();
            map.InitializeMap();

            map.JumpToSegmentLogic(Segment.Tropics);

            // Unity's == reports a destroyed object as null, so this checks that each bag was
            // removed.
            Assert.All(bags, b => Assert.True(b == null));
            Assert.True(opened != null);
            foreach (var (position, forward) in poses)
            {
                GameObject wizard = Assert.Single(TestGame.NetworkObjectsAt("SyraLixLuggage", position));
                // Each replacement keeps the old bag's facing direction, not only its position.
                Assert.True(Vector3.Distance(forward, wizard.transform.forward) < 0.001f);
            }
            string log = TestGame.TakeLog();
            Assert.Contains("JumpToSegmentLogic Postfix CALLED! | Segment: Tropics", log);
            Assert.Contains("[Wizard Luggage BIOME DEBUG] Segment: Tropics", log);
        }

        [Fact]
        public void SegmentReplacementChanceRangeAndOnce()
        {
            MapHandler map = TestGame.NewMap();
            // InitializeMap starts a run; which segments were handled is kept per run.
            map.InitializeMap();

            // Chance 0 replaces nothing.
            TestGame.SetLuggage(0f, 3, 3);
            Luggage kept = TestGame.AddBag(TestGame.AddSegment(map, Segment.Alpine), new Vector3(20f, 0f, 0f), Quaternion.identity);
            map.JumpToSegmentLogic(Segment.Alpine);
            Assert.True(kept != null);

            // A reversed range is swapped: min 4 and max 1 roll from 1 to 4.
            TestGame.SetLuggage(100f, 4, 1);
            GameObject caldera = TestGame.AddSegment(map, Segment.Caldera);
            var bags = Enumerable.Range(0, 4)
                .Select(i => TestGame.AddBag(caldera, new Vector3(30f + i, 0f, 0f), Quaternion.identity))
                .ToArray();
            // The same seed is replayed: the first draw stands for the chance roll from 0 to 100,
            // the second for the count, where Range(1, 5) with ints yields 1 to 4.
            UnityEngine.Random.InitState(5);
            UnityEngine.Random.Range(0f, 100f);
            int expected = UnityEngine.Random.Range(1, 5);
            // A count of 4 would replace every bag and could not tell a correct count from
            // replacing all of them.
            Assert.NotEqual(4, expected);
            UnityEngine.Random.InitState(5);
            // Reseeding makes the jump draw the same two values as above.
            map.JumpToSegmentLogic(Segment.Caldera);
            Assert.Equal(expected, bags.Count(b => b == null));

            // A segment is handled once.
            TestGame.SetLuggage(100f, 1, 1);
            GameObject kiln = TestGame.AddSegment(map, Segment.TheKiln);
            // This jump finds no bags but still marks the kiln as handled, so the bag added after
            // it survives the next jump.
            map.JumpToSegmentLogic(Segment.TheKiln);
            Luggage later = TestGame.AddBag(kiln, new Vector3(40f, 0f, 0f), Quaternion.identity);
            map.JumpToSegmentLogic(Segment.TheKiln);
            Assert.True(later != null);

            // Once per run: the next expedition handles it again.
            map.InitializeMap();
            // After a new run the kiln is handled again and the later bag is replaced.
            map.JumpToSegmentLogic(Segment.TheKiln);
            Assert.True(later == null);
        }

        [Fact]
        public void ScannerReplacesLuggageTheJumpLeft()
        {
            TestGame.SetLuggage(100f, 1, 1);
            MapHandler map = TestGame.NewMap();
            GameObject parent = TestGame.AddSegment(map, Segment.Peak);
            var position = new Vector3(50f, 0f, 0f);
            Luggage bag = TestGame.AddBag(parent, position, Quaternion.identity);
            map.InitializeMap();
            map.JumpToSegmentLogic(Segment.Peak);
            // This jump leaves the Peak bag in place; the scanner replaces it after about five
            // seconds.
            Assert.True(bag != null);

            EngineHost.Run(5.1f);

            Assert.True(bag == null);
            Assert.Single(TestGame.NetworkObjectsAt("SyraLixLuggage", position));
        }

        [Fact]
        public void ScannerRetriesUntilItFindsLuggageThenLeavesTheSegment()
        {
            TestGame.SetLuggage(100f, 1, 1);
            MapHandler map = TestGame.NewMap();
            GameObject parent = TestGame.AddSegment(map, Segment.Airport);
            map.InitializeMap();
            map.JumpToSegmentLogic(Segment.Airport);

            EngineHost.Run(5.1f);
            // With no luggage in the segment the scanner logs a retry and keeps scanning.
            Assert.Contains("No suitable luggage found. Retrying.", TestGame.TakeLog());

            Luggage first = TestGame.AddBag(parent, new Vector3(60f, 0f, 0f), Quaternion.identity);
            EngineHost.Run(5.1f);
            Assert.True(first == null);

            Luggage second = TestGame.AddBag(parent, new Vector3(61f, 0f, 0f), Quaternion.identity);
            // Once a bag was replaced the scanner stops for this segment, so a bag added later
            // survives two more scan periods.
            EngineHost.Run(10.2f);
            Assert.True(second != null);
        }

        [Fact]
        public void SurfaceSpawnPlacesLuggageOnOpenGround()
        {
            TestGame.SetLuggage(100f, 2, 2);
            MapHandler map = TestGame.NewMap();
            GameObject parent = TestGame.AddSegment(map, Segment.Beach);
            // A box one unit tall centred at -0.5 puts its top face at y 0 and spans x from 95 to
            // 105.
            TestGame.AddBox(parent, new Vector3(100f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            map.InitializeMap();

            // No jump is made: starting the run alone places surface luggage within 0.6 seconds.
            EngineHost.Run(0.6f);

            Luggage[] placed = TestGame.WizardLuggage().Where(l => l.transform.position.x > 94f && l.transform.position.x < 106f).ToArray();
            Assert.Equal(2, placed.Length);
            // Luggage rests about 0.05 units above the top face.
            Assert.All(placed, l => Assert.InRange(l.transform.position.y, 0.049f, 0.051f));
        }

        [Fact]
        public void SurfaceSpawnWaitsOnSteepOrBlockedGroundWithoutANewRollAndResetsPerRun()
        {
            TestGame.SetLuggage(100f, 1, 1);
            MapHandler map = TestGame.NewMap();
            GameObject parent = TestGame.AddSegment(map, Segment.Beach);
            BoxCollider ground = TestGame.AddBox(parent, new Vector3(200f, 0f, 0f), new Vector3(6f, 0f, 6f));
            // A zero-height box tilted 70 degrees gives ground too steep for placement.
            ground.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
            map.InitializeMap();

            EngineHost.Run(0.6f);
            string log = TestGame.TakeLog();
            Assert.Contains("Starting individual spawn checks. | Segment: 0", log);
            Assert.Contains("No valid random surface found.", log);

            // Flat, but blocked by something that is not part of the segment.
            ground.transform.rotation = Quaternion.identity;
            // With no parent, the blocker is not part of the segment, yet it covers the flat
            // ground and still blocks placement.
            BoxCollider blocker = TestGame.AddBox(null, new Vector3(200f, 0.5f, 0f), new Vector3(6f, 0.4f, 6f));
            EngineHost.Run(0.5f);
            Assert.Contains("No valid random surface found.", TestGame.TakeLog());
            Assert.DoesNotContain(TestGame.WizardLuggage(), l => l.transform.position.x > 196f && l.transform.position.x < 204f);

            Object.Destroy(blocker.gameObject);
            EngineHost.Run(0.5f);
            log = TestGame.TakeLog();
            // After the blocker is gone, placement goes ahead without the start message being
            // logged again, so the pending count is not rolled anew.
            Assert.DoesNotContain("Starting individual spawn checks", log);
            Assert.Contains("Segment 0: spawned 1 | Remaining: 0", log);

            // The next run is reset even on a client that becomes master only later.
            PhotonNetwork.JoinRoom(asMasterClient: false);
            // The run is started while this player is a client; once master again, the next
            // placement still happens, so the per-run reset did not depend on being master at that
            // moment.
            map.InitializeMap();
            PhotonNetwork.JoinRoom(asMasterClient: true);
            EngineHost.Run(0.5f);
            Assert.Contains("Segment 0: spawned 1", TestGame.TakeLog());
        }

        [Fact]
        public void F8SpawnsInFrontOfTheHost()
        {
            Plugin.EnableF8DebugSpawn.Value = true;
            Character character = TestGame.AddCharacter("Host", new Vector3(500f, 0f, 0f));
            // A yaw of 90 degrees points the host's forward along +x, so the spawn is expected two
            // units ahead at x 502.
            character.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Player.localPlayer = character.gameObject.AddComponent<Player>();
            Player.localPlayer.character = character;

            EngineHost.PressKey(KeyCode.F8);
            EngineHost.RunFrame();

            GameObject spawned = Assert.Single(TestGame.NetworkObjectsAt("SyraLixLuggage", new Vector3(502f, 0f, 0f)));
            // The spawned luggage faces the same way as the host.
            Assert.True(Vector3.Distance(spawned.transform.forward, Vector3.right) < 0.001f);
        }

        [Fact]
        public void F8DoesNothingWhenOffAndWarnsAClient()
        {
            int before = TestGame.WizardLuggage().Length;
            EngineHost.PressKey(KeyCode.F8);
            EngineHost.RunFrame();
            // With F8 off the key press is not even logged.
            Assert.DoesNotContain("F8 PRESSED!", TestGame.TakeLog());

            Plugin.EnableF8DebugSpawn.Value = true;
            PhotonNetwork.JoinRoom(asMasterClient: false);
            EngineHost.PressKey(KeyCode.F8);
            EngineHost.RunFrame();
            Assert.Contains("Only host can spawn luggage!", TestGame.TakeLog());
            // A client gets a warning and no luggage is added.
            Assert.Equal(before, TestGame.WizardLuggage().Length);
        }
    }
}
