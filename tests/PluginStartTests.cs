/*
 * Checks that a single plugin start registers the network prefabs, the four potion items with
 * their actions, the sound components and clips, the debug component and a config file with ten
 * entries. TestGame.Start runs once per test run, so this test sees the same started plugin as
 * every other test.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using PEAKLib.Core;
using UnityEngine;
using Xunit;

namespace WizardsLuggage.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void StartRegistersTheBundleContentAndTheConfig()
        {
            TestGame.Start();

            // Four effect prefabs and the luggage prefab must each be registered under the mod's
            // prefix. The name is passed as the message, so a failure shows which one is missing.
            foreach (var name in new[] { "Wizard_VFX_PoisonExplo", "Wizard_VFX_SporeExplo", "Wizard_VFX_SporeExploExplo", "Wizard_VFX_DrowsyExplo", "SyraLixLuggage" })
                Assert.True(NetworkPrefabManager.HasNetworkPrefab("MivaRo.WizardsLuggage:" + name), name);

            AssertOnlyCastFinished<MoonShineElixirAction>("MoonShineElixir");
            AssertOnlyCastFinished<HeartOfEternityElixirAction>("HeartofEternityElixir");
            AssertOnlyCastFinished<FrostbitePotionAction>("FrostbitePotion");
            AssertOnlyCastFinished<AntiPetrificationPotionSoundAction>("Anti-PetrificationPotion");
            ItemDatabase.TryGetItem("MivaRo.WizardsLuggage:MoonShineElixir", out Item moonShine);
            Assert.NotNull(moonShine.GetComponent<MoonShineHeldSound>());

            GameObject luggage = PhotonNetwork.PrefabPool.ResourceCache["MivaRo.WizardsLuggage:SyraLixLuggage"];
            Assert.NotNull(luggage.GetComponent<WizardLuggageSounds>());
            Assert.All(
                new[] { FrostbiteSoundNetwork.FrostbiteClip, HeartOfEternitySoundNetwork.HeartOfEternityClip, MoonShineSoundNetwork.MoonShineClip, AntiPetrificationSoundNetwork.AntiPetrificationClip, MoonShineHeldSound.HeldClip },
                clip => Assert.NotNull(clip));
            Assert.NotNull(TestGame.Plugin.GetComponent<WizardLuggageDebug>());

            // Only lines holding " = " are setting entries. Comment and section lines are skipped,
            // so the count is the number of settings written.
            string[] entries = File.ReadAllLines(TestGame.ConfigFile).Where(l => l.Contains(" = ")).ToArray();
            Assert.Equal(10, entries.Length);
        }

        /// <summary>
        /// A potion must act only when its cast finishes, never on consume or on press. A missing
        /// item fails with its name as the message.
        /// </summary>
        private static void AssertOnlyCastFinished<T>(string name) where T : ItemAction
        {
            Assert.True(ItemDatabase.TryGetItem("MivaRo.WizardsLuggage:" + name, out Item item), name);
            T action = item.GetComponent<T>();
            Assert.NotNull(action);
            Assert.False(action.OnConsumed);
            Assert.False(action.OnPressed);
            Assert.True(action.OnCastFinished);
        }
    }
}
