/*
 * Runs the game's closing sequence once, when the player enters this object's trigger. It freezes
 * movement and the heartbeat, fades the screen to black, and shows a dialogue over its own
 * background. It then plays one of two epilogues, chosen by whether every collectible was
 * gathered, saves completion data to PlayerPrefs and loads the credits scene. FinalSequence sets
 * the order and starts FadeImage, WaitForInput and the epilogue coroutines as children, waiting on
 * them. WaitForInput starts PulseIndicator and stops it through the stored pulseCoroutine handle.
 * GameState.IsDialogueActive stays true from the start of the sequence until the completion data
 * has been saved.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class FinalDoorInteraction : MonoBehaviour
{
    [Header("Звуки")]
    [SerializeField] private AudioClip doorOpenSound;
    [SerializeField] private AudioClip penScratchSound;
    [SerializeField] private float penScratchVolume = 0.7f;

    [Header("UI (Затемнение)")]
    [Tooltip("Чёрный экран, который перекрывает 3D-сцену. Должен быть позади фонов диалога и эпилога.")]
    [SerializeField] private Image vignetteImage;

    [Header("Фон диалога")]
    [Tooltip("Картинка фона для диалога (должна быть ПОВЕРХ vignetteImage)")]
    [SerializeField] private Image dialogueBackgroundImage;

    [Header("Эпилог (Панель)")]
    [SerializeField] private GameObject epiloguePanel;
    [SerializeField] private TextMeshProUGUI epilogueText;
    [Tooltip("Картинка фона для эпилога (должна быть ПОВЕРХ vignetteImage)")]
    [SerializeField] private Image epilogueBackgroundImage;

    [Header("Стандартный эпилог")]
    [SerializeField] private AudioClip lullabySound;
    [Range(0f, 1f)]
    [SerializeField] private float standardEpilogueVolume = 0.5f;
    [TextArea(5, 10)]
    [SerializeField] private string standardEpilogueText = "Следователь ушёл...";
    [SerializeField] private Sprite standardEpilogueSprite;

    [Header("Расширенный эпилог (100% сбор)")]
    [SerializeField] private AudioClip extendedEpiloguePart1Audio;
    [Range(0f, 1f)]
    [SerializeField] private float epiloguePart1Volume = 0.5f;
    [TextArea(5, 10)]
    [SerializeField] private string extendedEpiloguePart1Text = "Следователь ушёл. Тишина больше не душила...";
    [SerializeField] private Sprite extendedEpiloguePart1Sprite;

    [SerializeField] private AudioClip extendedEpiloguePart2Audio;
    [Range(0f, 1f)]
    [SerializeField] private float epiloguePart2Volume = 0.5f;
    [TextArea(5, 10)]
    [SerializeField] private string extendedEpiloguePart2Text = "Солнце пробилось сквозь копоть...";
    [SerializeField] private Sprite extendedEpiloguePart2Sprite;

    [Header("Индикатор продолжения")]
    [SerializeField] private GameObject continueIndicator;
    [SerializeField] private CanvasGroup continueIndicatorGroup;

    [Header("Настройки пульсации индикатора")]
    [SerializeField] private float pulseSpeed = 1.5f;
    [SerializeField] private float minScale = 0.8f;
    [SerializeField] private float maxScale = 1.2f;
    [SerializeField] private float minAlpha = 0.3f;
    [SerializeField] private float maxAlpha = 1f;

    [Header("Ссылки на объекты")]
    [SerializeField] private GameObject audioLureFinalDoor;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private HeartbeatController heartbeat;

    [Header("Диалоговая система")]
    [SerializeField] private DialogueSystem dialogueSystem;
    /// <summary>
    /// Passed as a whole to StartDialogue. An empty array skips the dialogue step entirely.
    /// </summary>
    [SerializeField] private string[] dialogueMessages;

    [Header("Настройки переходов")]
    [SerializeField] private float fadeDuration = 1.5f;
    /// <summary>
    /// Waited after the dialogue ends and before the dialogue background fades out. The wait also
    /// happens when no dialogue ran.
    /// </summary>
    [SerializeField] private float lullabyDelay = 1f;

    /// <summary>
    /// Latch that lets only the first player entry start FinalSequence. It is never reset, so the
    /// sequence runs at most once for this component.
    /// </summary>
    private bool triggered = false;
    private Coroutine pulseCoroutine;

    /// <summary>
    /// The backgrounds are hidden by zero alpha rather than by deactivation, so later fades start
    /// from invisible. The vignette object is switched on so that its alpha alone decides how dark
    /// the screen is.
    /// </summary>
    void Start()
    {
        if (dialogueBackgroundImage != null)
            dialogueBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
        if (epilogueBackgroundImage != null)
            epilogueBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
        if (epiloguePanel != null)
            epiloguePanel.SetActive(false);
        if (vignetteImage != null)
            vignetteImage.gameObject.SetActive(true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (triggered) return;

        triggered = true;
        StartCoroutine(FinalSequence());
    }

    /// <summary>
    /// Public, so it can be called from outside this class. It plays at the main camera's position
    /// so the sound is heard at full volume, and it does nothing if no clip is assigned.
    /// </summary>
    public void PlayPenScratch()
    {
        if (penScratchSound != null)
            AudioSource.PlayClipAtPoint(penScratchSound, Camera.main.transform.position, penScratchVolume);
    }

    private IEnumerator FinalSequence()
    {
        GameState.IsDialogueActive = true;

        if (playerMovement != null) playerMovement.enabled = false;

        // Besides StopPanicHeartbeat, the component is disabled and the AudioSource on its
        // GameObject is stopped, so no heartbeat audio runs into the ending.
        if (heartbeat != null)
        {
            heartbeat.StopPanicHeartbeat();
            heartbeat.enabled = false;
            AudioSource hbAudio = heartbeat.GetComponent<AudioSource>();
            if (hbAudio != null) hbAudio.Stop();
        }

        if (audioLureFinalDoor != null) audioLureFinalDoor.SetActive(false);
        if (doorOpenSound != null)
            AudioSource.PlayClipAtPoint(doorOpenSound, transform.position, 0.8f);

        // Waited in full, so the 3D scene is hidden before any background appears on top of it.
        yield return StartCoroutine(FadeImage(vignetteImage, 0f, 1f, fadeDuration));

        if (dialogueBackgroundImage != null)
        {
            dialogueBackgroundImage.gameObject.SetActive(true);
            dialogueBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
            yield return StartCoroutine(FadeImage(dialogueBackgroundImage, 0f, 1f, fadeDuration));
        }

        // StartDialogue is called once. The loop then polls the system every frame and continues
        // only when it reports the dialogue as finished.
        if (dialogueSystem != null && dialogueMessages.Length > 0)
        {
            dialogueSystem.StartDialogue(dialogueMessages);
            while (dialogueSystem.IsDialogueActive)
                yield return null;
        }

        yield return new WaitForSeconds(lullabyDelay);

        if (dialogueBackgroundImage != null)
        {
            yield return StartCoroutine(FadeImage(dialogueBackgroundImage, 1f, 0f, fadeDuration));
            dialogueBackgroundImage.gameObject.SetActive(false);
        }

        // Without a CollectibleManager instance, the standard epilogue is chosen.
        if (CollectibleManager.Instance != null && CollectibleManager.Instance.AllCollected)
        {
            yield return StartCoroutine(PlayExtendedEpilogue());
        }
        else
        {
            yield return StartCoroutine(PlayStandardEpilogue());
        }

        // When no manager exists, the two count keys are not written and keep whatever values
        // PlayerPrefs already held.
        PlayerPrefs.SetInt("GameCompleted", 1);
        if (CollectibleManager.Instance != null)
        {
            PlayerPrefs.SetInt("CollectedOrigamiCount", CollectibleManager.Instance.CollectedCount);
            PlayerPrefs.SetInt("TotalOrigamiCount", CollectibleManager.Instance.TotalCount);
        }
        PlayerPrefs.Save();

        GameState.IsDialogueActive = false;

        // Fades the panel through its CanvasGroup when it has one, otherwise hides it at once.
        // Mathf.Lerp clamps t, so a final frame that overshoots fadeDuration still gives alpha 0.
        if (epiloguePanel != null)
        {
            CanvasGroup epilogueCg = epiloguePanel.GetComponent<CanvasGroup>();
            if (epilogueCg != null)
            {
                float elapsed = 0f;
                while (elapsed < fadeDuration)
                {
                    elapsed += Time.deltaTime;
                    epilogueCg.alpha = Mathf.Lerp(1f, 0f, elapsed / fadeDuration);
                    yield return null;
                }
                epilogueCg.alpha = 0f;
            }
            else
            {
                epiloguePanel.SetActive(false);
            }
        }

        // The colour is set to opaque black, not just its alpha, so the screen stays black through
        // the 1.5 s pause before the scene loads.
        if (vignetteImage != null)
            vignetteImage.color = new Color(0f, 0f, 0f, 1f);

        yield return new WaitForSeconds(1.5f);
        SceneManager.LoadScene("CreditsScene");
    }

    /// <summary>
    /// The background fade is started without waiting, so it runs alongside the lullaby. This
    /// epilogue lasts as long as the clip, or 5 s without one, and does not wait for player input.
    /// </summary>
    private IEnumerator PlayStandardEpilogue()
    {
        if (epiloguePanel != null) epiloguePanel.SetActive(true);
        if (epilogueText != null) epilogueText.text = standardEpilogueText;

        if (epilogueBackgroundImage != null)
        {
            epilogueBackgroundImage.sprite = standardEpilogueSprite;
            StartCoroutine(FadeImage(epilogueBackgroundImage, 0f, 1f, fadeDuration));
        }

        if (lullabySound != null)
        {
            AudioSource.PlayClipAtPoint(lullabySound, Camera.main.transform.position, standardEpilogueVolume);
            yield return new WaitForSeconds(lullabySound.length);
        }
        else
        {
            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// Shows two pages. Each page waits for its audio (or 5 s) and then for a key or click. The
    /// background fades out over 0.8 s, text and sprite are swapped while it is invisible, and it
    /// fades back in over 0.8 s.
    /// </summary>
    private IEnumerator PlayExtendedEpilogue()
    {
        if (epiloguePanel != null) epiloguePanel.SetActive(true);
        if (epilogueText != null) epilogueText.text = extendedEpiloguePart1Text;

        if (epilogueBackgroundImage != null)
        {
            epilogueBackgroundImage.sprite = extendedEpiloguePart1Sprite;
            epilogueBackgroundImage.color = new Color(1f, 1f, 1f, 0f);
            StartCoroutine(FadeImage(epilogueBackgroundImage, 0f, 1f, fadeDuration));
        }

        if (extendedEpiloguePart1Audio != null)
        {
            AudioSource.PlayClipAtPoint(extendedEpiloguePart1Audio, Camera.main.transform.position, epiloguePart1Volume);
            yield return new WaitForSeconds(extendedEpiloguePart1Audio.length);
        }
        else
        {
            yield return new WaitForSeconds(5f);
        }

        yield return StartCoroutine(WaitForInput());

        if (epilogueBackgroundImage != null)
            yield return StartCoroutine(FadeImage(epilogueBackgroundImage, 1f, 0f, 0.8f));
        // Only the background fades; the text is replaced instantly, between the fade-out and the
        // fade-in.
        if (epilogueText != null) epilogueText.text = extendedEpiloguePart2Text;
        if (epilogueBackgroundImage != null)
        {
            epilogueBackgroundImage.sprite = extendedEpiloguePart2Sprite;
            yield return StartCoroutine(FadeImage(epilogueBackgroundImage, 0f, 1f, 0.8f));
        }

        if (extendedEpiloguePart2Audio != null)
        {
            AudioSource.PlayClipAtPoint(extendedEpiloguePart2Audio, Camera.main.transform.position, epiloguePart2Volume);
            yield return new WaitForSeconds(extendedEpiloguePart2Audio.length);
        }
        else
        {
            yield return new WaitForSeconds(5f);
        }

        yield return StartCoroutine(WaitForInput());
    }

    /// <summary>
    /// Polls each frame for a left click, Space or E through the Input System. wasPressedThisFrame
    /// is true only on the frame a button goes down, so a button already held when the wait starts
    /// does not count.
    /// </summary>
    private IEnumerator WaitForInput()
    {
        if (continueIndicator != null)
            continueIndicator.SetActive(true);
        if (continueIndicatorGroup != null)
            pulseCoroutine = StartCoroutine(PulseIndicator());

        bool pressed = false;
        while (!pressed)
        {
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                pressed = true;
            if (Keyboard.current != null)
            {
                if (Keyboard.current.spaceKey.wasPressedThisFrame || Keyboard.current.eKey.wasPressedThisFrame)
                    pressed = true;
            }
            yield return null;
        }

        // The pulse is stopped and alpha and scale are reset to 1, so the indicator shows at
        // neutral size the next time.
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }

        if (continueIndicator != null)
            continueIndicator.SetActive(false);
        if (continueIndicatorGroup != null)
        {
            continueIndicatorGroup.alpha = 1f;
            continueIndicator.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Loops forever and ends only through StopCoroutine in WaitForInput. Unscaled time keeps it
    /// pulsing even when Time.timeScale is 0. (pulse + 1) / 2 maps the sine into 0..1: pulse 0
    /// gives scale 1.0 and alpha 0.65 with the default ranges.
    /// </summary>
    private IEnumerator PulseIndicator()
    {
        if (continueIndicator == null) yield break;

        while (true)
        {
            float pulse = Mathf.Sin(Time.unscaledTime * pulseSpeed);
            float scale = Mathf.Lerp(minScale, maxScale, (pulse + 1f) / 2f);
            continueIndicator.transform.localScale = Vector3.one * scale;

            if (continueIndicatorGroup != null)
            {
                float alpha = Mathf.Lerp(minAlpha, maxAlpha, (pulse + 1f) / 2f);
                continueIndicatorGroup.alpha = alpha;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Changes only alpha and keeps the image's RGB. The start alpha is applied before the first
    /// frame. A zero or negative duration skips the loop and jumps to the end alpha. A null image
    /// ends at once, so a caller waiting on it goes straight to its next step.
    /// </summary>
    private IEnumerator FadeImage(Image img, float startAlpha, float endAlpha, float duration)
    {
        if (img == null) yield break;

        Color c = img.color;
        c.a = startAlpha;
        img.color = c;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            c.a = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
            img.color = c;
            yield return null;
        }
        c.a = endAlpha;
        img.color = c;
    }
}
