/*
 * Runs a one-shot panic sequence. StartPanicSequence starts a coroutine that freezes the player
 * and starts the panic heartbeat, camera shake and a subtitle. It then fades a full-screen image
 * to opaque, teleports the player body to the kitchen point and fades back before restoring
 * control. GameState.IsPanicking stays true for the whole run, and GameState.HasCompletedNursery
 * is set at the end. Finally the ParentsRoomActivator is asked to switch the bedroom objects on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NurseryPanicController : MonoBehaviour
{
    [Header("Ссылки на компоненты")]
    [SerializeField] private HeartbeatController heartbeat;
    [SerializeField] private CameraShake cameraShake;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Transform playerBody;   // корневой объект игрока (Rigidbody)
    [Header("Точка появления на кухне")]
    [SerializeField] private Transform kitchenRespawnPoint;

    [Header("Настройки эффектов")]
    [SerializeField] private float panicDuration = 4f;
    [SerializeField] private float shakeMagnitude = 0.2f;
    [SerializeField] private float shakeDuration = 3f;

    [Header("UI затемнения")]
    [SerializeField] private Image vignetteImage;
    [SerializeField] private float fadeOutDuration = 1.5f;
    [SerializeField] private float fadeInDuration = 1.5f;

    [Header("Активатор спальни")]
    [SerializeField] private ParentsRoomActivator parentsRoomActivator;
    /// <summary>
    /// Set when a run starts and cleared near its end, so calls made during a run are ignored but a
    /// later call can run the sequence again.
    /// </summary>
    private bool isPanicActive;

    [Header("Субтитры паники")]
    [SerializeField] private string nurseryPanicSubtitle = "Комната растворяется. Я проваливаюсь в тишину.";
    [SerializeField] private float nurseryPanicSubtitleDuration = 3f;

    public void StartPanicSequence()
    {
        if (isPanicActive) return;
        isPanicActive = true;
        StartCoroutine(PanicSequence());
    }

    private IEnumerator PanicSequence()
    {
        // 1. Остановка игрока и блокировка управления
        GameState.IsPanicking = true;
        if (playerMovement != null) playerMovement.enabled = false;

        // 2. Запуск сердцебиения паники и тряски камеры одновременно
        if (heartbeat != null)
            heartbeat.StartPanicHeartbeat(panicDuration, 0.2f);
        if (cameraShake != null)
            cameraShake.Shake(shakeDuration, shakeMagnitude);

        // 3. Субтитры паники
        if (!string.IsNullOrEmpty(nurseryPanicSubtitle))
        {
            SubtitleManager.ShowSubtitle(nurseryPanicSubtitle, nurseryPanicSubtitleDuration);
        }

        // 4. Плавное затемнение
        float elapsed = 0f;

        if (vignetteImage != null)
        {
            Color color = vignetteImage.color;
            color.a = 0f;
            vignetteImage.color = color;

            // With fadeOutDuration 0 or less the loop is skipped and alpha jumps straight to 1
            // below.
            while (elapsed < fadeOutDuration)
            {
                elapsed += Time.deltaTime;
                // On the last frame t can pass 1, e.g. elapsed 1.52 over 1.5, but Mathf.Lerp
                // clamps t, so alpha stops at 1.
                float t = elapsed / fadeOutDuration;
                color.a = Mathf.Lerp(0f, 1f, t);
                vignetteImage.color = color;
                yield return null;
            }
            color.a = 1f;
            vignetteImage.color = color;
        }

        // This wait and both fades use scaled time, so they stall while Time.timeScale is 0, as
        // during pause.
        yield return new WaitForSeconds(1f); // пауза после полного затемнения

        // 5. Телепортация
        Debug.Log($"Телепорт: playerBody={playerBody != null}, kitchenRespawnPoint={kitchenRespawnPoint != null}");
        // Runs while the image is opaque, so the jump is hidden; the body and point are passed on
        // without a null check.
        GameUtils.TeleportPlayer(playerBody, kitchenRespawnPoint);

        // 6. Плавное возвращение экрана
        elapsed = 0f;
        if (vignetteImage != null)
        {
            // Reuses the colour the fade-out left at alpha 1, so this fade goes from opaque to
            // clear.
            Color color = vignetteImage.color;
            while (elapsed < fadeInDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / fadeInDuration;
                color.a = Mathf.Lerp(1f, 0f, t);
                vignetteImage.color = color;
                yield return null;
            }
            color.a = 0f;
            vignetteImage.color = color;
        }

        // 7. Остановить пульс паники
        if (heartbeat != null) heartbeat.StopPanicHeartbeat();

        // 8. Разблокировать управление
        if (playerMovement != null) playerMovement.enabled = true;

        // 9. Детская пройдена, спальня родителей становится доступной
        GameState.HasCompletedNursery = true;
        Debug.Log("Детская пройдена. Спальня родителей теперь доступна.");

        // 10. Сбросить флаг повторного вызова
        isPanicActive = false;
        Debug.Log("Паническая последовательность завершена. Игрок на кухне.");

        GameState.IsPanicking = false;

        // Runs after control returns and IsPanicking is cleared; an activator whose Start runs
        // later still shows the room, because it reads HasCompletedNursery.
        if (parentsRoomActivator != null)
        {
            parentsRoomActivator.SetParentsRoomActive(true);
        }
    }
}
