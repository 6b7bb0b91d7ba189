using UnityEngine;

/// <summary>
/// Вспомогательные методы игры (статический класс).
/// </summary>
public static class GameUtils
{
    /// <summary>
    /// Телепортирует игрока в точку привязки destination.
    /// Корректно работает с Rigidbody.
    /// </summary>
    /// <param name="playerBody">Transform игрока.</param>
    /// <param name="destination">Transform точки назначения.</param>
    public static void TeleportPlayer(Transform playerBody, Transform destination)
    {
        if (playerBody == null || destination == null)
        {
            Debug.LogError("TeleportPlayer: playerBody или destination = null!");
            return;
        }

        // With a Rigidbody the move goes through the body and its velocities are zeroed, so the
        // player does not carry old momentum into the new spot.
        Rigidbody rb = playerBody.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Если у игрока есть физика — используем её корректный перенос
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.position = destination.position;
            rb.rotation = destination.rotation;
        }
        else
        {
            playerBody.position = destination.position;
            playerBody.rotation = destination.rotation;
        }

        // Pushes the new pose into physics at once, so overlaps and raycasts this frame see the
        // player at the destination.
        Physics.SyncTransforms();
        Debug.Log($"Игрок телепортирован в {destination.name} ({destination.position})");
    }
}
