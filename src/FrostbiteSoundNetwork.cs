/*
 * Acts as a Photon RPC target that plays the shared static frostbite clip once at a given
 * position, using a short-lived GameObject with a 3D AudioSource. Nothing happens while the clip
 * is unassigned.
 */
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage
{
    public class FrostbiteSoundNetwork : MonoBehaviour
    {
        public static AudioClip FrostbiteClip;

        [PunRPC]
        public void PlayFrostbiteSound(Vector3 position)
        {
            if (FrostbiteClip == null)
                return;

            GameObject soundObj = new GameObject("FrostbiteSound");
            soundObj.transform.position = position;

            AudioSource source = soundObj.AddComponent<AudioSource>();
            source.clip = FrostbiteClip;
            source.volume = 0.5f;
            source.pitch = 1f;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 5f;
            source.maxDistance = 500f;

            source.Play();

            // Destroying the object half a second after the clip length lets playback at pitch 1
            // finish first.
            GameObject.Destroy(soundObj, FrostbiteClip.length + 0.5f);
        }
    }
}
