/*
 * When invoked as a Photon RPC, this plays the static HeartOfEternityClip once at a world
 * position. It uses a temporary 3D AudioSource at half volume, with linear rolloff from 5 to 500
 * units.
 */
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage
{
    public class HeartOfEternitySoundNetwork : MonoBehaviour
    {
        public static AudioClip HeartOfEternityClip;

        [PunRPC]
        public void PlayHeartOfEternitySound(Vector3 position)
        {
            // Returns silently until the clip has been assigned.
            if (HeartOfEternityClip == null)
                return;

            GameObject soundObj = new GameObject("HeartOfEternitySound");
            soundObj.transform.position = position;

            AudioSource source = soundObj.AddComponent<AudioSource>();
            source.clip = HeartOfEternityClip;
            source.volume = 0.5f;
            source.pitch = 1f;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 5f;
            source.maxDistance = 500f;

            source.Play();

            GameObject.Destroy(soundObj, HeartOfEternityClip.length + 0.5f);
        }
    }
}
