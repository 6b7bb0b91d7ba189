/*
 * Keeps the assigned object hidden until CollectibleManager reports every animal collected, then
 * shows it once with an optional sound. Update polls the manager every frame until then.
 */
using UnityEngine;

public class CraneSpawner : MonoBehaviour
{
    [Header("Журавль")]
    [Tooltip("Объект журавля (изначально выключен)")]
    [SerializeField] private GameObject craneObject;

    [Header("Звук появления")]
    [SerializeField] private AudioClip appearSound;

    private bool hasSpawned = false;

    void Start()
    {
        if (craneObject != null)
            craneObject.SetActive(false);
    }

    void Update()
    {
        if (hasSpawned) return;
        if (CollectibleManager.Instance == null) return;

        if (CollectibleManager.Instance.AllAnimalsCollected)
        {
            // Set first, so the reveal and the sound happen only once even though the condition
            // stays true.
            hasSpawned = true;

            if (craneObject != null)
                craneObject.SetActive(true);

            if (appearSound != null)
                AudioSource.PlayClipAtPoint(appearSound, transform.position, 0.5f);

            Debug.Log("Журавль появился на кресле-качалке!");
        }
    }
}
