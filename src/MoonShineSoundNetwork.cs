/*
 * Handles a Photon RPC by playing the shared static Moon Shine clip once at a given position. It
 * uses a throwaway GameObject whose 3D AudioSource fades linearly to silence at 500 units.
 */
using Photon.Pun;
using UnityEngine;

namespace WizardsLuggage
{
    public class MoonShineSoundNetwork : MonoBehaviour
    {
        public static AudioClip MoonShineClip;

        [PunRPC]
        public void PlayMoonShineSound(Vector3 position)
        {
            if (MoonShineClip == null)
                return;

            GameObject soundObj = new GameObject("MoonShineSound");
            soundObj.transform.position = position;

            AudioSource source = soundObj.AddComponent<AudioSource>();
            source.clip = MoonShineClip;
            source.volume = 0.5f;
            source.pitch = 1f;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 5f;
            source.maxDistance = 500f;

            source.Play();

            // The object outlives the clip by 0.5 seconds and then removes itself.
            GameObject.Destroy(soundObj, MoonShineClip.length + 0.5f);
        }
    }
}
