/*
 * Shows a headphones warning panel once per game session, then lets the player close it with a
 * mouse click, Space or Enter. Start decides whether to show it and schedules
 * EnableDismissAfterDelay. After dismissDelay, that routine unlocks input, fades in the continue
 * indicator and starts its pulse. Update polls input only while both isActive and canDismiss are
 * true, and Dismiss hides everything and stops the pulse. All timing uses realtime or unscaled
 * clocks, so the sequence runs even when Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.InputSystem;

public class HeadphonesWarning : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject warningPanel;

    [Header("Настройки анимации индикатора")]
    [SerializeField] private Image continueIndicator;
    [SerializeField] private float pulseSpeed = 1.5f;
    [SerializeField] private float minScale = 0.8f;
    [SerializeField] private float maxScale = 1.2f;
    [SerializeField] private float minAlpha = 0.3f;
    [SerializeField] private float maxAlpha = 1f;

    [Header("Задержка перед возможностью скипа")]
    [Tooltip("Сколько секунд ждать перед тем, как разрешить закрыть предупреждение")]
    [SerializeField] private float dismissDelay = 1.5f;

    [Header("Плавное появление индикатора")]
    [Tooltip("Длительность fade-in индикатора (сек)")]
    [SerializeField] private float fadeInDuration = 0.6f;
    [Tooltip("CanvasGroup на индикаторе (нужен для плавного появления)")]
    [SerializeField] private CanvasGroup continueIndicatorGroup;

    /// <summary>
    /// Static, so it keeps its value across scene loads within one run: coming back to this scene
    /// later skips the panel entirely.
    /// </summary>
    private static bool hasShownThisSession = false;
    private bool isActive;
    private bool canDismiss;
    private Coroutine pulseCoroutine;

    void Start()
    {
        if (hasShownThisSession)
        {
            if (warningPanel != null) warningPanel.SetActive(false);
            if (continueIndicator != null) continueIndicator.gameObject.SetActive(false);
            isActive = false;
            Debug.Log("Предупреждение уже было показано в этой сессии — пропускаем.");
            return;
        }

        hasShownThisSession = true;

        if (warningPanel != null) warningPanel.SetActive(true);
        isActive = true;
        canDismiss = false;

        if (continueIndicator != null)
        {
            // The indicator stays hidden and fully transparent until the dismiss delay has passed,
            // so no prompt appears before input is accepted.
            continueIndicator.gameObject.SetActive(false);
            if (continueIndicatorGroup != null) continueIndicatorGroup.alpha = 0f;
        }

        // The cursor is unlocked and shown so the panel can be clicked even if the cursor was
        // locked before this scene.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        StartCoroutine(EnableDismissAfterDelay(dismissDelay));
    }

    void Update()
    {
        if (!isActive || !canDismiss) return;

        bool dismissInput = false;

        // Mouse.current and Keyboard.current are null when no such device is present, so each is
        // checked before its buttons are read.
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            dismissInput = true;

        if (Keyboard.current != null)
        {
            if (Keyboard.current.spaceKey.wasPressedThisFrame || Keyboard.current.enterKey.wasPressedThisFrame)
                dismissInput = true;
        }

        if (dismissInput) Dismiss();
    }

    public void Dismiss()
    {
        // Guards against a second call. Dismiss checks only isActive, not canDismiss, so calling
        // it directly from a UI button closes the panel even before the delay ends.
        if (!isActive) return;
        isActive = false;

        if (warningPanel != null) warningPanel.SetActive(false);
        if (continueIndicator != null) continueIndicator.gameObject.SetActive(false);

        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }

        Debug.Log("Предупреждение о наушниках закрыто.");
    }

    IEnumerator EnableDismissAfterDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        canDismiss = true;

        if (continueIndicator != null)
        {
            continueIndicator.gameObject.SetActive(true);

            // плавное появление (fade-in), если возможно
            if (continueIndicatorGroup != null)
            {
                // Waits for the fade to finish before pulsing, so the two coroutines never write
                // the CanvasGroup alpha at the same time.
                yield return StartCoroutine(FadeInIndicator());
            }

            // запускаем непрерывную анимацию (пульсация)
            pulseCoroutine = StartCoroutine(PulseIndicator());
        }

        Debug.Log("Теперь можно закрыть предупреждение.");
    }

    IEnumerator FadeInIndicator()
    {
        float elapsed = 0f;
        continueIndicatorGroup.alpha = 0f;

        // With fadeInDuration at zero or below, the loop is skipped and the final assignment still
        // sets full opacity.
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            continueIndicatorGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / fadeInDuration);
            yield return null;
        }
        continueIndicatorGroup.alpha = 1f; // финальное значение
    }

    IEnumerator PulseIndicator()
    {
        if (continueIndicator == null)
            yield break;

        while (isActive)
        {
            // The sine of unscaled time moves between -1 and 1 and is remapped to 0..1 for both
            // lerps. With pulseSpeed 1.5, one cycle lasts about 4.2 s, and at the midpoint the
            // defaults give scale 1.0 and alpha 0.65.
            float pulse = Mathf.Sin(Time.unscaledTime * pulseSpeed);
            float scale = Mathf.Lerp(minScale, maxScale, (pulse + 1f) / 2f);
            float alpha = Mathf.Lerp(minAlpha, maxAlpha, (pulse + 1f) / 2f);

            continueIndicator.transform.localScale = Vector3.one * scale;
            // Alpha goes to the CanvasGroup when one is assigned; otherwise it is written straight
            // into the Image color.
            if (continueIndicatorGroup != null)
            {
                continueIndicatorGroup.alpha = alpha;
            }
            else
            {
                Color c = continueIndicator.color;
                c.a = alpha;
                continueIndicator.color = c;
            }

            yield return null;
        }

        continueIndicator.transform.localScale = Vector3.one;
        if (continueIndicatorGroup != null)
            continueIndicatorGroup.alpha = 1f;
        else
        {
            Color c = continueIndicator.color;
            c.a = 1f;
            continueIndicator.color = c;
        }
    }
}
