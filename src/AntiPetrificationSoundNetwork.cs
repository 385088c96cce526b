/*
 * Handles a Photon RPC by playing the static anti-petrification clip once at a world position. The
 * clip plays through a temporary GameObject whose AudioSource is fully 3D, and that object is
 * destroyed shortly after the clip ends.
 */
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage
{
    public class AntiPetrificationSoundNetwork : MonoBehaviour
    {
        public static AudioClip AntiPetrificationClip;

        [PunRPC]
        public void PlayAntiPetrificationSound(Vector3 position)
        {
            if (AntiPetrificationClip == null)
                return;

            GameObject soundObj = new GameObject("AntiPetrificationSound");
            soundObj.transform.position = position;

            AudioSource source = soundObj.AddComponent<AudioSource>();
            source.clip = AntiPetrificationClip;
            source.volume = 0.5f;
            source.pitch = 1f;
            source.spatialBlend = 1f;               // full 3D
            // Linear rolloff keeps full volume within 5 units, then fades evenly to silence at
            // 500.
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 5f;
            source.maxDistance = 500f;               // extended hearing range

            source.Play();

            GameObject.Destroy(soundObj, AntiPetrificationClip.length + 0.5f);
        }
    }
}
