/*
 * Reports whether a character has a BingBongShield or StatusShield affliction; a null character,
 * refs or afflictions object counts as no shield. The Moon Shine action and its usability patches
 * both rely on it.
 */
using Peak.Afflictions;

namespace WizardsLuggage
{
    public static class MoonShineShieldCheck
    {
        public static bool HasAnyShield(Character character)
        {
            if (character == null || character.refs == null || character.refs.afflictions == null)
                return false;

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.BingBongShield, out _))
            {
                return true;
            }

            if (character.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.StatusShield, out _))
            {
                return true;
            }

            return false;
        }
    }
}
