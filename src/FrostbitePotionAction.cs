/*
 * When run for a character, this applies a random Cold status from 2% to 55% and a 10-second
 * blind. It then adds a sunscreen affliction built with 150.001 and plays the frostbite sound at
 * the character's position. The sunscreen patches in this program recognise that value to keep its
 * total time and to pulse it blue.
 */
using UnityEngine;
using Peak.Afflictions;   // <-- required for Affliction_Blind

namespace WizardsLuggage
{
    public class FrostbitePotionAction : ItemAction
    {
        public override void RunAction()
        {
            Character character = base.character;
            if (character == null)
                return;

            CharacterAfflictions afflictions = character.refs.afflictions;

            // Cold exposure between 2% and 55%
            float randomCold = Random.Range(0.02f, 0.55f);
            afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Cold, randomCold);

            // Blind for 10 seconds
            afflictions.AddAffliction(new Affliction_Blind { totalTime = 10f });

            // Sunscreen gives sun protection
            afflictions.AddAffliction(new Affliction_Sunscreen(150.001f));

            PotionSoundNetwork.Play(
                PotionSoundType.Frostbite,
                character.transform.position
            );
        }
    }
}
