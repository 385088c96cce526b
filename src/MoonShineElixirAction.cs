/*
 * When run for a character without a shield, this subtracts 2 from each of twelve negative
 * statuses and adds 2 Drowsy. It then grants a 78-second BingBongShield and plays the Moon Shine
 * sound at their position.
 */
using UnityEngine;
using Peak.Afflictions;

namespace WizardsLuggage
{
    public class MoonShineElixirAction : ItemAction
    {
        public override void RunAction()
        {
            Character character = base.character;
            if (character == null)
            {
                Debug.LogError("[Moon Shine] Character is null!");
                return;
            }

            // The shield check comes before any change, so a character who already has a
            // BingBongShield or StatusShield is left as they were, and no sound plays.
            if (MoonShineShieldCheck.HasAnyShield(character))
            {
                Debug.Log("[Moon Shine] Cannot use: target already has an active shield!");
                return;
            }

            CharacterAfflictions afflictions = character.refs.afflictions;

            // Each of these twelve types is reduced by the same flat 2, whatever its current
            // value.
            CharacterAfflictions.STATUSTYPE[] negativeEffects = new CharacterAfflictions.STATUSTYPE[]
            {
                CharacterAfflictions.STATUSTYPE.Injury,
                CharacterAfflictions.STATUSTYPE.Cold,
                CharacterAfflictions.STATUSTYPE.Poison,
                CharacterAfflictions.STATUSTYPE.Crab,
                CharacterAfflictions.STATUSTYPE.Weight,
                CharacterAfflictions.STATUSTYPE.Hot,
                CharacterAfflictions.STATUSTYPE.Thorns,
                CharacterAfflictions.STATUSTYPE.Spores,
                CharacterAfflictions.STATUSTYPE.Web,
                CharacterAfflictions.STATUSTYPE.Ghost,
                CharacterAfflictions.STATUSTYPE.BogWater,
                CharacterAfflictions.STATUSTYPE.StretchedM
            };

            foreach (CharacterAfflictions.STATUSTYPE status in negativeEffects)
            {
                afflictions.SubtractStatus(status, 2f, false);
            }

            afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, 2f);

            // A BingBongShield is one of the two types HasAnyShield looks for, so the elixir is
            // refused for this character while the shield remains.
            afflictions.AddAffliction(new Affliction_BingBongShield
            {
                totalTime = 78f
            });

            PotionSoundNetwork.Play(
                PotionSoundType.MoonShine,
                character.transform.position
            );

            Debug.Log("[Moon Shine] Negative effects cleansed. 200 sleep and 78s shield applied.");
        }
    }
}
