/*
 * Stores the look and timing of one kind of subtitle as an asset, which SubtitleManager reads for
 * each request.
 */
using UnityEngine;
using TMPro;

[CreateAssetMenu(fileName = "NewSubtitleStyle", menuName = "Игра/Стиль субтитров")]
public class SubtitleStyle : ScriptableObject
{
    [Header("Начертание")]
    public FontStyles fontStyle;
    [Header("Эффекты")]
    public bool enableShake = false;
    public bool enableEcho = false;

    [Header("Цвет")]
    public Color textColor = Color.white;

    [Header("Позиция на экране")]
    public Vector2 anchoredPosition = new Vector2(0, -300);

    [Header("Размер шрифта")]
    public float fontSize = 36f;

    public float shakeIntensity = 2f;
    public float shakeSpeed = 15f;

    public bool enableFade = true;
    public float fadeInDuration = 0.3f;
    public float fadeOutDuration = 0.3f;

    /// <summary>
    /// SubtitleManager uses this only as a position offset multiplied by 100: the default 0.05
    /// places the echo 5 units right of and 5 below the main text.
    /// </summary>
    public float echoDelay = 0.05f;
    public float echoAlpha = 0.3f;
}
