/*
 * Pulses a title's scale and alpha along sine waves every frame. It uses unscaled time, so the
 * pulse keeps going while Time.timeScale is 0.
 */
using UnityEngine;
using TMPro;

public class TitlePulse : MonoBehaviour
{
    [Header("Параметры пульсации")]
    [SerializeField] private float speed = 1.2f;
    [SerializeField] private float scaleAmplitude = 0.05f;
    [SerializeField] private float alphaAmplitude = 0.1f;
    [SerializeField] private float alphaSpeedMultiplier = 0.7f;

    private Vector3 baseScale;
    private float baseAlpha;
    private TextMeshProUGUI tmp;
    private UnityEngine.UI.Text uiText;

    void Start()
    {
        baseScale = transform.localScale;
        tmp = GetComponent<TextMeshProUGUI>();
        // A TextMeshPro text is preferred, with a legacy UI Text as the fallback. With neither,
        // only the scale pulses.
        if (tmp == null) uiText = GetComponent<UnityEngine.UI.Text>();

        if (tmp != null)
            baseAlpha = tmp.color.a;
        else if (uiText != null)
            baseAlpha = uiText.color.a;
        else
            baseAlpha = 1f;
    }

    void Update()
    {
        float t = Time.unscaledTime * speed;
        float scale = 1f + Mathf.Sin(t) * scaleAmplitude;
        float alpha = baseAlpha + Mathf.Sin(t * alphaSpeedMultiplier) * alphaAmplitude;
        // Example: a baseAlpha of 1 with the default amplitude of 0.1 swings from 0.9 to 1.1, and
        // the clamp holds the upper half at 1. The scale swings between 0.95 and 1.05 of
        // baseScale.
        alpha = Mathf.Clamp01(alpha);

        transform.localScale = baseScale * scale;

        if (tmp != null)
        {
            Color c = tmp.color;
            c.a = alpha;
            tmp.color = c;
        }
        else if (uiText != null)
        {
            Color c = uiText.color;
            c.a = alpha;
            uiText.color = c;
        }
    }
}
