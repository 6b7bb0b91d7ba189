/*
 * First-person mouse look: horizontal mouse movement turns playerBody around the world Y axis, and
 * vertical movement tilts the main camera within minPitch..maxPitch. Sensitivity is loaded from
 * PlayerPrefs in Start and saved under the same key by SetSensitivity.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseLookNew : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Базовая чувствительность (используется, если нет сохранённого значения)")]
    public float defaultSensitivity = 1.5f;
    public float MouseSensitivity { get; private set; }

    [Header("Ограничение наклона")]
    public float minPitch = -90f;
    public float maxPitch = 90f;

    public Transform playerBody;

    float pitch;
    float yaw;

    private const string SENSITIVITY_KEY = "MouseSensitivity";

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;

        if (playerBody == null)
            playerBody = transform;

        // Starting angles are read from the current transforms, so the view does not jump on the
        // first frame.
        yaw = playerBody.eulerAngles.y;
        if (Camera.main != null)
            pitch = Camera.main.transform.localEulerAngles.x;
        if (pitch > 180f) pitch -= 360f; // 0..360 → -180..180: наклон вверх -10° читается как 350°

        // Загрузка сохранённой чувствительности
        MouseSensitivity = PlayerPrefs.GetFloat(SENSITIVITY_KEY, defaultSensitivity);
    }

    void Update()
    {
        if (Mouse.current == null) return;

        Vector2 mouseDelta = Mouse.current.delta.ReadValue();

        // Mouse delta is already movement for this frame, so it is scaled by sensitivity only, not
        // by deltaTime. Moving the mouse up lowers pitch, which tilts the camera upward.
        yaw += mouseDelta.x * MouseSensitivity;
        pitch -= mouseDelta.y * MouseSensitivity;
        pitch = Mathf.Clamp(pitch, minPitch, maxPitch);

        playerBody.rotation = Quaternion.Euler(0f, yaw, 0f);

        if (Camera.main != null)
            Camera.main.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    /// <summary>
    /// Устанавливает новую чувствительность и сохраняет её.
    /// </summary>
    /// <param name="value">Новое значение (рекомендуется в диапазоне 0.1 – 10)</param>
    public void SetSensitivity(float value)
    {
        // Values outside 0.1..10 are clamped before saving, so 15 is stored as 10, and Start reads
        // the stored value on the next load.
        MouseSensitivity = Mathf.Clamp(value, 0.1f, 10f);
        PlayerPrefs.SetFloat(SENSITIVITY_KEY, MouseSensitivity);
        PlayerPrefs.Save();
    }
}
