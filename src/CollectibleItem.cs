/*
 * Lets the player pick up an object by looking at it from the main camera within range and
 * pressing the left mouse button or E. Update raycasts every frame, shows or hides a hover
 * indicator when the hover state changes, and calls Collect. Collect records the ID with
 * CollectibleManager, plays its note and a pickup sound, spawns particles and starts a coroutine
 * that shrinks and deactivates the object. Start hides the object when the manager already lists
 * its ID.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CollectibleItem : MonoBehaviour
{
    [Header("Идентификация")]
    [Tooltip("Уникальный ID (например, rat, ox, tiger...). Должен совпадать с CollectibleManager.")]
    [SerializeField] private string collectibleID = "rat";

    [Header("Мысль при подборе")]
    [TextArea(2, 4)]
    [SerializeField] private string thoughtText = "";
    [SerializeField] private float thoughtDuration = 4f;

    [Header("Звук при подборе")]
    [Tooltip("Дополнительный звук (например, всхлип бумаги). Нота играется автоматически из Manager.")]
    [SerializeField] private AudioClip paperSound;
    [SerializeField, Range(0f, 1f)] private float paperVolume = 0.6f;

    [Header("Эффект исчезновения")]
    [SerializeField] private ParticleSystem disappearEffect;

    [Header("Настройки взаимодействия")]
    [SerializeField] private float interactionDistance = 3f;
    [SerializeField] private LayerMask interactionMask = ~0;

    [Header("Индикатор наведения")]
    [Tooltip("Маленький кружок, показывается при наведении")]
    [SerializeField] private GameObject hoverIndicator;

    /// <summary>
    /// Set at the start of Collect; it stops Update's raycast and makes repeated Collect calls
    /// return early.
    /// </summary>
    private bool isCollected = false;
    private bool isHovering = false;
    private Transform playerCamera;

    void Start()
    {
        playerCamera = Camera.main.transform;

        if (hoverIndicator != null)
            hoverIndicator.SetActive(false);

        // An ID already in the manager's set hides the object at startup, so it cannot be
        // collected twice.
        if (CollectibleManager.Instance != null && CollectibleManager.Instance.IsCollected(collectibleID))
            gameObject.SetActive(false);
    }

    void Update()
    {
        if (isCollected) return;

        // Raycast из камеры
        Ray ray = new Ray(playerCamera.position, playerCamera.forward);
        bool currentlyHovering = false;

        if (Physics.Raycast(ray, out RaycastHit hit, interactionDistance, interactionMask))
        {
            // Only a hit on this object's own collider counts; a nearer collider on the ray, or
            // one on a child object, blocks hovering.
            if (hit.collider.gameObject == this.gameObject)
                currentlyHovering = true;
        }

        // Если состояние наведения изменилось — обновляем индикатор
        if (currentlyHovering != isHovering)
        {
            isHovering = currentlyHovering;
            if (hoverIndicator != null)
                hoverIndicator.SetActive(isHovering);
        }

        // Клик ИЛИ E для подбора
        if (isHovering)
        {
            bool clicked = false;
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                clicked = true;
            if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                clicked = true;

            if (clicked)
                Collect();
        }
    }

    void Collect()
    {
        if (isCollected) return;
        isCollected = true;

        if (hoverIndicator != null)
            hoverIndicator.SetActive(false);

        // Уведомляем Manager и проигрываем ноту через его AudioSource
        if (CollectibleManager.Instance != null)
        {
            CollectibleManager.Instance.Collect(collectibleID);
            CollectibleManager.Instance.PlayNote(collectibleID);
        }

        // Дополнительный звук подбора (бумага, мысль)
        if (paperSound != null)
            AudioSource.PlayClipAtPoint(paperSound, transform.position, paperVolume);

        // Эффект исчезновения
        if (disappearEffect != null)
        {
            ParticleSystem effect = Instantiate(disappearEffect, transform.position, Quaternion.identity);
            effect.Play();
            // The spawned copy lives for one main duration plus half a second, for example 1.5 s
            // for a 1 s effect.
            Destroy(effect.gameObject, effect.main.duration + 0.5f);
        }

        StartCoroutine(DisappearAfterDelay(0.2f));
    }

    System.Collections.IEnumerator DisappearAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 startScale = transform.localScale;
        Vector3 endScale = Vector3.zero;
        float elapsed = 0f;
        float shrinkDuration = 0.3f;

        Renderer rend = GetComponentInChildren<Renderer>();
        Collider col = GetComponent<Collider>();
        // The collider is turned off before shrinking so it stops blocking raycasts and physics
        // during the animation.
        if (col != null) col.enabled = false;

        while (elapsed < shrinkDuration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t goes past 1, but Vector3.Lerp clamps it, so the scale ends at
            // zero; after 0.15 s the scale is half.
            float t = elapsed / shrinkDuration;
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
