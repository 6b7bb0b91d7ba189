/*
 * Runs a one-time panic scene when the player stands still inside this trigger. OnTriggerStay
 * starts PanicSequence once the Player-tagged object's Rigidbody moves slower than 0.1. Moving or
 * leaving before waitTime is up stops it and clears GameState.IsPanicking. After the wait,
 * hasTriggered latches so the scene never restarts. The sequence then plays the heartbeat, shake,
 * subtitle and vignette, takes away movement while the door swings, and finally gives movement
 * back and clears the panic flag. panicRoutine is the handle both trigger callbacks check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DoorPanicTrigger : MonoBehaviour
{
    [Header("Эффекты")]
    [SerializeField] private HeartbeatController heartbeat;
    [SerializeField] private CameraShake cameraShake;
    
    [Header("Настройки ожидания")]
    [SerializeField] private float waitTime = 6f;
    [SerializeField] private float shakeMagnitude = 0.1f;
    [SerializeField] private float shakeDuration = 2f;
    
    [Header("Дверь")]
    [SerializeField] private GameObject doorObject;
    [SerializeField] private AudioClip doorCreakSound;
    [SerializeField] private float doorOpenAngle = 20f;
    [SerializeField] private float doorOpenDuration = 1.5f;
    
    [Header("Управление")]
    [SerializeField] private PlayerMovement playerMovement;
    
    [Header("Субтитры паники")]
    [SerializeField] private string panicSubtitleText = "Мне тяжело дышать. Я теряю рассудок?";
    [SerializeField] private float panicSubtitleDuration = 3f;
    
    [Header("UI (виньетка через Image)")]
    [SerializeField] private Image vignetteImage;
    
    /// <summary>
    /// Set only after the wait completes; a cancelled wait can start again.
    /// </summary>
    private bool hasTriggered = false;
    private Coroutine panicRoutine;
    
    void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (hasTriggered)
        {
            return;
        }

        Rigidbody rb = other.GetComponent<Rigidbody>();
        if (rb == null)
        {
            return;
        }

        // The null check keeps a new coroutine from starting on every physics step the player
        // stays still.
        if (rb.linearVelocity.magnitude < 0.1f && panicRoutine == null)
        {
            panicRoutine = StartCoroutine(PanicSequence());
        }
        // Moving again before the wait ends cancels it, as leaving does.
        else if (rb.linearVelocity.magnitude >= 0.1f && panicRoutine != null)
        {
            // The exit logic is reused so cancelling behaves exactly as leaving does.
            OnTriggerExit(other);
        }
    }
    
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (panicRoutine != null)
            {
                StopCoroutine(panicRoutine);
                panicRoutine = null;
                // Undoes the flag set at the start of PanicSequence.
                GameState.IsPanicking = false;
            }
        }
    }
    
    IEnumerator PanicSequence()
    {
        GameState.IsPanicking = true;
        
        yield return new WaitForSeconds(waitTime);
        
        hasTriggered = true;
        // Once this is null, OnTriggerExit no longer stops the running sequence, and hasTriggered
        // keeps OnTriggerStay from starting another one.
        panicRoutine = null;
        
        if (heartbeat != null)
            heartbeat.StartPanicHeartbeat(5f, 0.3f);
        
        if (cameraShake != null)
            cameraShake.Shake(shakeDuration, shakeMagnitude);
        
        if (!string.IsNullOrEmpty(panicSubtitleText))
            SubtitleManager.ShowSubtitle(panicSubtitleText, panicSubtitleDuration);
        
        if (vignetteImage != null)
        {
            vignetteImage.color = new Color(0, 0, 0, 0.8f);
            yield return new WaitForSeconds(2f);
            float fade = 0;
            while (fade < 1)
            {
                fade += Time.deltaTime;
                // fade rises by frame time to 1, so the vignette clears in about 1 s; at fade 0.5
                // alpha is 0.4, and Lerp clamps any overshoot at 0.
                vignetteImage.color = new Color(0, 0, 0, Mathf.Lerp(0.8f, 0f, fade));
                yield return null;
            }
        }
        
        if (playerMovement != null)
            playerMovement.enabled = false;
        
        if (doorObject != null)
        {
            if (doorCreakSound != null)
                AudioSource.PlayClipAtPoint(doorCreakSound, doorObject.transform.position, 0.8f);
            
            Collider doorCollider = doorObject.GetComponent<Collider>();
            if (doorCollider != null)
                doorCollider.enabled = false;
            
            float initialAngle = doorObject.transform.localEulerAngles.y;
            // Example: a start yaw of 90 with doorOpenAngle 20 targets 110. The loop writes x and
            // z rotation as 0.
            float targetAngle = initialAngle + doorOpenAngle;
            float elapsed = 0;
            
            while (elapsed < doorOpenDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / doorOpenDuration;
                // LerpAngle takes the shorter way round, so 350 to 10 passes through 0 instead of
                // turning backwards.
                float angle = Mathf.LerpAngle(initialAngle, targetAngle, t);
                doorObject.transform.localEulerAngles = new Vector3(0, angle, 0);
                yield return null;
            }
        }
        
        yield return new WaitForSeconds(1f);
        
        if (playerMovement != null)
            playerMovement.enabled = true;
        
        if (heartbeat != null)
            heartbeat.StopPanicHeartbeat();
        
        GameState.IsPanicking = false;
    }
}
