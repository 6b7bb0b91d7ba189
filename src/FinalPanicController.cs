/*
 * Plays a panic episode when StartFinalPanic is called. The player is frozen, the heartbeat and
 * camera shake start, the screen fades to black, the player is passed to a teleport to the kitchen
 * point, and the screen fades back in. After control returns, the sequence knocks, shows a
 * subtitle and switches off the listed effects, post-processing and the player's light. It then
 * turns on a light, the door lure and the final door trigger, and starts a fog change.
 * GameState.IsPanicking covers FinalPanicSequence up to the start of the fog change. isPanicActive
 * blocks new calls only until movement is handed back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FinalPanicController : MonoBehaviour
{
    [Header("Настройки эффектов")]
    [SerializeField] private float panicDuration = 5f;
    [SerializeField] private float shakeMagnitude = 0.25f;
    [SerializeField] private float shakeDuration = 3f;

    [Header("Ссылки на компоненты")]
    [SerializeField] private HeartbeatController heartbeat;
    [SerializeField] private CameraShake cameraShake;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Transform playerBody;

    [Header("Точка появления на кухне")]
    [SerializeField] private Transform kitchenRespawnPoint;

    [Header("UI затемнения")]
    [SerializeField] private Image vignetteImage;

    [Header("Финальный стук в дверь")]
    [SerializeField] private AudioClip knockSound;
    /// <summary>
    /// Waited only when knockSound is assigned; otherwise the subtitle and lighting changes follow
    /// at once.
    /// </summary>
    [SerializeField] private float knockDelay = 1.5f;
    [SerializeField] private float fadeOutDuration = 1.5f;
    [SerializeField] private float fadeInDuration = 1.5f;

    [Header("Маяк у двери")]
    [SerializeField] private GameObject audioLureFinalDoor;

    [Header("Триггер финальной двери")]
    [SerializeField] private GameObject finalDoorTrigger;

    [Header("Отключение эффектов при последнем стуке")]
    [SerializeField] private GameObject[] effectsToDisable;

    [Header("Субтитры финала")]
    [SerializeField] private string finalSubtitleText = "Реальность. Громкая. Настоящая. Она не прощает тишины.";
    [SerializeField] private float finalSubtitleDuration = 4f;

    [Header("Катарсис: освещение")]
    [SerializeField] private GameObject postProcessObject;
    [SerializeField] private GameObject lightToEnable;
    [SerializeField] private Light playerFootstepLight;

    [Header("Катарсис: изменение тумана")]
    [Tooltip("Изменять ли плотность тумана после катарсиса?")]
    [SerializeField] private bool changeFogDensity = true;
    /// <summary>
    /// RenderSettings.fogDensity affects only the exponential fog modes.
    /// </summary>
    [Tooltip("Новая плотность тумана (0.005 — почти прозрачно, 0.02 — как сейчас)")]
    [SerializeField, Range(0f, 0.1f)] private float newFogDensity = 0.005f;

    [Tooltip("Изменять ли цвет тумана после катарсиса?")]
    [SerializeField] private bool changeFogColor = true;
    [Tooltip("Новый цвет тумана (например, холодный серо-синий для рассвета)")]
    [SerializeField] private Color newFogColor = new Color(0.45f, 0.48f, 0.52f);

    [Tooltip("Длительность плавного изменения тумана")]
    [SerializeField] private float fogTransitionDuration = 2f;

    /// <summary>
    /// Re-entry guard. It is cleared once movement is re-enabled, before the knock and lighting
    /// changes.
    /// </summary>
    private bool isPanicActive = false;

    /// <summary>
    /// Calls made while a sequence is active are ignored.
    /// </summary>
    public void StartFinalPanic()
    {
        if (isPanicActive) return;
        isPanicActive = true;
        StartCoroutine(FinalPanicSequence());
    }

    private IEnumerator FinalPanicSequence()
    {
        GameState.IsPanicking = true;
        if (playerMovement != null)
            playerMovement.enabled = false;

        if (heartbeat != null)
            heartbeat.StartPanicHeartbeat(panicDuration, 0.15f);

        if (cameraShake != null)
            cameraShake.Shake(shakeDuration, shakeMagnitude);

        // Alpha is forced to 0 before the fade-out and the image's own RGB is kept. The fade then
        // runs from 0 to 1 over fadeOutDuration.
        if (vignetteImage != null)
        {
            Color c = vignetteImage.color;
            c.a = 0f;
            vignetteImage.color = c;
            float elapsed = 0f;
            while (elapsed < fadeOutDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / fadeOutDuration;
                c.a = Mathf.Lerp(0f, 1f, t);
                vignetteImage.color = c;
                yield return null;
            }
            c.a = 1f;
            vignetteImage.color = c;
        }

        // Holds the screen black for 1.5 s before the teleport call, so the change of position is
        // not seen.
        yield return new WaitForSeconds(1.5f);
        GameUtils.TeleportPlayer(playerBody, kitchenRespawnPoint);

        // Fades back from the current alpha, which is 1 after the fade-out above.
        if (vignetteImage != null)
        {
            Color c = vignetteImage.color;
            float elapsed = 0f;
            while (elapsed < fadeInDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / fadeInDuration;
                c.a = Mathf.Lerp(1f, 0f, t);
                vignetteImage.color = c;
                yield return null;
            }
            c.a = 0f;
            vignetteImage.color = c;
        }

        if (heartbeat != null)
            heartbeat.StopPanicHeartbeat();

        if (playerMovement != null)
            playerMovement.enabled = true;

        // From here on, a new StartFinalPanic call would start another sequence, even while the
        // rest of this one still runs.
        isPanicActive = false;

        if (knockSound != null)
        {
            yield return new WaitForSeconds(knockDelay);
            // Played at the player's position rather than at a door, with a fixed volume of 0.8.
            AudioSource.PlayClipAtPoint(knockSound, playerBody.position, 0.8f);
            Debug.Log("Стук в дверь!");
        }

        if (!string.IsNullOrEmpty(finalSubtitleText))
            SubtitleManager.ShowSubtitle(finalSubtitleText, finalSubtitleDuration);

        if (effectsToDisable != null)
        {
            foreach (GameObject effect in effectsToDisable)
            {
                if (effect != null)
                    effect.SetActive(false);
            }
        }

        if (postProcessObject != null)
        {
            postProcessObject.SetActive(false);
            Debug.Log("Постобработка выключена.");
        }

        if (playerFootstepLight != null)
        {
            playerFootstepLight.enabled = false;
            Debug.Log("Свет на игроке выключен.");
        }

        // The object is activated and its Light forced on at intensity 2, whatever was set in the
        // scene.
        if (lightToEnable != null)
        {
            lightToEnable.SetActive(true);
            Light lightComp = lightToEnable.GetComponent<Light>();
            if (lightComp != null)
            {
                lightComp.intensity = 2f;
                lightComp.enabled = true;
            }
            Debug.Log("Свет включён.");
        }

        if (audioLureFinalDoor != null)
        {
            audioLureFinalDoor.SetActive(true);
            Debug.Log("Маяк у двери включён.");
        }

        // The final door trigger object stays as the scene set it until this point.
        if (finalDoorTrigger != null)
        {
            finalDoorTrigger.SetActive(true);
            Debug.Log("Триггер финальной двери активирован.");
        }

        // === ИЗМЕНЕНИЕ ТУМАНА ПОСЛЕ КАТАРСИСА ===
        if (changeFogDensity || changeFogColor)
        {
            StartCoroutine(FadeFog());
        }

        GameState.IsPanicking = false;
        Debug.Log("Финальная паническая последовательность завершена.");
    }

    /// <summary>
    /// Start values are read at the moment of the call. Each enabled property is interpolated by
    /// elapsed / fogTransitionDuration. For example, with 2 s, density going from 0.02 to 0.005 is
    /// 0.0125 after 1 s. The target values are set exactly at the end.
    /// </summary>
    private IEnumerator FadeFog()
    {
        float startDensity = RenderSettings.fogDensity;
        Color startColor = RenderSettings.fogColor;
        float elapsed = 0f;

        while (elapsed < fogTransitionDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fogTransitionDuration;

            if (changeFogDensity)
                RenderSettings.fogDensity = Mathf.Lerp(startDensity, newFogDensity, t);

            if (changeFogColor)
                RenderSettings.fogColor = Color.Lerp(startColor, newFogColor, t);

            yield return null;
        }

        if (changeFogDensity)
            RenderSettings.fogDensity = newFogDensity;
        if (changeFogColor)
            RenderSettings.fogColor = newFogColor;

        Debug.Log($"Туман изменён: density {startDensity} → {newFogDensity}, цвет {startColor} → {newFogColor}");
    }
}
