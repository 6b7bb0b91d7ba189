/*
 * Shows subtitle lines one at a time from a global queue. The static ShowSubtitle overloads pass
 * requests to the single stored instance, and Enqueue adds them and starts ProcessQueue when
 * nothing is playing. ProcessQueue then runs DisplaySubtitle for each request in turn until the
 * queue is empty. DisplaySubtitle applies the request's style, optionally shows a translucent echo
 * copy at an offset, runs an optional shake, fades in, waits, fades out and clears the text. The
 * isPlaying flag keeps a second queue processor from starting while one is running.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Менеджер субтитров (глобальная очередь)
/// </summary>
public class SubtitleManager : MonoBehaviour
{
    [Header("Основной текст")]
    public TextMeshProUGUI subtitleText;

    [Header("Текст для эха (опционально)")]
    public TextMeshProUGUI echoText;

    [Header("Стиль по умолчанию (Обязательно!)")]
    public SubtitleStyle defaultStyle;

    /// <summary>
    /// Set in Awake. If several managers exist, the one whose Awake ran last receives every
    /// request.
    /// </summary>
    private static SubtitleManager instance;
    private Queue<SubtitleRequest> queue = new Queue<SubtitleRequest>();
    private bool isPlaying = false;

    /// <summary>
    /// Both properties report idle values when no manager exists, so callers need not check for
    /// one.
    /// </summary>
    public static bool IsPlaying => instance != null && instance.isPlaying;
    public static int QueueCount => instance != null ? instance.queue.Count : 0;

    void Awake()
    {
        instance = this;

        // Авто-фикс: если стиль забыли назначить, создаём дефолтный и пишем в консоль
        if (defaultStyle == null)
        {
            Debug.LogWarning("<color=yellow>[SubtitleManager]</color> Стиль по умолчанию не назначен! Создан временный дефолтный стиль. Пожалуйста, прикрепите Style_Default в инспекторе.");
            // The created style carries the field defaults declared in SubtitleStyle.
            defaultStyle = ScriptableObject.CreateInstance<SubtitleStyle>();
        }

        if (subtitleText != null)
            subtitleText.text = "";

        if (echoText != null)
            echoText.text = "";

        // Applies the default style up front, so the text elements already have its font, color
        // and position before the first request.
        ApplyStyle(defaultStyle);
    }

    /// <summary>
    /// Показать субтитр со стилем по умолчанию
    /// </summary>
    public static void ShowSubtitle(string text, float duration)
    {
        // Without a manager the line is dropped silently.
        if (instance == null) return;
        instance.Enqueue(text, duration, instance.defaultStyle);
    }

    /// <summary>
    /// Показать субтитр с указанным стилем
    /// </summary>
    public static void ShowSubtitle(string text, float duration, SubtitleStyle style)
    {
        if (instance == null) return;
        // A null style falls back to the default style.
        instance.Enqueue(text, duration, style != null ? style : instance.defaultStyle);
    }

    /// <summary>
    /// Очистить очередь (отменить все ожидающие субтитры)
    /// </summary>
    public static void ClearQueue()
    {
        // Only pending requests are removed; the subtitle currently on screen finishes normally.
        if (instance != null)
            instance.queue.Clear();
    }

    void Enqueue(string text, float duration, SubtitleStyle style)
    {
        queue.Enqueue(new SubtitleRequest { text = text, duration = duration, style = style });

        // StartCoroutine runs ProcessQueue up to its first yield immediately. isPlaying is
        // therefore already true before this returns, and further Enqueue calls in the same frame
        // only add to the queue.
        if (!isPlaying)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    IEnumerator ProcessQueue()
    {
        isPlaying = true;

        while (queue.Count > 0)
        {
            SubtitleRequest req = queue.Dequeue();
            // Waiting on the nested coroutine shows requests strictly in order and never
            // overlapping. Requests added in the meantime are picked up by the same loop.
            yield return StartCoroutine(DisplaySubtitle(req));
        }

        isPlaying = false;
    }

    IEnumerator DisplaySubtitle(SubtitleRequest req)
    {
        // Применяем стиль
        ApplyStyle(req.style);

        // Показываем основной текст
        subtitleText.text = req.text;

        // Показываем эхо
        Vector2 echoOffset = new Vector2(req.style.echoDelay * 100, -req.style.echoDelay * 100);

        // echoOffset comes from echoDelay: the default 0.05 gives (5, -5), which places the echo 5
        // units right of and 5 below the main text. The same offset is reused by the shake and
        // after the shake stops.
        if (echoText != null && req.style.enableEcho)
        {
            echoText.text = req.text;
            echoText.gameObject.SetActive(true);
            echoText.rectTransform.anchoredPosition = req.style.anchoredPosition + echoOffset;
            Color c = req.style.textColor;
            // The echo takes the main text color, with only its alpha replaced by echoAlpha.
            c.a = req.style.echoAlpha;
            echoText.color = c;
        }
        else if (echoText != null)
        {
            echoText.gameObject.SetActive(false);
        }

        // Запускаем тряску
        Coroutine shakeRoutine = null;
        if (req.style.enableShake)
        {
            // The shake runs alongside this coroutine. It receives the echo offset so that both
            // texts move together.
            shakeRoutine = StartCoroutine(ShakeEffect(req.style, echoOffset));
        }

        // Fade In
        if (req.style.enableFade)
        {
            float elapsed = 0f;
            Color c = subtitleText.color;
            c.a = 0f;
            // The main text starts invisible. The echo is also reset to alpha 0 even when echo is
            // disabled, in which case its object is inactive anyway.
            subtitleText.color = c;

            Color ec = echoText != null ? echoText.color : Color.clear;
            if (echoText != null) { ec.a = 0f; echoText.color = ec; }

            while (elapsed < req.style.fadeInDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / req.style.fadeInDuration;
                // Mathf.Lerp clamps t to 0..1, so a last frame that overshoots fadeInDuration
                // still produces alpha 1. With the 0.3 s default at 60 fps, the fade takes about
                // 18 frames.
                c.a = Mathf.Lerp(0f, 1f, t);
                subtitleText.color = c;

                if (echoText != null && req.style.enableEcho)
                {
                    ec.a = Mathf.Lerp(0f, req.style.echoAlpha, t);
                    echoText.color = ec;
                }

                yield return null;
            }

            c.a = 1f;
            subtitleText.color = c;
        }

        // Ждём (время чтения минус время анимации fade)
        float visibleDuration = req.duration - req.style.fadeInDuration - req.style.fadeOutDuration;
        // Example: a duration of 2.5 with the default 0.3 s fades gives 2.5 - 0.3 - 0.3 = 1.9 s. A
        // duration of 0.5 gives -0.1, which is raised to the 0.3 s minimum, so the line stays on
        // screen longer than requested.
        if (visibleDuration < 0.3f) visibleDuration = 0.3f;
        yield return new WaitForSeconds(visibleDuration);

        // Останавливаем тряску
        if (shakeRoutine != null)
        {
            // The shake is stopped before the fade-out and both texts snap back to their resting
            // positions, so the fade-out happens without motion.
            StopCoroutine(shakeRoutine);
            subtitleText.rectTransform.anchoredPosition = req.style.anchoredPosition;
            if (echoText != null)
                echoText.rectTransform.anchoredPosition = req.style.anchoredPosition + echoOffset;
        }

        // Fade Out
        if (req.style.enableFade)
        {
            float elapsed = 0f;
            Color c = subtitleText.color;
            // The fade-out starts from the current colors: full alpha for the main text and
            // echoAlpha for the echo.
            Color ec = echoText != null ? echoText.color : Color.clear;

            while (elapsed < req.style.fadeOutDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / req.style.fadeOutDuration;
                c.a = Mathf.Lerp(1f, 0f, t);
                subtitleText.color = c;

                if (echoText != null && req.style.enableEcho)
                {
                    ec.a = Mathf.Lerp(req.style.echoAlpha, 0f, t);
                    echoText.color = ec;
                }

                yield return null;
            }

            c.a = 0f;
            subtitleText.color = c;
        }

        // Очищаем текст и скрываем эхо
        subtitleText.text = "";
        // Only the echo's text is cleared; its object keeps the active state set above until the
        // next request.
        if (echoText != null) echoText.text = "";
    }

    /// <summary>
    /// Применяет стиль к обоим текстовым элементам
    /// </summary>
    void ApplyStyle(SubtitleStyle style)
    {
        // With no main text element nothing is styled, and that includes the echo.
        if (subtitleText == null || style == null) return;

        subtitleText.color = style.textColor;
        subtitleText.fontStyle = style.fontStyle;
        subtitleText.fontSize = style.fontSize;
        subtitleText.rectTransform.anchoredPosition = style.anchoredPosition;

        if (echoText != null)
        {
            echoText.fontStyle = style.fontStyle;
            echoText.fontSize = style.fontSize;
            // Позиция и цвет эхо устанавливаются отдельно в DisplaySubtitle
        }
    }

    /// <summary>
    /// Эффект тряски текста
    /// </summary>
    IEnumerator ShakeEffect(SubtitleStyle style, Vector2 echoOffset)
    {
        Vector2 originalPos = style.anchoredPosition;
        float timer = 0f;

        // The loop would end once the main text is emptied, but DisplaySubtitle normally stops
        // this coroutine first with StopCoroutine.
        while (subtitleText.text != "")
        {
            timer += Time.deltaTime * style.shakeSpeed;

            // Синусоидальное смещение по X и Y с разными фазами
            float offsetX = Mathf.Sin(timer) * style.shakeIntensity;
            // Y uses 1.3 times the frequency and 0.7 times the amplitude of X, so the text moves
            // in a curved wobble rather than a straight back-and-forth. With shakeIntensity 2, the
            // offset stays within ±2 on X and ±1.4 on Y.
            float offsetY = Mathf.Cos(timer * 1.3f) * style.shakeIntensity * 0.7f;
            Vector2 shakeOffset = new Vector2(offsetX, offsetY);

            subtitleText.rectTransform.anchoredPosition = originalPos + shakeOffset;

            // The echo follows the shake only while its object is active, and it keeps its fixed
            // offset from the main text.
            if (echoText != null && echoText.gameObject.activeSelf)
            {
                echoText.rectTransform.anchoredPosition = originalPos + echoOffset + shakeOffset;
            }

            yield return null;
        }

        // Сбрасываем позицию
        subtitleText.rectTransform.anchoredPosition = originalPos;
        if (echoText != null)
            echoText.rectTransform.anchoredPosition = originalPos + echoOffset;
    }

    /// <summary>
    /// One queued entry: the text, how long it should occupy the screen including its fades, and
    /// the already resolved style.
    /// </summary>
    private class SubtitleRequest
    {
        public string text;
        public float duration;
        public SubtitleStyle style;
    }
}
