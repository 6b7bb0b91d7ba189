/*
 * Plays heartbeat clips that speed up the longer the player stays in darkness, as measured by a
 * FootstepLight on this object or a parent. While GameState reports a memory or dialogue, Update
 * holds the tempo at baseInterval. While panic mode is on, Update leaves the beat to
 * PanicHeartbeatRoutine. The public Start, Stop and Reset methods share panicMode, panicCoroutine
 * and the timing fields with Update.
 */
using UnityEngine;
using System.Collections;

public class HeartbeatController : MonoBehaviour
{
    [Header("Аудио")]
    [SerializeField] private AudioClip[] heartbeatClips;
    [SerializeField] private float baseInterval = 2f;
    [SerializeField] public float minInterval = 0.3f;
    [SerializeField] private float darkThreshold = 0.4f;
    [SerializeField] private float intensityPerSecond = 0.1f;

    public float currentInterval { get; private set; }

    private AudioSource audioSource;
    private float timeInDarkness;
    private float nextBeatTime;
    private FootstepLight footstepLight;

    // Паника
    private bool panicMode = false;
    private Coroutine panicCoroutine;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        footstepLight = GetComponentInParent<FootstepLight>();
        if (footstepLight == null)
            Debug.LogError("HeartbeatController: не найден FootstepLight на игроке!");

        currentInterval = baseInterval;
        // The first beat comes one full base interval after start, not immediately.
        nextBeatTime = Time.time + currentInterval;
    }

    void Update()
    {
        // если играет воспоминание или диалог — СБРАСЫВАЕМ сердцебиение
        if (GameState.IsInMemory || GameState.IsDialogueActive)
        {
            // timeInDarkness is left as it is here, so if the memory or dialogue ends while still
            // dark, the interval resumes from the darkness already accumulated.
            currentInterval = baseInterval;
            nextBeatTime = Time.time + currentInterval;
            return;
        }

        if (footstepLight == null) return;
        if (panicMode) return; // паникой управляет корутина

        if (footstepLight.currentIntensity < darkThreshold)
        {
            // Worked example with the defaults: after 10 s in darkness the interval is 2 - 10 *
            // 0.1 = 1 s, and it hits the 0.3 s floor after 17 s. The clamp also keeps it from
            // exceeding baseInterval.
            timeInDarkness += Time.deltaTime;
            float addition = timeInDarkness * intensityPerSecond;
            currentInterval = Mathf.Clamp(baseInterval - addition, minInterval, baseInterval);

            // nextBeatTime is fixed at the moment a beat plays, so a shrinking interval changes
            // the timing only from the following beat onward.
            if (Time.time >= nextBeatTime)
            {
                if (heartbeatClips.Length > 0)
                {
                    AudioClip clip = heartbeatClips[Random.Range(0, heartbeatClips.Length)];
                    audioSource.PlayOneShot(clip);
                }
                nextBeatTime = Time.time + currentInterval;
            }
        }
        else
        {
            // Any frame at or above darkThreshold clears the accumulated darkness, so the speed-up
            // starts from zero on the next dark stretch.
            timeInDarkness = 0f;
            currentInterval = baseInterval;
            nextBeatTime = Time.time + currentInterval;
        }
    }

    public void StartPanicHeartbeat(float duration, float finalInterval = 0.3f)
    {
        if (panicCoroutine != null)
            StopCoroutine(panicCoroutine);
        panicCoroutine = StartCoroutine(PanicHeartbeatRoutine(duration, finalInterval));
    }

    public void StopPanicHeartbeat()
    {
        if (panicCoroutine != null)
        {
            StopCoroutine(panicCoroutine);
            panicCoroutine = null;
        }
        panicMode = false;
        currentInterval = baseInterval;
        nextBeatTime = Time.time + currentInterval;
    }

    private IEnumerator PanicHeartbeatRoutine(float duration, float finalInterval)
    {
        panicMode = true;
        float elapsed = 0f;

        // стартовый интервал для паники
        float startInterval = 0.5f;
        // Kept in a local, so the panic tempo is never shown to outside readers of currentInterval.
        float panicInterval = startInterval;
        // The first panic beat plays on the routine's first frame. Each later beat waits the
        // current lerped interval, which moves from 0.5 s to finalInterval over duration; halfway
        // through a 4 s panic with finalInterval 0.3, the interval is 0.4 s.
        float nextBeat = Time.time;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // плавно уменьшаем интервал от startInterval до finalInterval
            float t = elapsed / duration;
            panicInterval = Mathf.Lerp(startInterval, finalInterval, t);

            if (Time.time >= nextBeat)
            {
                PlayHeartbeat();
                nextBeat = Time.time + panicInterval;
            }

            yield return null;
        }

        panicMode = false;
        panicCoroutine = null; // Корутина завершилась, ссылка больше не нужна
    }

    private void PlayHeartbeat()
    {
        if (heartbeatClips.Length == 0) return;
        AudioClip clip = heartbeatClips[Random.Range(0, heartbeatClips.Length)];
        audioSource.PlayOneShot(clip);
    }

    public void ResetHeartbeat()
    {
        currentInterval = baseInterval;
        nextBeatTime = Time.time + currentInterval;
        timeInDarkness = 0f;
        if (panicMode)
            StopPanicHeartbeat();
    }
}
