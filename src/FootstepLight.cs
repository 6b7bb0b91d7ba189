/*
 * Keeps a light at full brightness while the Rigidbody moves. When it stops, the light fades to an
 * idle level and then to darkness. Update watches the speed and owns the single fade coroutine
 * through fadeCoroutine.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(Light))]
public class FootstepLight : MonoBehaviour
{
    [Header("Настройки света")]
    [SerializeField] private float maxIntensity = 2f;
    [SerializeField] private float minIntensityIdle = 0.3f;
    [SerializeField] private float fadeDuration = 1f;
    
    /// <summary>
    /// Copy of the light's intensity from the start of each frame, public for other scripts to
    /// read.
    /// </summary>
    [HideInInspector] public float currentIntensity;

    private Light spotLight;
    private Rigidbody rb;
    private Coroutine fadeCoroutine;

    void Awake()
    {
        spotLight = GetComponent<Light>();
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        currentIntensity = spotLight.intensity;
        
        // Above 0.1 units per second counts as moving. Any running fade is cancelled and the
        // intensity snaps up to maxIntensity.
        if (rb.linearVelocity.magnitude > 0.1f)
        {
            if (fadeCoroutine != null) { StopCoroutine(fadeCoroutine); fadeCoroutine = null; }
            if (spotLight.intensity < maxIntensity) spotLight.intensity = maxIntensity;
        }
        else if (fadeCoroutine == null && spotLight.intensity > minIntensityIdle)
        {
            // Starts only when no fade is running and the light is brighter than the idle level. A
            // light already at idle or at 0 therefore starts no new fade.
            fadeCoroutine = StartCoroutine(FadeLight());
        }
    }

    /// <summary>
    /// Fades to minIntensityIdle over fadeDuration and waits 0.5 s. If the body is still stopped,
    /// it fades to 0 over fadeDuration. Moving during these steps makes Update stop this coroutine
    /// and clear the handle itself.
    /// </summary>
    System.Collections.IEnumerator FadeLight()
    {
        float startIntensity = spotLight.intensity;
        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeDuration;
            spotLight.intensity = Mathf.Lerp(startIntensity, minIntensityIdle, t);
            yield return null;
        }
        spotLight.intensity = minIntensityIdle;

        yield return new WaitForSeconds(0.5f);
        if (rb.linearVelocity.magnitude <= 0.1f)
        {
            startIntensity = spotLight.intensity;
            elapsed = 0f;
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / fadeDuration;
                spotLight.intensity = Mathf.Lerp(startIntensity, 0f, t);
                yield return null;
            }
            spotLight.intensity = 0f;
        }
        fadeCoroutine = null;
    }
}
