/*
 * While its item is held, this plays a random clip from a small array on the item's AudioSource at
 * random intervals, and goes quiet in any other state. Held state is tracked through the item's
 * OnStateChange event and by checks in OnEnable and Start. All of these go through
 * StartSoundRoutine and StopSoundRoutine, which keep at most one coroutine alive through the
 * soundRoutine handle. The coroutine re-reads the state after each wait, so it also ends on its
 * own.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace WizardsLuggage
{
    public class ElixirAmbientSounds : MonoBehaviour
    {
        [Header("Ambient Sounds")]
        [SerializeField] private AudioClip[] sounds = new AudioClip[3];
        [SerializeField] private AudioSource audioSource;

        [Header("Random Interval")]
        [SerializeField] private float minInterval = 8f;
        [SerializeField] private float maxInterval = 20f;

        /// <summary>
        /// Index of the last clip picked by the random loop, so the same clip is not played twice
        /// in a row; -1 means none yet.
        /// </summary>
        private int lastSoundIndex = -1;
        private Item item;
        private Coroutine soundRoutine;

        private void Awake()
        {
            item = GetComponent<Item>();

            if (audioSource == null)
                audioSource = GetComponent<AudioSource>();

            // Disabling in Awake means Unity skips OnEnable, so no subscription or coroutine is
            // made without an item and a source.
            if (item == null)
            {
                Debug.LogError("[Moon Shine Elixir] Item component not found!", this);
                enabled = false;
                return;
            }

            if (audioSource == null)
            {
                Debug.LogError("[Moon Shine Elixir] AudioSource not found!", this);
                enabled = false;
                return;
            }

            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.spatialBlend = 1f; // 3D sound
        }

        private void OnEnable()
        {
            if (item == null)
                return;

            item.OnStateChange += HandleStateChange;
            CheckItemState();
        }

        private void Start()
        {
            // Repeats the check before the first frame; if OnEnable already started the routine,
            // StartSoundRoutine's null check prevents a duplicate.
            CheckItemState();
        }

        private void OnDisable()
        {
            if (item != null)
                item.OnStateChange -= HandleStateChange;

            StopSoundRoutine();
        }

        private void HandleStateChange(ItemState state)
        {
            if (state == ItemState.Held)
                StartSoundRoutine();
            else
                StopSoundRoutine();
        }

        private void CheckItemState()
        {
            if (item != null && item.itemState == ItemState.Held)
                StartSoundRoutine();
            else
                StopSoundRoutine();
        }

        private void StartSoundRoutine()
        {
            if (soundRoutine != null)
                return;

            soundRoutine = StartCoroutine(PlayRandomSounds());
        }

        private void StopSoundRoutine()
        {
            if (soundRoutine != null)
            {
                StopCoroutine(soundRoutine);
                soundRoutine = null;
            }

            if (audioSource != null)
                audioSource.Stop();
        }

        private IEnumerator PlayRandomSounds()
        {
            while (item != null && item.itemState == ItemState.Held)
            {
                // Mathf.Max keeps the range valid if maxInterval is below minInterval: with 8 and
                // 5, the delay is always 8 seconds.
                float delay = Random.Range(minInterval, Mathf.Max(minInterval, maxInterval));
                yield return new WaitForSeconds(delay);

                if (item == null || item.itemState != ItemState.Held)
                    break;

                int soundIndex = GetRandomSoundIndex();
                if (soundIndex < 0 || audioSource == null)
                    continue;

                AudioClip clip = sounds[soundIndex];
                if (clip != null)
                    audioSource.PlayOneShot(clip);
            }

            // Reached only when the loop ends by itself; StopCoroutine skips this line, which is
            // why StopSoundRoutine also clears the handle.
            soundRoutine = null;
        }

        private int GetRandomSoundIndex()
        {
            if (sounds == null || sounds.Length == 0)
                return -1;

            int validCount = 0;

            for (int i = 0; i < sounds.Length; i++)
            {
                if (sounds[i] != null)
                    validCount++;
            }

            if (validCount == 0)
                return -1;

            // With one clip set, it is returned directly, because the loop below could spin
            // forever if that single index equalled lastSoundIndex.
            if (validCount == 1)
            {
                for (int i = 0; i < sounds.Length; i++)
                {
                    if (sounds[i] != null)
                        return i;
                }
            }

            int randomIndex;

            // Rerolls until it lands on a set clip other than the last one; with [A, null, C] and
            // lastSoundIndex 0, only index 2 is accepted.
            do
            {
                randomIndex = Random.Range(0, sounds.Length);
            }
            while (sounds[randomIndex] == null || randomIndex == lastSoundIndex);

            lastSoundIndex = randomIndex;
            return randomIndex;
        }
    }
}
