/*
 * Exercises the four potions, their network sounds, the ambient elixir sounds, the localized names
 * and the climbing fall flag against the shared test game. The constructor runs before each test.
 * It makes sure the plugin is started, leaves any room, swaps in a fresh map, clears the observed
 * character and the ascent, and drains the log, so each test begins from the same state.
 * Characters and ambient items are spread along x through the shared nextX counter, so a sound
 * found by position belongs to one test only. Items are made held by setting the holder and state
 * directly, then used through their cast-finish calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using STATUSTYPE = CharacterAfflictions.STATUSTYPE;

namespace WizardsLuggage.Tests
{
    public class PotionTests
    {
        /// <summary>
        /// Shared by all tests and only ever growing, so objects from earlier tests never fall
        /// within the 0.01 radius that SoundAt searches.
        /// </summary>
        private static float nextX = 1000f;

        public PotionTests()
        {
            TestGame.Start();
            // A room joined by an earlier test, as the room sound test does, must not carry over.
            PhotonNetwork.LeaveRoom();
            TestGame.NewMap();
            Character.observedCharacter = null;
            Ascents.currentAscent = 0;
            // Drops earlier output, so a later TakeLog sees only this test's lines.
            TestGame.TakeLog();
        }

        /// <summary>A character of its own, away from every other test's.</summary>
        private static Character NewCharacter()
        {
            // Ten units apart: the first character sits at x 1010, the next at 1020.
            nextX += 10f;
            return TestGame.AddCharacter("Scout", new Vector3(nextX, 0f, 0f));
        }

        private static Item Hold(string potion, Character holder)
        {
            Assert.True(ItemDatabase.TryGetItem("MivaRo.WizardsLuggage:" + potion, out Item prefab));
            // A fresh copy of the registered prefab, so one test's item state never leaks into
            // another.
            Item item = Object.Instantiate(prefab.gameObject, holder.transform.position, Quaternion.identity).GetComponent<Item>();
            // Holder and state are set directly rather than through a pickup. The held state is
            // what the held and ambient sounds react to.
            item.holderCharacter = holder;
            item.itemState = ItemState.Held;
            return item;
        }

        private static void Drink(string potion, Character holder)
        {
            Item item = Hold(potion, holder);
            // The use conditions must pass before the cast is finished. FinishCastPrimary then
            // fires the cast-finished action checked at plugin start.
            Assert.True(item.CanUsePrimary());
            item.FinishCastPrimary();
        }

        /// <summary>
        /// Matches by object name within a 0.01 radius. SingleOrDefault gives null when none is
        /// found and throws if two match, so overlapping positions fail the test.
        /// </summary>
        private static AudioSource SoundAt(string name, Vector3 position) =>
            Object.FindObjectsOfType<AudioSource>()
                .SingleOrDefault(s => s.name == name && Vector3.Distance(s.transform.position, position) < 0.01f);

        private static float Status(Character c, STATUSTYPE type) => c.refs.afflictions.GetCurrentStatus(type);

        private static Affliction AfflictionOf(Character c, Affliction.AfflictionType type)
        {
            // The found flag is dropped, and callers check the returned affliction instead.
            c.refs.afflictions.HasAfflictionType(type, out Affliction affliction);
            return affliction;
        }

        private static void Target(Character target)
        {
            // Reuses the scene's Interaction or makes one, then sets the character that secondary
            // use aims at.
            Interaction interaction = Interaction.instance ?? new GameObject("Interaction").AddComponent<Interaction>();
            interaction.bestCharacter = target.GetComponent<CharacterInteractible>();
        }

        [Fact]
        public void MoonShineCleansesPutsToSleepShieldsAndSounds()
        {
            Character c = NewCharacter();
            c.refs.afflictions.SetStatus(STATUSTYPE.Injury, 3f);
            c.refs.afflictions.SetStatus(STATUSTYPE.StretchedM, 1f);
            c.refs.afflictions.SetStatus(STATUSTYPE.Drowsy, 0.5f);

            Drink("MoonShineElixir", c);

            // Injury goes from 3 to 1, stretch is cleared, and drowsy rises from 0.5 to 2.5, a
            // gain of 2 that the fed target below also shows.
            Assert.Equal(1f, Status(c, STATUSTYPE.Injury), 3);
            Assert.Equal(0f, Status(c, STATUSTYPE.StretchedM));
            Assert.Equal(2.5f, Status(c, STATUSTYPE.Drowsy), 3);
            // The shield lasts 78 seconds.
            Assert.Equal(78f, AfflictionOf(c, Affliction.AfflictionType.BingBongShield).totalTime);
            Assert.Same(MoonShineSoundNetwork.MoonShineClip, SoundAt("PotionSound_MoonShine", c.transform.position).clip);
        }

        [Fact]
        public void MoonShineIsRefusedToSkeletonsAndShieldedCharacters()
        {
            Character skeleton = NewCharacter();
            skeleton.data.isSkeleton = true;
            // Skeletons and characters that already have a shield cannot drink it.
            Assert.False(Hold("MoonShineElixir", skeleton).CanUsePrimary());
            Character shielded = NewCharacter();
            shielded.refs.afflictions.AddAffliction(new Affliction_BingBongShield { totalTime = 5f });
            Assert.False(Hold("MoonShineElixir", shielded).CanUsePrimary());

            Character feeder = NewCharacter();
            Item item = Hold("MoonShineElixir", feeder);
            Target(skeleton);
            // Feeding it to another character is refused for the same two kinds of target.
            Assert.False(item.CanUseSecondary());
            Target(shielded);
            Assert.False(item.CanUseSecondary());

            // Fed to a healthy target, it works on the target.
            Character target = NewCharacter();
            Target(target);
            Assert.True(item.CanUseSecondary());
            item.FinishCastSecondary();
            // A fresh target starts at 0 drowsy, so 2 is exactly what the elixir adds.
            Assert.Equal(2f, Status(target, STATUSTYPE.Drowsy));

            // A target that turned to a skeleton during the cast gets nothing.
            Character turned = NewCharacter();
            Target(turned);
            Assert.True(item.CanUseSecondary());
            // The skeleton flag changes after CanUseSecondary has passed, so the check must be
            // repeated when the cast finishes.
            turned.data.isSkeleton = true;
            item.FinishCastSecondary();
            Assert.Equal(0f, Status(turned, STATUSTYPE.Drowsy));
            Assert.Null(AfflictionOf(turned, Affliction.AfflictionType.BingBongShield));
            // The refusal at cast end is logged with this text.
            Assert.Contains("secondary use cancelled", TestGame.TakeLog());
        }

        [Fact]
        public void MoonShineLoopsItsClipOnlyWhileHeld()
        {
            Item item = Hold("MoonShineElixir", NewCharacter());
            AudioSource source = item.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.True(source.loop);
            Assert.Same(MoonShineHeldSound.HeldClip, source.clip);

            // Leaving the held state, here by going into a backpack, must stop the looping clip.
            item.itemState = ItemState.InBackpack;

            Assert.False(source.isPlaying);
        }

        [Fact]
        public void HeartOfEternityHealsAndProtectsForSixtySeconds()
        {
            Character c = NewCharacter();
            c.refs.afflictions.SetStatus(STATUSTYPE.Injury, 0.5f);

            Drink("HeartofEternityElixir", c);
            // Drinking clears the 0.5 of injury to 0.
            Assert.Equal(0f, Status(c, STATUSTYPE.Injury));
            c.refs.afflictions.AddStatus(STATUSTYPE.Injury, 0.4f);
            // While protected, an added 0.4 of injury lands as 0.1, a quarter of it.
            Assert.Equal(0.1f, Status(c, STATUSTYPE.Injury), 4);
            Assert.NotNull(SoundAt("PotionSound_HeartOfEternity", c.transform.position));

            // A second drink at 30 s restarts the timer rather than adding to it. At 80 s the
            // protection is still active, though the first drink would have run out at 60 s. At 91
            // s, 61 s after the second drink, it has ended.
            EngineHost.Run(30f);
            Drink("HeartofEternityElixir", c);
            EngineHost.Run(50f);
            Assert.True(c.GetComponent<HeartOfEternityProtection>().IsActive);
            EngineHost.Run(11f);
            Assert.False(c.GetComponent<HeartOfEternityProtection>().IsActive);
            c.refs.afflictions.AddStatus(STATUSTYPE.Injury, 0.4f);
            // With the protection gone, the full 0.4 lands.
            Assert.Equal(0.4f, Status(c, STATUSTYPE.Injury), 4);
        }

        [Fact]
        public void HeartOfEternityCutsMoreFromAscentOneAndKeepsSkeletonsAlive()
        {
            Character climber = NewCharacter();
            Drink("HeartofEternityElixir", climber);
            Ascents.currentAscent = 1;
            climber.refs.afflictions.AddStatus(STATUSTYPE.Injury, 0.4f);
            // From ascent 1 onward, the same 0.4 lands as 0.06: 15 percent instead of the 25
            // percent above.
            Assert.Equal(0.06f, Status(climber, STATUSTYPE.Injury), 4);

            Character skeleton = NewCharacter();
            skeleton.data.isSkeleton = true;
            Drink("HeartofEternityElixir", skeleton);
            skeleton.refs.afflictions.AddStatus(STATUSTYPE.Injury, 0.4f);
            // A protected skeleton takes no injury at all.
            Assert.Equal(0f, Status(skeleton, STATUSTYPE.Injury));
            skeleton.refs.afflictions.SetStatus(STATUSTYPE.Cold, 1f);
            EngineHost.Run(1f);
            // Death is refused while the protection lasts.
            skeleton.RPCA_Die();
            Assert.False(skeleton.data.dead);

            // Cold is still at 1, and the skeleton is dead once the protection has run out, 61 s
            // after drinking.
            EngineHost.Run(60f);
            Assert.True(skeleton.data.dead);
        }

        [Fact]
        public void StaminaBarBeatsRedWhileProtectedAndRestoresAfter()
        {
            var hud = new GameObject("Hud");
            StaminaBar bar = hud.AddComponent<StaminaBar>();
            Image stamina = bar.staminaBar.GetComponent<Image>();
            Image outline = hud.transform.Find("OutlineMask/Outline/OutlineImage").GetComponent<Image>();
            Image cap = hud.transform.Find("OutlineMask/Outline/OutlineCap").GetComponent<Image>();
            // The bar's colors before any protection, kept so they can be compared once it ends.
            Color[] first = { stamina.color, bar.backing.color, outline.color, cap.color };
            Character c = NewCharacter();
            Character.observedCharacter = c;
            // One frame with the observed character set, before drinking.
            EngineHost.RunFrame();

            Drink("HeartofEternityElixir", c);
            var seen = new HashSet<Color>();
            // For 80 frames, the stamina fill must stay strongly red with almost no green, the
            // backing must be redder than green, and the outline and cap must match. More than ten
            // distinct fill colors show the red is pulsing, not fixed.
            for (int i = 0; i < 80; i++)
            {
                EngineHost.RunFrame();
                Assert.True(stamina.color.r > 0.5f && stamina.color.g < 0.02f);
                Assert.True(bar.backing.color.r > bar.backing.color.g);
                Assert.Equal(outline.color, cap.color);
                seen.Add(stamina.color);
            }
            Assert.True(seen.Count > 10);

            // After 61 s the protection is over, and all four colors must equal the ones recorded
            // first.
            EngineHost.Run(61f);
            Assert.Equal(first, new[] { stamina.color, bar.backing.color, outline.color, cap.color });
        }

        [Fact]
        public void FrostbiteChillsBlindsAndGivesItsSunscreen()
        {
            Character c = NewCharacter();

            Drink("FrostbitePotion", c);

            // Cold is checked only against a range, from 0.02 to 0.55.
            Assert.InRange(Status(c, STATUSTYPE.Cold), 0.02f, 0.55f);
            Assert.Equal(10f, AfflictionOf(c, Affliction.AfflictionType.Blind).totalTime);
            // The potion's sunscreen lasts 150.001 s.
            Assert.Equal(150.001f, AfflictionOf(c, Affliction.AfflictionType.Sunscreen).totalTime);
            Assert.NotNull(SoundAt("PotionSound_Frostbite", c.transform.position));
            EngineHost.RunFrame();
            // After a frame, the status pulse shows the potion's blue.
            Assert.Equal(new Color(0.2f, 0.55f, 1f), c.refs.customization.statusPulseColor);
        }

        [Fact]
        public void FrostbiteSunscreenKeepsItsTimeBesideTheGamesSunscreen()
        {
            Character frosted = NewCharacter();
            frosted.refs.afflictions.AddAffliction(new Affliction_Sunscreen(60f));
            Drink("FrostbitePotion", frosted);
            // With a 60 s game sunscreen already present and two drinks taken, the time is still
            // 150.001 s. The potion's sunscreen stacks neither with itself nor with the game's.
            Drink("FrostbitePotion", frosted);
            Assert.Equal(150.001f, AfflictionOf(frosted, Affliction.AfflictionType.Sunscreen).totalTime);

            Character sunny = NewCharacter();
            sunny.refs.afflictions.AddAffliction(new Affliction_Sunscreen(60f));
            sunny.refs.afflictions.AddAffliction(new Affliction_Sunscreen(30f));
            // Two ordinary sunscreens do add up, 60 + 30 = 90, which sets the frosted case apart.
            Assert.Equal(90f, AfflictionOf(sunny, Affliction.AfflictionType.Sunscreen).totalTime);

            EngineHost.RunFrame();
            Assert.Equal(new Color(0.2f, 0.55f, 1f), frosted.refs.customization.statusPulseColor);
            // Only the frosted character gets the blue pulse, while ordinary sunscreen stays
            // yellow.
            Assert.Equal(Color.yellow, sunny.refs.customization.statusPulseColor);
        }

        [Fact]
        public void AntiPetrificationOnlySounds()
        {
            Character c = NewCharacter();

            Drink("Anti-PetrificationPotion", c);

            // No status and no affliction change; the potion only plays its sound.
            Assert.Equal(0f, c.refs.afflictions.statusSum);
            Assert.Empty(c.refs.afflictions.afflictionList);
            Assert.NotNull(SoundAt("PotionSound_AntiPetrification", c.transform.position));
        }

        /// <summary>
        /// Collects every Photon event raised while it is registered.
        /// </summary>
        private class EventProbe : IOnEventCallback
        {
            public readonly List<EventData> Seen = new List<EventData>();

            public void OnEvent(EventData photonEvent) => Seen.Add(photonEvent);
        }

        [Fact]
        public void PotionSoundGoesThroughTheRoomAndIsRemovedAfterItsClip()
        {
            PhotonNetwork.JoinRoom(asMasterClient: false);
            var probe = new EventProbe();
            PhotonNetwork.AddCallbackTarget(probe);
            var position = new Vector3(900f, 1f, 2f);

            PotionSoundNetwork.Play(PotionSoundType.Frostbite, position);
            // Removed right after Play, so only the event raised by that call is counted.
            PhotonNetwork.RemoveCallbackTarget(probe);

            EventData sent = Assert.Single(probe.Seen);
            Assert.Equal(199, sent.Code);
            // The payload is the sound type as a byte, followed by x, y and z as floats.
            Assert.Equal(new object[] { (byte)2, 900f, 1f, 2f }, (object[])sent.CustomData);
            AudioSource source = SoundAt("PotionSound_Frostbite", position);
            Assert.True(source.isPlaying);
            // Volume 0.5, with linear rolloff from 5 to 500 units.
            Assert.Equal(0.5f, source.volume);
            Assert.Equal(AudioRolloffMode.Linear, source.rolloffMode);
            Assert.Equal((5f, 500f), (source.minDistance, source.maxDistance));
            // The source outlives its clip by between 0.4 and 0.6 s. It is still there at clip
            // length plus 0.4 and gone by clip length plus 0.6.
            EngineHost.Run(FrostbiteSoundNetwork.FrostbiteClip.length + 0.4f);
            Assert.NotNull(SoundAt("PotionSound_Frostbite", position));
            EngineHost.Run(0.2f);
            Assert.Null(SoundAt("PotionSound_Frostbite", position));
        }

        [Fact]
        public void PotionSoundEventRefusesMalformedData()
        {
            var listener = TestGame.Plugin.GetComponent<PotionSoundNetwork>();

            // Three elements instead of four are rejected as invalid data. An int where a byte
            // belongs is rejected as the wrong type.
            listener.OnEvent(new EventData { Code = 199, CustomData = new object[] { (byte)2, 1f, 2f } });
            Assert.Contains("[Potion Sound] Invalid event data.", TestGame.TakeLog());
            listener.OnEvent(new EventData { Code = 199, CustomData = new object[] { 2, 1f, 2f, 3f } });
            Assert.Contains("[Potion Sound] Incorrect event data types.", TestGame.TakeLog());

            // Neither bad event may leave a sound at the sent position.
            Assert.Null(SoundAt("PotionSound_Frostbite", new Vector3(1f, 2f, 3f)));
        }

        [Fact]
        public void EveryCharacterGetsTheFourSoundReceiversOnce()
        {
            Character c = NewCharacter();
            var position = new Vector3(950f, 0f, 0f);
            var receivers = new (Type type, string method, string sound, AudioClip clip)[]
            {
                (typeof(FrostbiteSoundNetwork), "PlayFrostbiteSound", "FrostbiteSound", FrostbiteSoundNetwork.FrostbiteClip),
                (typeof(HeartOfEternitySoundNetwork), "PlayHeartOfEternitySound", "HeartOfEternitySound", HeartOfEternitySoundNetwork.HeartOfEternityClip),
                (typeof(MoonShineSoundNetwork), "PlayMoonShineSound", "MoonShineSound", MoonShineSoundNetwork.MoonShineClip),
                (typeof(AntiPetrificationSoundNetwork), "PlayAntiPetrificationSound", "AntiPetrificationSound", AntiPetrificationSoundNetwork.AntiPetrificationClip)
            };

            foreach (var (type, method, sound, clip) in receivers)
            {
                // Children are searched too, inactive ones included, and each receiver type must
                // appear exactly once on a character.
                var found = c.GetComponentsInChildren<MonoBehaviour>(true).Where(type.IsInstanceOfType).ToArray();
                Assert.Single(found);
                // Invoked through reflection with the position as its only argument. The sound it
                // makes must carry that receiver's clip, and the differing names keep the four
                // sounds at the same position apart.
                type.GetMethod(method).Invoke(found[0], new object[] { position });
                Assert.Same(clip, SoundAt(sound, position).clip);
            }
        }

        /// <summary>
        /// Builds a bare item with an AudioSource and ElixirAmbientSounds, and sets the private
        /// sounds array through reflection. Each item gets its own x from nextX.
        /// </summary>
        private static (Item item, AudioSource source) AmbientItem(params AudioClip[] sounds)
        {
            var go = new GameObject("Elixir");
            go.transform.position = new Vector3(nextX += 10f, 0f, 0f);
            Item item = go.AddComponent<Item>();
            AudioSource source = go.AddComponent<AudioSource>();
            var ambient = go.AddComponent<ElixirAmbientSounds>();
            typeof(ElixirAmbientSounds).GetField("sounds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ambient, sounds);
            return (item, source);
        }

        /// <summary>
        /// One second of silent mono audio at 44100 Hz, enough to be a distinct clip object.
        /// </summary>
        private static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        [Fact]
        public void AmbientSoundsPlayEveryFewSecondsWhileHeldNeverTheSameTwice()
        {
            // A fixed seed, so the random waits and picks repeat from run to run.
            UnityEngine.Random.InitState(9);
            var (item, source) = AmbientItem(Clip("a"), Clip("b"), Clip("c"));
            item.itemState = ItemState.Held;

            // Nothing plays within the first 7.9 s of holding.
            EngineHost.Run(7.9f);
            Assert.Empty(source.oneShots);
            EngineHost.Run(152.1f);
            // Over 160 s in all, there are between 7 and 20 plays, and no clip plays twice in a
            // row.
            Assert.InRange(source.oneShots.Count, 7, 20);
            for (int i = 1; i < source.oneShots.Count; i++)
                Assert.NotSame(source.oneShots[i - 1], source.oneShots[i]);

            // Once the item is on the ground, it stays silent for 40 s.
            item.itemState = ItemState.Ground;
            int played = source.oneShots.Count;
            EngineHost.Run(40f);
            Assert.Equal(played, source.oneShots.Count);
        }

        [Fact]
        public void AmbientSoundsWithOneClipOrNone()
        {
            AudioClip only = Clip("only");
            // Null entries are skipped. With one real clip, that clip repeats, because no other
            // choice exists. With none, nothing ever plays.
            var (single, singleSource) = AmbientItem(null, only, null);
            var (silent, silentSource) = AmbientItem(null, null, null);
            single.itemState = ItemState.Held;
            silent.itemState = ItemState.Held;

            EngineHost.Run(60f);

            Assert.True(singleSource.oneShots.Count >= 2);
            Assert.All(singleSource.oneShots, clip => Assert.Same(only, clip));
            Assert.Empty(silentSource.oneShots);
        }

        [Fact]
        public void NamesAreLocalizedAndSurviveAReload()
        {
            string[] keys =
            {
                "NAME_MOON SHINE ELIXIR", "NAME_HEART OF ETERNITY ELIXIR", "NAME_FROSTBITE POTION",
                "NAME_ANTI-PETRIFICATION POTION", "NAME_WIZARD'S LUGGAGE", "WIZARD'S LUGGAGE"
            };
            // Each key, the mod's item names and the luggage title, has 15 entries.
            Assert.All(keys, k => Assert.Equal(15, LocalizedText.mainTable[k].Count));

            // Reloading the game's main table must not drop the mod's names. The game's own keys,
            // such as NAME_CURE-ALL, stay as well.
            LocalizedText.LoadMainTable();

            Assert.All(keys, k => Assert.Equal(15, LocalizedText.mainTable[k].Count));
            Assert.Equal("FROSTBITE POTION", LocalizedText.mainTable["NAME_FROSTBITE POTION"][0]);
            Assert.True(LocalizedText.mainTable.ContainsKey("NAME_CURE-ALL"));
        }

        /// <summary>
        /// Static because the Harmony postfix is a static method with no test instance.
        /// </summary>
        private static readonly List<bool> FlagDuringFall = new List<bool>();

        private static void RecordFlag() => FlagDuringFall.Add(HeartOfEternityClimbingFallPatch.IsClimbingFallDamage);

        [Fact]
        public void ClimbingFallFlagHoldsOnlyWhileFallDamageIsChecked()
        {
            // The test postfix records the flag inside the patched call, where it must read true.
            new Harmony("WizardsLuggage.Tests").Patch(
                AccessTools.Method(typeof(CharacterClimbing), nameof(CharacterClimbing.CheckFallDamage)),
                postfix: new HarmonyMethod(typeof(PotionTests), nameof(RecordFlag)));
            Character c = NewCharacter();
            CharacterClimbing climbing = c.gameObject.AddComponent<CharacterClimbing>();
            climbing.fallDistance = 4f;

            climbing.CheckFallDamage();

            // There is exactly one record, and it is true. After the call the flag is false again,
            // and a 4-unit fall leaves 0.1 injury.
            Assert.Equal(new[] { true }, FlagDuringFall);
            Assert.False(HeartOfEternityClimbingFallPatch.IsClimbingFallDamage);
            Assert.Equal(0.1f, Status(c, STATUSTYPE.Injury), 4);

            CharacterClimbing detached = new GameObject("Rope").AddComponent<CharacterClimbing>();
            detached.fallDistance = 4f;
            // A climbing component on a bare object throws inside the check, and the flag must
            // still be false afterwards.
            Assert.Throws<NullReferenceException>(() => detached.CheckFallDamage());
            Assert.False(HeartOfEternityClimbingFallPatch.IsClimbingFallDamage);
        }
    }
}
