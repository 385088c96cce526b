/*
 * When run for a character, this clears all Injury, starts a 60-second HeartOfEternityProtection
 * and plays the matching sound at their position. The protection component is created on first use
 * and reused afterwards. Activate overwrites the remaining time, so a second use resets it to 60
 * rather than adding to it.
 */
using UnityEngine;

namespace WizardsLuggage
{
    public class HeartOfEternityElixirAction : ItemAction
    {
        public override void RunAction()
        {
            Character character = base.character;

            if (character == null)
            {
                Debug.LogError("[Heart of Eternity] Character is null!");
                return;
            }

            CharacterAfflictions afflictions = character.refs.afflictions;

            // Remove all existing Injury.
            afflictions.SetStatus(
                CharacterAfflictions.STATUSTYPE.Injury,
                0f,
                true
            );

            // Activate eternal protection for 60 seconds.
            HeartOfEternityProtection protection =
                character.GetComponent<HeartOfEternityProtection>();

            if (protection == null)
            {
                protection =
                    character.gameObject.AddComponent<HeartOfEternityProtection>();
            }

            protection.Activate(60f);

            PotionSoundNetwork.Play(
                PotionSoundType.HeartOfEternity,
                character.transform.position
            );
        }
    }
}
