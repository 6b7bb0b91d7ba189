/*
 * Binds a UI slider to mouse-look sensitivity. Start sets the range and loads the value stored
 * under MouseSensitivity (1.5 if none). It applies and shows that value, and each later slider
 * change is applied and shown with two decimals.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SensitivitySlider : MonoBehaviour
{
    [Header("Ссылки")]
    [SerializeField] private Slider slider;
    [SerializeField] private MouseLookNew mouseLook;
    [SerializeField] private TextMeshProUGUI valueLabel;

    [Header("Диапазон")]
    [SerializeField] private float minValue = 0.5f;
    [SerializeField] private float maxValue = 5f;

    private const string SENSITIVITY_KEY = "MouseSensitivity";

    private void Start()
    {
        if (slider == null)
            slider = GetComponent<Slider>();

        slider.minValue = minValue;
        slider.maxValue = maxValue;

        // Загрузка сохранённого значения
        float savedValue = PlayerPrefs.GetFloat(SENSITIVITY_KEY, 1.5f);
        // Clamping keeps a stored value inside the range; with 0.5 to 5, a stored 8 becomes 5.
        slider.value = Mathf.Clamp(savedValue, minValue, maxValue);

        // Подписка на событие
        slider.onValueChanged.AddListener(OnSliderChanged);

        // Применить сразу
        ApplySensitivity(slider.value);
        UpdateLabel(slider.value);
    }

    private void OnSliderChanged(float value)
    {
        ApplySensitivity(value);
        UpdateLabel(value);
    }

    private void ApplySensitivity(float value)
    {
        if (mouseLook != null)
            mouseLook.SetSensitivity(value);
    }

    private void UpdateLabel(float value)
    {
        if (valueLabel != null)
            valueLabel.text = value.ToString("F2");
    }
}
