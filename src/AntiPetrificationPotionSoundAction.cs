/*
 * When used, this item action plays the anti-petrification sound at the user's position and
 * changes nothing else on them.
 */
using UnityEngine;

namespace WizardsLuggage
{
    public class AntiPetrificationPotionSoundAction : ItemAction
    {
        public override void RunAction()
        {
            Character character = base.character;
            if (character == null)
                return;

            PotionSoundNetwork.Play(
                PotionSoundType.AntiPetrification,
                character.transform.position
            );
        }
    }
}
