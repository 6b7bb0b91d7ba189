/*
 * Plays a one-time memory sequence when the player stands still inside this object's trigger. It
 * hides some objects, plays a sound at this position, shows subtitles, flashes a light and
 * switches objects on with delays. When the sound ends, it hides more objects and raises
 * OnMemoryEnd. GameState.IsInMemory is set for the whole sequence and cleared a little after the
 * end; HeartbeatController reads it to hold its heartbeat at base tempo.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class MemoryFlashback : MonoBehaviour
{
    [Header("Аудио")]
    [SerializeField] private AudioClip memorySound;
    [SerializeField][Range(0, 1)] private float memoryVolume = 0.7f;

    [Header("Визуал (свет)")]
    [SerializeField] private Light childLight;
    [SerializeField] private float childLightDelay = 0f;
    [SerializeField] private float flashDuration = 3f;

    [Header("Субтитры")]
    [SerializeField] private string[] subtitleLines;
    [SerializeField] private float[] lineDurations;

    [Header("Отключение объектов ДО воспоминания")]
    [SerializeField] private GameObject[] objectsToDeactivate;

    [Header("Включение объектов ПОСЛЕ начала воспоминания (с задержкой)")]
    [SerializeField] private GameObject[] objectsToActivate;
    [SerializeField] private float[] activationDelays;

    [Header("Отключение объектов ПОСЛЕ окончания звука")]
    [SerializeField] private GameObject[] objectsToDeactivateOnEnd;

    [Header("Событие по окончании звука")]
    public UnityEvent OnMemoryEnd;

    private bool triggered = false;

    void OnTriggerStay(Collider other)
    {
        if (triggered) return;
        if (!other.CompareTag("Player")) return;

        // The player must have a Rigidbody moving slower than 0.1 m/s. OnTriggerStay keeps firing
        // while a moving player is inside, so the sequence starts as soon as they stop.
        Rigidbody rb = other.GetComponent<Rigidbody>();
        if (rb != null)
        {
            if (rb.linearVelocity.magnitude < 0.1f)
            {
                GameState.IsInMemory = true;

                // Once set, later OnTriggerStay calls return at once, and nothing clears it, so
                // the sequence runs only once for this object.
                triggered = true;

                // Отключаем ДО воспоминания
                foreach (GameObject obj in objectsToDeactivate)
                {
                    if (obj != null) obj.SetActive(false);
                }

                // Звук воспоминания
                if (memorySound != null)
                    AudioSource.PlayClipAtPoint(memorySound, transform.position, memoryVolume);

                // Субтитры
                StartCoroutine(ShowSequentialSubtitles());

                // Свет
                if (childLight != null)
                {
                    if (childLightDelay > 0)
                        Invoke(nameof(EnableChildLight), childLightDelay);
                    else
                        EnableChildLight();
                }

                // Активируем объекты с задержками
                StartCoroutine(ActivateObjectsWithDelay());

                // Событие по окончании звука
                if (memorySound != null)
                    Invoke(nameof(TriggerEndEvent), memorySound.length);
                else
                    TriggerEndEvent();
            }
        }
    }

    void EnableChildLight()
    {
        if (childLight != null)
        {
            // The light is switched on at intensity 2 and switched back off flashDuration seconds
            // later by TurnOffChildLight.
            childLight.intensity = 2f;
            childLight.enabled = true;
            Invoke(nameof(TurnOffChildLight), flashDuration);
        }
    }

    IEnumerator ActivateObjectsWithDelay()
    {
        for (int i = 0; i < objectsToActivate.Length; i++)
        {
            // Delays are waited one after another, so {1, 2} switches the first object on at 1 s
            // and the second at 3 s. An object with no delay entry is switched on in the same
            // frame as the one before it.
            float delay = (i < activationDelays.Length) ? activationDelays[i] : 0f;
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            if (objectsToActivate[i] != null)
                objectsToActivate[i].SetActive(true);
        }
    }

    IEnumerator ShowSequentialSubtitles()
    {
        for (int i = 0; i < subtitleLines.Length && i < lineDurations.Length; i++)
        {
            SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i]);
            yield return new WaitForSeconds(lineDurations[i]);
        }
    }

    void TurnOffChildLight()
    {
        if (childLight != null)
        {
            childLight.intensity = 0f;
            childLight.enabled = false;
        }
    }

    void TriggerEndEvent()
    {
        // Отключаем объекты при окончании звука
        foreach (GameObject obj in objectsToDeactivateOnEnd)
        {
            if (obj != null) obj.SetActive(false);
        }

        // Вычисляем максимальную задержку из всех активаций
        float maxActivationDelay = 0f;
        if (activationDelays != null)
        {
            foreach (float d in activationDelays)
                if (d > maxActivationDelay) maxActivationDelay = d;
        }

        // Стандартная задержка перед сбросом флага
        float defaultDelay = 0.5f;
        // The flag is held for the largest single delay plus 0.5 s: with delays {1, 2.5}, it
        // clears 3 s after the sound ends.
        float totalDelay = maxActivationDelay + defaultDelay;

        Invoke(nameof(ClearMemoryFlag), totalDelay);

        // Вызываем событие, если назначено
        OnMemoryEnd?.Invoke();
    }

    private void ClearMemoryFlag()
    {
        GameState.IsInMemory = false;
    }
}
