/*
 * Shows a list of subtitle lines once, on the first frame the main camera is within
 * triggerDistance of this object and facing it, optionally with a custom SubtitleStyle.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Триггер субтитров, срабатывающий, когда игрок близко подходит И смотрит в сторону объекта.
/// Можно задать свой стиль субтитров.
/// </summary>
public class LookAtSubtitleTrigger : MonoBehaviour
{
    [SerializeField] private string[] subtitleLines;
    [SerializeField] private float[] lineDurations;
    [Header("Настройки")]
    [SerializeField] private float triggerDistance = 3f;
    [SerializeField] private float lookAngle = 30f;

    [Header("Стиль субтитров (опционально)")]
    [SerializeField] private SubtitleStyle customStyle;

    private bool triggered = false;
    private Transform playerCamera;

    void Start()
    {
        playerCamera = Camera.main.transform;
    }

    void Update()
    {
        if (triggered) return;
        if (playerCamera == null) return;

        Vector3 dirToTarget = transform.position - playerCamera.position;
        float distance = dirToTarget.magnitude;
        // Vector3.Angle returns 0..180 degrees between the camera's forward and the direction to
        // this object, so lookAngle 30 accepts a 60-degree cone around the view centre.
        float angle = Vector3.Angle(playerCamera.forward, dirToTarget);

        if (distance < triggerDistance && angle < lookAngle)
        {
            triggered = true;
            StartCoroutine(ShowSubtitles());
        }
    }

    IEnumerator ShowSubtitles()
    {
        // Only index pairs present in both arrays are shown, and extra entries are ignored. Each
        // line waits its own duration before the next one appears.
        for (int i = 0; i < subtitleLines.Length && i < lineDurations.Length; i++)
        {
            // показываем с кастомным стилем, если он указан
            if (customStyle != null)
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i], customStyle);
            else
                SubtitleManager.ShowSubtitle(subtitleLines[i], lineDurations[i]);

            yield return new WaitForSeconds(lineDurations[i]);
        }
    }
}
