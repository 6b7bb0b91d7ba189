/*
 * Shows a fading "added to journal" counter on a CanvasGroup: fade in, hold, fade out, then clear
 * the text. Each ShowCollected call cancels the running sequence and starts over. All timing uses
 * unscaled time, so it runs while Time.timeScale is 0.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CollectibleNotification : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI notificationText;
    [SerializeField] private CanvasGroup notificationGroup;

    [Header("Настройки")]
    [SerializeField] private float displayDuration = 2f;
    [SerializeField] private float fadeInDuration = 0.3f;
    [SerializeField] private float fadeOutDuration = 0.3f;

    private Coroutine currentRoutine;

    void Start()
    {
        if (notificationGroup != null)
            notificationGroup.alpha = 0f;
        if (notificationText != null)
            notificationText.text = "";
    }

    public void ShowCollected(int current, int total)
    {
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        // A restart begins the fade-in from 0, even if the previous message was fully visible.
        currentRoutine = StartCoroutine(ShowRoutine(current, total));
    }

    IEnumerator ShowRoutine(int current, int total)
    {
        if (notificationText == null || notificationGroup == null)
            yield break;

        notificationText.text = $"Оригами добавлено в журнал ({current} / {total})";

        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            // With fadeInDuration 0.3, alpha is 0.5 after 0.15 s; the assignment after the loop
            // pins it at exactly 1.
            notificationGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / fadeInDuration);
            yield return null;
        }
        notificationGroup.alpha = 1f;

        yield return new WaitForSecondsRealtime(displayDuration);

        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            notificationGroup.alpha = Mathf.Lerp(1f, 0f, elapsed / fadeOutDuration);
            yield return null;
        }
        notificationGroup.alpha = 0f;
        notificationText.text = "";
    }
}
