/*
 * Plays a list of subtitle lines when the tagged player enters the trigger, optionally waiting
 * until the player's Rigidbody has nearly stopped. OnTriggerEnter either starts WaitAndPlay or
 * calls StartSubtitleSequence directly. StartSubtitleSequence checks the two arrays and starts
 * PlaySubtitles, which shows each line and waits its duration. hasTriggered blocks repeats when
 * oneTime is set, and isPlaying blocks overlapping runs.
 */
using System.Collections;
using UnityEngine;

public class OneTimeSubtitleTrigger : MonoBehaviour
{
    [Header("Субтитры (массив фраз)")]
    [SerializeField] private string[] subtitleLines;
    /// <summary>
    /// Must match subtitleLines in length: lineDurations[i] is both how long line i shows and the
    /// wait before the next line.
    /// </summary>
    [SerializeField] private float[] lineDurations;

    [Header("Настройки")]
    [SerializeField] private bool waitForPlayerStop = true;
    [SerializeField] private float stopSpeedThreshold = 0.2f;
    [SerializeField] private bool oneTime = true;

    [Header("Стиль субтитров (опционально)")]
    [SerializeField] private SubtitleStyle customStyle = null; // если null, использовать стиль по умолчанию

    private bool hasTriggered;
    private bool isPlaying;
    /// <summary>
    /// Holds the pending wait, so a re-entry restarts it and an exit stops it; at most one wait
    /// runs.
    /// </summary>
    private Coroutine waitCoroutine;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (oneTime && hasTriggered) return;
        if (isPlaying) return;

        Rigidbody playerRb = other.GetComponent<Rigidbody>();
        // Only a Rigidbody on the collider's own object counts, since the wait reads its velocity.
        if (playerRb == null) return;

        if (waitForPlayerStop)
        {
            if (waitCoroutine != null) StopCoroutine(waitCoroutine);
            waitCoroutine = StartCoroutine(WaitAndPlay(playerRb));
        }
        else
        {
            StartSubtitleSequence();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving before the player stops cancels the wait.
        if (other.CompareTag("Player") && waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }
    }

    private IEnumerator WaitAndPlay(Rigidbody playerRb)
    {
        // Waits while speed is above the threshold, e.g. 0.2 m/s by default; leaving the trigger
        // cancels this.
        while (playerRb.linearVelocity.magnitude > stopSpeedThreshold)
            yield return null;

        yield return new WaitForSeconds(0.1f); // небольшая задержка
        StartSubtitleSequence();
        waitCoroutine = null;
    }

    private void StartSubtitleSequence()
    {
        if (isPlaying) return;
        if (subtitleLines.Length == 0 || lineDurations.Length == 0)
        {
            return;
        }
        if (subtitleLines.Length != lineDurations.Length)
        {
            Debug.LogError("OneTimeSubtitleTrigger: длины массивов не совпадают!");
            return;
        }

        // Set only after both arrays pass the checks, so an empty or mismatched setup leaves the
        // trigger able to fire again.
        hasTriggered = true;
        isPlaying = true;
        StartCoroutine(PlaySubtitles());
    }

    private IEnumerator PlaySubtitles()
    {
        for (int i = 0; i < subtitleLines.Length; i++)
        {
            if (customStyle != null)
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i], customStyle);
            else
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i]);

            yield return new WaitForSeconds(lineDurations[i]);
        }
        isPlaying = false;
    }
}
