/*
 * Moves a Rigidbody player with WASD from the Input System keyboard. Update reads the keys into a
 * direction relative to the player's facing, checks for ground with a sphere, sets damping and
 * drives footstep sounds. FixedUpdate eases horizontal velocity toward that direction times
 * walkSpeed and, on the ground, tries to lift the body over low steps. Both loops share
 * cachedMoveDirection, moveInput and isGrounded, so physics uses the latest input read in Update.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Скорость ходьбы")]
    public float walkSpeed = 5f;

    [Header("Сглаживание движения")]
    public float smoothTime = 0.1f;

    [Header("Трение")]
    public float groundDrag = 5f;
    public float airDrag = 1f;

    [Header("Проверка земли")]
    public LayerMask groundMask = ~0; // Everything
    public float groundCheckRadius = 0.55f;

    [Header("Шаг-вверх (ступеньки)")]
    [Tooltip("Максимальная высота ступеньки")] public float maxStepHeight = 0.35f;
    [Tooltip("Минимальная высота ступеньки (ковёр не считается)")] public float minStepHeight = 0.15f;
    [Tooltip("Дистанция проверки препятствия впереди")] public float stepCheckDistance = 0.6f;
    [Tooltip("Максимальный угол наклона проходимой поверхности")] public float maxWalkableSlope = 40f;
    [Tooltip("Скорость плавного подъёма (м/с)")] public float stepUpSpeed = 2.5f;

    [Header("Звуки шагов")]
    public AudioClip[] footstepClips;
    public float stepInterval = 0.4f;
    public float footstepVolume = 0.5f;
    public float pitchRange = 0.2f;

    private Rigidbody rb;
    private Vector2 moveInput;
    private Vector3 targetVelocity;
    private Vector3 currentVelocityRef;

    private Vector3 cachedMoveDirection;
    private float stepTimer;
    private AudioSource audioSource;
    private bool isGrounded;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.freezeRotation = true;

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1f; // 3D
    }

    void Update()
    {
        Vector2 input = Vector2.zero;
        if (Keyboard.current != null)
        {
            if (Keyboard.current.wKey.isPressed) input.y += 1;
            if (Keyboard.current.sKey.isPressed) input.y -= 1;
            if (Keyboard.current.dKey.isPressed) input.x += 1;
            if (Keyboard.current.aKey.isPressed) input.x -= 1;
        }
        // Normalising keeps diagonals at full speed only: W+D gives (1,1), which becomes about
        // (0.707, 0.707).
        moveInput = input.normalized;

        if (moveInput.sqrMagnitude > 0.01f)
        {
            cachedMoveDirection = (transform.right * moveInput.x + transform.forward * moveInput.y).normalized;
        }
        else
        {
            cachedMoveDirection = Vector3.zero;
        }

        // Проверка земли через OverlapSphere (шире, чем обычный raycast); свой коллайдер не в счёт
        Vector3 sphereCenter = transform.position + Vector3.up * groundCheckRadius;
        isGrounded = System.Array.Exists(Physics.OverlapSphere(sphereCenter, groundCheckRadius, groundMask), hit => hit.attachedRigidbody != rb);

        rb.linearDamping = isGrounded ? groundDrag : airDrag;

        // Шаги
        if (isGrounded && moveInput.magnitude > 0.1f && rb.linearVelocity.magnitude > 0.2f)
        {
            stepTimer += Time.deltaTime;
            if (stepTimer >= stepInterval)
            {
                PlayFootstep();
                stepTimer = 0f;
            }
        }
        else
        {
            // Priming the timer to the full interval makes a step sound play on the first grounded
            // moving frame.
            stepTimer = stepInterval;
        }
    }

    void FixedUpdate()
    {
        targetVelocity = cachedMoveDirection * walkSpeed;
        // Keeps the current vertical speed so gravity and falling are not smoothed away.
        targetVelocity.y = rb.linearVelocity.y;
        rb.linearVelocity = Vector3.SmoothDamp(rb.linearVelocity, targetVelocity, ref currentVelocityRef, smoothTime);

        // Шаг-вверх: работает только если игрок стоит на земле и толкает движение
        if (isGrounded && moveInput.magnitude > 0.3f && Mathf.Abs(rb.linearVelocity.y) < 0.5f)
        {
            TryStepUp();
        }
    }

    private void TryStepUp()
    {
        Vector3 forward = cachedMoveDirection;
        if (forward.sqrMagnitude < 0.01f) return;

        // Нет препятствия выше 30 см
        bool hasHigh = Physics.Raycast(transform.position + Vector3.up * (maxStepHeight - 0.05f), forward, stepCheckDistance, groundMask);
        if (hasHigh) return;

        // Есть препятствие по ногам
        bool hasLow = Physics.Raycast(transform.position + Vector3.up * 0.1f, forward, stepCheckDistance, groundMask);
        if (!hasLow) return;

        // Проверяем поверхность на краю ступеньки
        RaycastHit topHit;
        // Casts down from maxStepHeight above a point stepCheckDistance ahead to find the step's
        // top; length maxStepHeight + 0.1 reaches a little below the feet.
        if (Physics.Raycast(
            transform.position + forward * stepCheckDistance + Vector3.up * maxStepHeight,
            Vector3.down, out topHit, maxStepHeight + 0.1f, groundMask))
        {
            float stepHeight = topHit.point.y - transform.position.y;
            float slope = Vector3.Angle(Vector3.up, topHit.normal);
            float dot = Vector3.Dot(Vector3.up, topHit.normal);

            // A step qualifies only between min and max height with a near-flat top; dot > 0.9
            // means under about 25.8 degrees, stricter than the default 40-degree slope limit.
            if (stepHeight >= minStepHeight && stepHeight <= maxStepHeight && slope < maxWalkableSlope && dot > 0.9f)
            {
                Vector3 targetPos = rb.position + Vector3.up * (stepHeight + 0.02f);
                // Each tick moves at most stepUpSpeed * fixedDeltaTime, e.g. 2.5 * 0.02 = 0.05 m
                // at a 0.02 s step, so a climb spreads over several FixedUpdate calls.
                rb.MovePosition(Vector3.MoveTowards(rb.position, targetPos, stepUpSpeed * Time.fixedDeltaTime));
            }
        }
    }

    private void PlayFootstep()
    {
        if (footstepClips.Length == 0) return;
        AudioClip clip = footstepClips[Random.Range(0, footstepClips.Length)];
        // With pitchRange 0.2 the pitch falls between 0.8 and 1.2.
        float randomPitch = 1f + Random.Range(-pitchRange, pitchRange);
        audioSource.pitch = randomPitch;
        audioSource.PlayOneShot(clip, footstepVolume);
    }

    // Отладка: рисуем сферу проверки земли в Scene view
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + Vector3.up * groundCheckRadius, groundCheckRadius);
    }
}
