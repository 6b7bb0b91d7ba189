/*
 * Plays a scripted set of subtitle lines, with an optional sound, when the player enters this
 * trigger. OnTriggerEnter either calls StartSequence at once or starts WaitAndPlay, which waits
 * for the player's Rigidbody to slow down; OnTriggerExit cancels that wait. StartSequence plays
 * the sound, either directly or delayed through Invoke, and PlaySubtitles hands each line to
 * SubtitleManager at the pace of its own duration. hasTriggered and isPlaying control whether the
 * sequence can repeat.
 */
using UnityEngine;

public class SubtitleWithAudioTrigger : MonoBehaviour
{
    [Header("Субтитры")]
    [SerializeField] private string[] subtitleLines;
    [SerializeField] private float[] lineDurations;

    [Header("Звук")]
    [SerializeField] private AudioClip audioClip;
    [SerializeField] private float audioDelay = 0f;
    [SerializeField] private float audioVolume = 0.7f;

    [Header("Настройки")]
    [SerializeField] private bool waitForPlayerStop = true;
    [SerializeField] private float stopSpeedThreshold = 0.2f;
    [SerializeField] private bool oneTime = true;
    [SerializeField] private Transform audioSourcePoint;
    [Header("Стиль субтитров (опционально)")]
    [SerializeField] private SubtitleStyle customStyle;

    private bool hasTriggered = false;
    private bool isPlaying = false;
    private Coroutine waitCoroutine;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (oneTime && hasTriggered) return;
        if (isPlaying) return;

        Rigidbody playerRb = other.GetComponent<Rigidbody>();
        // A player collider without a Rigidbody on the same object never triggers anything.
        if (playerRb == null) return;

        if (waitForPlayerStop)
        {
            // Re-entering restarts the wait instead of running two waits at once.
            if (waitCoroutine != null) StopCoroutine(waitCoroutine);
            waitCoroutine = StartCoroutine(WaitAndPlay(playerRb));
        }
        else
        {
            StartSequence();
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Leaving before the player stops cancels the wait.
        if (other.CompareTag("Player") && waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }
    }

    System.Collections.IEnumerator WaitAndPlay(Rigidbody playerRb)
    {
        // Checks every frame until the speed drops to stopSpeedThreshold or below, then waits 0.1
        // s more before starting.
        while (playerRb.linearVelocity.magnitude > stopSpeedThreshold)
            yield return null;
        yield return new WaitForSeconds(0.1f);
        StartSequence();
        waitCoroutine = null;
    }

    void StartSequence()
    {
        if (isPlaying) return;

        // Every line needs a matching duration. hasTriggered is set only after these checks, so a
        // misconfigured trigger does not use up its one-time run.
        if (subtitleLines.Length == 0 || lineDurations.Length == 0) return;
        if (subtitleLines.Length != lineDurations.Length)
        {
            Debug.LogError("SubtitleWithAudioTrigger: длины массивов не совпадают!");
            return;
        }

        hasTriggered = true;
        isPlaying = true;

        // Звук
        if (audioClip != null)
        {
            if (audioDelay > 0)
                Invoke("PlaySound", audioDelay);
            else
                PlaySound();
        }

        // Субтитры
        StartCoroutine(PlaySubtitles());
    }

    void PlaySound()
    {
        if (audioClip != null)
        {
            AudioSource.PlayClipAtPoint(audioClip,
                audioSourcePoint != null ? audioSourcePoint.position : transform.position,
                audioVolume);
        }
    }

    System.Collections.IEnumerator PlaySubtitles()
    {
        for (int i = 0; i < subtitleLines.Length; i++)
        {
            if (customStyle != null)
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i], customStyle);
            else
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i]);

            // Waiting for each line's own duration sets the pace of the lines. Example: durations
            // {2, 3} clear isPlaying about 5 s after the start.
            yield return new WaitForSeconds(lineDurations[i]);
        }
        isPlaying = false;
    }
}
