/*
 * Sets the attached Light's intensity every frame from Perlin noise, so it flickers relative to
 * the intensity it had at Start; flicker can be switched off, which restores that intensity.
 */
using UnityEngine;

public class FlickerLight : MonoBehaviour
{
    [Header("Настройки мерцания")]
    [SerializeField] private float intensityMin = 0.3f;
    [SerializeField] private float intensityMax = 0.8f;
    [SerializeField] private float flickerSpeed = 1.5f;
    [SerializeField] private bool enableFlicker = true;

    private Light lightSource;
    private float baseIntensity;
    /// <summary>
    /// A random offset into the noise, so several lights using this script do not flicker in step.
    /// </summary>
    private float timeOffset;

    void Start()
    {
        lightSource = GetComponent<Light>();
        baseIntensity = lightSource.intensity;
        timeOffset = Random.Range(0f, 100f);
    }

    void Update()
    {
        if (!enableFlicker)
        {
            lightSource.intensity = baseIntensity;
            return;
        }

        float noise = Mathf.PerlinNoise(Time.time * flickerSpeed + timeOffset, 0f);
        // Noise in 0..1 picks a factor between intensityMin and intensityMax, scaled by the base
        // intensity. With a base of 2 and noise 0.5, Lerp gives 0.55 and the intensity is 1.1.
        float newIntensity = Mathf.Lerp(intensityMin, intensityMax, noise) * baseIntensity;
        lightSource.intensity = newIntensity;
    }

    public void SetFlickerEnabled(bool enabled)
    {
        enableFlicker = enabled;
        if (!enabled)
        {
            lightSource.intensity = baseIntensity;
        }
    }
}
