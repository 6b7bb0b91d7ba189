/*
 * Plays a credits scene, then moves on to another scene. Start makes every line that has a
 * CanvasGroup invisible, covers the screen with an opaque fade image and starts
 * StartCreditsSequence. That coroutine fades the image out over fadeFromBlackDuration and then
 * starts PlayCredits, which fades each line in turn; when keepPreviousLines is off, it also fades
 * out the line before it. canSkipNow and the skip indicator turn on only after the last line, so
 * Update ignores input until then. After that, a click or Space, Enter or Escape calls GoToMenu,
 * which loads nextSceneName. All waits and fades use unscaled time, so the sequence still runs
 * when Time.timeScale is zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class CreditsController : MonoBehaviour
{
    [Header("Настройки титров")]
    [SerializeField]
    private CreditLine[] credits;
    
    [SerializeField]
    private bool keepPreviousLines = true;
    
    [SerializeField]
    private float startDelay = 1f;
    
    [SerializeField]
    private float fadeFromBlackDuration = 2f;
    
    [Header("Финальный переход")]
    [SerializeField]
    private string nextSceneName = "MainMenuScene";
    
    [Header("Переход из игры")]
    [SerializeField]
    private Image fadeImage;
    
    [Tooltip("Объект с текстом 'Нажмите пробел'")]
    [SerializeField]
    private GameObject skipIndicator;
    
    [System.Serializable]
    public class CreditLine
    {
        public GameObject lineObject;
        /// <summary>
        /// One line takes delayBefore + fadeInDuration + holdTime; with these defaults that is 0.5
        /// + 0.8 + 1.5 = 2.8 s.
        /// </summary>
        public float delayBefore = 0.5f;
        public float fadeInDuration = 0.8f;
        public float holdTime = 1.5f;
    }
    
    private bool isPlaying;
    private bool canSkipNow;
    /// <summary>
    /// Latches the first accepted skip, so a press on a later frame, before the scene has unloaded,
    /// cannot call GoToMenu again.
    /// </summary>
    private bool isSkipped;
    
    void Start()
    {
        if (skipIndicator != null)
            skipIndicator.SetActive(false);
            
        foreach (var line in credits)
        {
            if (line.lineObject != null)
            {
                CanvasGroup cg = line.lineObject.GetComponent<CanvasGroup>();
                // Only lines with a CanvasGroup are made transparent and activated; the others
                // keep whatever state the scene gave them.
                if (cg != null)
                {
                    cg.alpha = 0;
                    line.lineObject.SetActive(true);
                }
            }
        }
        
        if (fadeImage != null)
        {
            fadeImage.color = new Color(0, 0, 0, 1);
            fadeImage.gameObject.SetActive(true);
        }
        
        StartCoroutine(StartCreditsSequence());
    }
    
    IEnumerator StartCreditsSequence()
    {
        yield return new WaitForSecondsRealtime(1f);
        
        if (fadeImage != null)
        {
            float elapsed = 0f;
            Color c = fadeImage.color;
            while (elapsed < fadeFromBlackDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                // Example: with a 2 s fade, elapsed 0.5 gives alpha 0.75. The last frame can
                // overshoot the duration, so alpha is set to exactly 0 after the loop.
                c.a = Mathf.Lerp(1, 0, elapsed / fadeFromBlackDuration);
                fadeImage.color = c;
                yield return null;
            }
            c.a = 0;
            fadeImage.color = c;
            fadeImage.gameObject.SetActive(false);
        }
        
        StartCoroutine(PlayCredits());
    }
    
    void Update()
    {
        // No skipping while the credits are still playing, and nothing more once a skip is taken.
        if (!canSkipNow || isSkipped) return;
        
        bool skipPressed = false;
        
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            skipPressed = true;
            
        if (Keyboard.current != null)
        {
            if (Keyboard.current.spaceKey.wasPressedThisFrame || 
                Keyboard.current.enterKey.wasPressedThisFrame ||
                Keyboard.current.escapeKey.wasPressedThisFrame)
                skipPressed = true;
        }
        
        if (skipPressed)
        {
            isSkipped = true;
            GoToMenu();
        }
    }
    
    IEnumerator PlayCredits()
    {
        isPlaying = true;
        yield return new WaitForSecondsRealtime(startDelay);
        
        CanvasGroup lastPlayed = null;
        for (int i = 0; i < credits.Length; i++)
        {
            CreditLine line = credits[i];
            if (line.lineObject == null) continue;
            
            CanvasGroup cg = line.lineObject.GetComponent<CanvasGroup>();
            if (cg == null) continue;
            
            yield return new WaitForSecondsRealtime(line.delayBefore);
            
            float elapsed = 0;
            while (elapsed < line.fadeInDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                cg.alpha = Mathf.Lerp(0, 1, elapsed / line.fadeInDuration);
                yield return null;
            }
            cg.alpha = 1;
            
            yield return new WaitForSecondsRealtime(line.holdTime);
            
            if (!keepPreviousLines && i > 0)
            {
                // The last line that was played; skipped slots and lines are passed over.
                if (lastPlayed != null)
                    StartCoroutine(FadeOut(lastPlayed, 0.5f));
            }
            lastPlayed = cg;
        }
        
        isPlaying = false;
        
        canSkipNow = true;
        
        if (skipIndicator != null)
            skipIndicator.SetActive(true);
    }
    
    IEnumerator FadeOut(CanvasGroup cg, float duration)
    {
        float elapsed = 0;
        // Fades from the current alpha, not from 1, so a partly faded group does not jump.
        float startAlpha = cg.alpha;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            cg.alpha = Mathf.Lerp(startAlpha, 0, elapsed / duration);
            yield return null;
        }
        cg.alpha = 0;
    }
    
    public void GoToMenu()
    {
        // The flags are cleared before the load so Update stops accepting skips on the remaining
        // frame.
        isPlaying = false;
        canSkipNow = false;
        SceneManager.LoadScene(nextSceneName);
    }
}
