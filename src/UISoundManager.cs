/*
 * Plays menu hover and click sounds through one AudioSource, reusing the object's own source or
 * adding one if there is none.
 */
using UnityEngine;

public class UISoundManager : MonoBehaviour
{
    public AudioClip hoverSound;     // громкость 0.05
    public AudioClip clickSound;     // громкость 0.3

    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        // Звуки меню должны работать даже на паузе (timeScale = 0)
        audioSource.ignoreListenerPause = true;
    }

    public void PlayHover()
    {
        if (hoverSound != null)
        {
            // PlayOneShot lets repeated hover sounds overlap instead of cutting each other off.
            // The volume is fixed per sound.
            audioSource.PlayOneShot(hoverSound, 0.05f);
        }
    }

    public void PlayClick()
    {
        if (clickSound != null)
        {
            audioSource.PlayOneShot(clickSound, 0.3f);
        }
    }
}
