namespace WizardsLuggage;

/// <summary>
/// Finds the child sound objects under "SFX/" once, in Awake. A missing one stays null, and a
/// missing or destroyed one makes its Play method do nothing.
/// </summary>
public class WizardLuggageSounds : UnityEngine.MonoBehaviour
{
    private SFX_PlayOneShot latch1;

    private SFX_PlayOneShot latch2;

    private SFX_PlayOneShot opened;

    private void Awake()
    {
        latch1 =
            FindSound(
                "SFX Latch 1"
            );

        latch2 =
            FindSound(
                "SFX Latch 2"
            );

        opened =
            FindSound(
                "SFX Opened"
            );

        UnityEngine.Debug.Log(
            "[Wizard Luggage] Sound components initialized.");
    }

    /// <summary>
    /// The path is relative to this transform. Returns null when the child is absent or has no
    /// SFX_PlayOneShot.
    /// </summary>
    private SFX_PlayOneShot FindSound(
        string objectName)
    {
        UnityEngine.Transform
            soundTransform =
                transform.Find(
                    "SFX/" + objectName
                );

        if (soundTransform == null)
        {
            UnityEngine.Debug.LogWarning(
                "[Wizard Luggage] Sound object not found: "
                + objectName
            );

            return null;
        }

        return soundTransform
            .GetComponent<SFX_PlayOneShot>();
    }

    public void PlayLatch1()
    {
        if (latch1 != null)
            latch1.Play();
    }

    public void PlayLatch2()
    {
        if (latch2 != null)
            latch2.Play();
    }

    public void PlayOpened()
    {
        if (opened != null)
            opened.Play();
    }
}
