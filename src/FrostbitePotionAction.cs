using UnityEngine;
using Peak.Afflictions;   // <-- required for Affliction_Blind
using WizardsLuggage;

namespace WizardsLuggage
{
    public class FrostbitePotionAction : ItemAction
    {
        public override void RunAction()
        {
            Character c = base.character;
            if (c == null)
                return;

            // The sunscreen total 150.001 below marks this sunscreen as the frostbite one. The
            // patches in FrostbiteSunscreenPatch match that value to keep it and pulse blue.
            CharacterAfflictions a = c.refs.afflictions;

            // Cold exposure between 2% and 55%
            float randomCold = Random.Range(0.02f, 0.55f);
            a.AddStatus(CharacterAfflictions.STATUSTYPE.Cold, randomCold);

            // Blind for 10 seconds
            a.AddAffliction(new Affliction_Blind { totalTime = 10f });

            // Sunscreen gives sun protection
            a.AddAffliction(new Affliction_Sunscreen(150.001f));

            PotionSoundNetwork.Play(
                PotionSoundType.Frostbite,
                c.transform.position
            );
        }
    }
}
