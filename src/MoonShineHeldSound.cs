/*
 * While the owning Item is held, this plays HeldClip on a loop as non-positional 2D audio. It
 * stops in any other state, or when the component is disabled or destroyed. Awake adds and
 * configures its own AudioSource. OnEnable subscribes to the item's state events and applies the
 * current state right away, so a held item starts sounding without waiting for a change.
 */
using UnityEngine;

namespace WizardsLuggage
{
    public class MoonShineHeldSound : MonoBehaviour
    {
        public static AudioClip HeldClip;

        private Item item;
        private AudioSource audioSource;

        private void Awake()
        {
            item = GetComponent<Item>();

            // Add audio source to the item itself
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = HeldClip;
            audioSource.loop = true;
            audioSource.playOnAwake = false;
            audioSource.volume = 0.5f;

            // Static 2D sound (wherever the player is - not 3D)
            audioSource.spatialBlend = 0f;
        }

        private void OnEnable()
        {
            if (item == null)
                item = GetComponent<Item>();

            if (item != null)
            {
                item.OnStateChange += OnItemStateChanged;
                OnItemStateChanged(item.itemState);
            }
        }

        private void OnDisable()
        {
            if (item != null)
            {
                item.OnStateChange -= OnItemStateChanged;
            }

            StopHeldSound();
        }

        private void OnItemStateChanged(ItemState state)
        {
            if (state == ItemState.Held)
            {
                StartHeldSound();
            }
            else
            {
                StopHeldSound();
            }
        }

        private void StartHeldSound()
        {
            if (HeldClip == null || audioSource == null)
                return;

            // A loop that is already playing is left running, so repeated Held notifications don't
            // restart it.
            if (audioSource.isPlaying)
                return;

            // Reassigned here because HeldClip may have been set only after Awake copied it.
            audioSource.clip = HeldClip;
            audioSource.loop = true;
            audioSource.Play();
        }

        private void StopHeldSound()
        {
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }

        private void OnDestroy()
        {
            StopHeldSound();
        }
    }
}
