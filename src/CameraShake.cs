/*
 * Shakes the main camera by jittering its local position around the rest position recorded in
 * Start, then restores it. Shake stops any running shake first, so only one of this component's
 * coroutines moves the camera.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : MonoBehaviour
{
    Transform cameraTransform;
    Vector3 originalPos;
    Coroutine shakeCoroutine;

    void Start()
    {
        cameraTransform = Camera.main.transform;
        originalPos = cameraTransform.localPosition;
    }

    public void Shake(float duration, float magnitude)
    {
        if (shakeCoroutine != null)
            StopCoroutine(shakeCoroutine);
        shakeCoroutine = StartCoroutine(DoShake(duration, magnitude));
    }

    IEnumerator DoShake(float duration, float magnitude)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            // Each offset is taken from the stored rest position rather than added up, so x and y
            // stay within ±magnitude of it.
            cameraTransform.localPosition = originalPos + new Vector3(x, y, 0);
            elapsed += Time.deltaTime;
            yield return null;
        }
        cameraTransform.localPosition = originalPos;
        shakeCoroutine = null;
    }
}
