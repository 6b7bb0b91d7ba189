/*
 * Turns this object's AudioSource component on or off depending on whether the Player-tagged
 * object's Y lies in an inclusive band, optionally inverted. Start caches both references once and
 * Update only compares and toggles.
 */
using UnityEngine;

public class AudioByHeight : MonoBehaviour
{
    [Header("Настройки высоты")]
    [Tooltip("Минимальная высота игрока (Y), при которой звук должен быть активен")]
    public float minPlayerY = -100f;

    [Tooltip("Максимальная высота игрока (Y), при которой звук должен быть активен")]
    public float maxPlayerY = 100f;

    [Tooltip("Инвертировать: если true, звук будет активен ВНЕ диапазона [minY, maxY]")]
    public bool invert = false;

    AudioSource _audioSource;
    Transform _player;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            Debug.LogWarning("AudioByHeight: на объекте нет AudioSource, скрипт бесполезен.");
            // Disabling the script stops Update, so the missing AudioSource is never used.
            enabled = false;
            return;
        }

        // Находим игрока по тегу
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
            _player = playerObj.transform;
        else
            Debug.LogError("AudioByHeight: не найден игрок с тегом Player!");
    }

    void Update()
    {
        // The player is looked up only in Start, so a player missing then leaves this script idle
        // for good.
        if (_player == null) return;

        float currentY = _player.position.y;
        // Both bounds are inclusive: with -100 and 100, Y of 100 is in range and 100.1 is not.
        bool isInRange = currentY >= minPlayerY && currentY <= maxPlayerY;

        // Применяем инверсию, если включена
        bool shouldBeEnabled = invert ? !isInRange : isInRange;

        // Активируем/деактивируем только компонент AudioSource, не отключаем весь объект
        if (_audioSource.enabled != shouldBeEnabled)
            _audioSource.enabled = shouldBeEnabled;
    }
}
