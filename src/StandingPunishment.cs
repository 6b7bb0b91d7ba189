/*
 * Punishes the player for standing still while the heartbeat is at its fastest. Update checks the
 * heartbeat interval and the speed of the body's Rigidbody every frame, and when both conditions
 * hold it starts PunishSequence. The sequence shows a random phrase through SubtitleManager,
 * darkens a vignette, moves the body to the start point, resets the heartbeat and then fades the
 * vignette out again. isPunishing and lastPunishTime are shared between the two methods: they
 * allow only one sequence at a time and keep sequences at least teleportCooldown seconds apart.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class StandingPunishment : MonoBehaviour
{
    [Header("Настройки")]
    [SerializeField] private float teleportCooldown = 60f;
    [Header("Фразы (голос в голове)")]
    [SerializeField] private string[] panicPhrases;

    [Header("Точка телепорта (начало игры)")]
    [SerializeField] private Transform startPoint;

    [Header("Ссылки на компоненты")]
    [SerializeField] private HeartbeatController heartbeat;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Transform playerBody;
    [SerializeField] private Image vignetteImage;

    private bool isPunishing = false;
    /// <summary>
    /// Starts at -100 so the cooldown check already passes at game start. With the default 60 s
    /// cooldown, Time.time 0 gives 0 - (-100) = 100, which is not below 60.
    /// </summary>
    private float lastPunishTime = -100f;
    private Rigidbody playerRb;

    void Start()
    {
        // The Rigidbody is looked up once. If the body has none, playerRb stays null and Update
        // never punishes.
        if (playerBody != null)
            playerRb = playerBody.GetComponent<Rigidbody>();
    }

    void Update()
    {
        // Блокировка во время других активностей
        if (GameState.IsInMemory) return;
        if (GameState.IsDialogueActive) return;
        if (GameState.IsPanicking) return;
        if (playerMovement != null && !playerMovement.enabled) return;

        // Ещё не прошло достаточно времени со штрафа
        if (isPunishing) return;
        // The cooldown is measured from the start of the previous sequence, because lastPunishTime
        // is set when a sequence begins, not when it ends.
        if (Time.time - lastPunishTime < teleportCooldown) return;

        // Проверяем состояние
        if (heartbeat == null || playerRb == null) return;

        // Пульсация на максимуме (minInterval) — сердце бьётся часто
        if (heartbeat.currentInterval <= heartbeat.minInterval)
        {
            // И скорость нулевая — стоит на месте
            if (playerRb.linearVelocity.magnitude < 0.2f)
            {
                StartCoroutine(PunishSequence());
            }
        }
    }

    IEnumerator PunishSequence()
    {
        // Set before the first yield, so Update returns early on the following frames instead of
        // starting a second sequence.
        isPunishing = true;
        lastPunishTime = Time.time;

        // Выдаём фразу (через субтитры — так она "в голове")
        if (panicPhrases.Length > 0)
        {
            string phrase = panicPhrases[Random.Range(0, panicPhrases.Length)];
            SubtitleManager.ShowSubtitle(phrase, 2.5f);
        }

        // Затемнение виньетки
        if (vignetteImage != null)
        {
            Color c = vignetteImage.color;
            float fadeInTime = 1f;
            float elapsed = 0f;
            while (elapsed < fadeInTime)
            {
                elapsed += Time.deltaTime;
                c.a = Mathf.Lerp(0f, 0.8f, elapsed);
                vignetteImage.color = c;
                yield return null;
            }
        }

        // Телепортация
        if (playerBody != null && startPoint != null)
        {
            // The move happens after the fade-in loop has finished, so it takes place while the
            // vignette is at its darkest alpha of 0.8.
            playerBody.position = startPoint.position;
            playerBody.rotation = startPoint.rotation;
            if (playerRb != null)
                playerRb.linearVelocity = Vector3.zero;
        }

        // Сброс пульса
        if (heartbeat != null)
        {
            heartbeat.ResetHeartbeat();
        }

        // Осветление виньетки
        if (vignetteImage != null)
        {
            Color c = vignetteImage.color;
            float fadeOutTime = 1.5f;
            float elapsed = 0f;
            while (elapsed < fadeOutTime)
            {
                elapsed += Time.deltaTime;
                c.a = Mathf.Lerp(0.8f, 0f, elapsed / fadeOutTime);
                vignetteImage.color = c;
                yield return null;
            }
            // Ensures the vignette ends fully transparent once the loop exits.
            c.a = 0f;
            vignetteImage.color = c;
        }

        // Cleared only at the very end, roughly 2.5 s after the start when both fades run, so
        // Update stays blocked for the whole sequence.
        isPunishing = false;
        Debug.Log("Наказание: телепорт в начало.");
    }
}
