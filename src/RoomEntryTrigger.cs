/*
 * On the player's first entry, plays one random creak at the trigger's position and deactivates
 * the listed objects; after that, hasEntered makes every entry do nothing.
 */
using UnityEngine;

public class RoomEntryTrigger : MonoBehaviour
{
    [Header("Звук скрипа")]
    [SerializeField] private AudioClip[] creakSounds;
    [Header("Громкость скрипа")]
    [SerializeField] private float volume = 0.6f;

    [Header("Объекты для отключения")]

    [SerializeField] private GameObject[] objectsToDeactivate;

    private bool hasEntered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (hasEntered) return;

        hasEntered = true;

        // Воспроизводим один скрип
        if (creakSounds.Length > 0)
        {
            AudioClip clip = creakSounds[Random.Range(0, creakSounds.Length)];
            AudioSource.PlayClipAtPoint(clip, transform.position, volume);
        }

        // Отключаем объекты
        foreach (var obj in objectsToDeactivate)
        {
            // Null entries are skipped.
            if (obj != null) obj.SetActive(false);
        }
    }
}
