/*
 * Spawns a ghost when the player enters the trigger and removes it once the player gets close or
 * looks at it. SpawnGhost plays a sound, optionally shakes the camera, instantiates the ghost and
 * starts CheckGhostVisibility. That coroutine tests distance and view angle each frame and calls
 * DestroyGhost on the first match. DestroyGhost plays a sound and a particle copy at the ghost
 * before destroying it. The player and camera transforms are looked up once in Start.
 */
using System.Collections;
using UnityEngine;

public class RoomGhostTrigger : MonoBehaviour
{
    [Header("Призрак")]
    [SerializeField] private GameObject ghostPrefab;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private ParticleSystem disappearEffect;

    [Header("Исчезновение")]
    [SerializeField] private float disappearDistance = 2.5f;
    [SerializeField] private float lookAngle = 30f;
    [SerializeField] private float lookDistance = 5f;

    [Header("Звуки")]
    [SerializeField] private AudioClip spawnSound;
    [SerializeField] private AudioClip disappearSound;
    [SerializeField] private float soundVolume = 0.6f;

    [SerializeField] private CameraShake cameraShake;
    [Header("Тряска камеры при появлении")]
    [SerializeField] private bool enableShake = true;
    [SerializeField] private float shakeDuration = 0.4f;
    [SerializeField] private float shakeMagnitude = 0.05f;

    [Header("Настройки")]
    [SerializeField] private bool oneTime = true;

    private GameObject currentGhost;
    private bool triggered;
    private bool ghostActive;
    private Transform playerCamera;
    private Transform playerTransform;

    private void Start()
    {
        playerCamera = Camera.main.transform;
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
            playerTransform = playerObj.transform;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // With oneTime off, each entry spawns a ghost, unless the last one is still there.
        if (triggered && oneTime) return;
        if (currentGhost != null) return;
        // Set even if SpawnGhost returns early for a missing prefab or spawn point, so with
        // oneTime on, the trigger is used up.
        triggered = true;
        SpawnGhost();
    }

    private void SpawnGhost()
    {
        if (ghostPrefab == null || spawnPoint == null)
        {
            return;
        }

        if (spawnSound != null)
            AudioSource.PlayClipAtPoint(spawnSound, spawnPoint.position, soundVolume);

        // Тряска при появлении призрака (из-за угла)
        if (enableShake && cameraShake != null)
            cameraShake.Shake(shakeDuration, shakeMagnitude);

        currentGhost = Instantiate(ghostPrefab, spawnPoint.position, spawnPoint.rotation);
        ghostActive = true;
        StartCoroutine(CheckGhostVisibility());
    }

    private IEnumerator CheckGhostVisibility()
    {
        // Also ends if the ghost is destroyed elsewhere, since a destroyed object compares equal
        // to null.
        while (ghostActive && currentGhost != null)
        {
            if (playerTransform == null || playerCamera == null)
            {
                yield return null;
                continue;
            }

            float distance = Vector3.Distance(currentGhost.transform.position, playerTransform.position);
            // The direction starts at the player's body, while the angle uses the camera's facing.
            Vector3 dirToGhost = currentGhost.transform.position - playerTransform.position;
            float angle = Vector3.Angle(playerCamera.forward, dirToGhost);

            bool tooClose = distance < disappearDistance;
            // With defaults, a ghost 4 m away and 20 degrees off view vanishes; at 6 m it stays
            // however it is viewed; inside 2.5 m it vanishes at any angle.
            bool lookingAtGhost = distance <= lookDistance && angle < lookAngle;

            if (tooClose || lookingAtGhost)
            {
                DestroyGhost();
                break;
            }

            yield return null;
        }
    }

    private void DestroyGhost()
    {
        if (currentGhost != null)
        {
            if (disappearSound != null)
                AudioSource.PlayClipAtPoint(disappearSound, currentGhost.transform.position, soundVolume);

            if (disappearEffect != null)
            {
                ParticleSystem effect = Instantiate(disappearEffect, currentGhost.transform.position, Quaternion.identity);
                effect.Play();
                // The copy is destroyed after main.duration seconds.
                Destroy(effect.gameObject, effect.main.duration);
            }

            Destroy(currentGhost);
            ghostActive = false;
        }
    }
}
