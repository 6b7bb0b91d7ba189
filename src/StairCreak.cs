/*
 * Plays one random creak at this object's position on every player entry, with no once-only limit;
 * an empty clip list plays nothing.
 */
using UnityEngine;

public class StairCreak : MonoBehaviour
{
    [SerializeField] private AudioClip[] creakSounds;
    [SerializeField] private float volume = 0.5f;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && creakSounds.Length > 0)
        {
            AudioClip clip = creakSounds[Random.Range(0, creakSounds.Length)];
            AudioSource.PlayClipAtPoint(clip, transform.position, volume);
        }
    }
}
