/*
 * Defines byte-sized sound identifiers for four potion kinds, numbered one to four.
 */
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage;

public enum PotionSoundType : byte
{
    MoonShine =
        4,

    Frostbite =
        2,

    HeartOfEternity =
        3,

    AntiPetrification =
        1
}
