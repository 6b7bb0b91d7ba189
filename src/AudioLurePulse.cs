using UnityEngine;

/// <summary>
/// Plays pingSound every interval seconds while the AudioSource is enabled, which pairs with
/// AudioByHeight toggling that source.
/// </summary>
public class AudioLurePulse : MonoBehaviour
{
    public float interval = 2.5f;      // пауза между нотами
    public AudioClip pingSound;      // одиночный звук (необязательно)

    AudioSource _audioSource;
    float _timer;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _timer = interval;
    }

    void Update()
    {
        // Звук должен быть включён, чтобы работать
        if (_audioSource == null || !_audioSource.enabled) return;

        _timer -= Time.deltaTime;
        if (_timer <= 0f)
        {
            if (pingSound != null)
                _audioSource.PlayOneShot(pingSound, 0.6f); // тихий одиночный сигнал
            // Resets to the full interval rather than adding it, so overshoot from a long frame is
            // dropped.
            _timer = interval;
        }
    }
}
