/*
 * Holds the single shared record of which collectible IDs have been picked up, plus parallel
 * inspector arrays that give each ID index a name, thought text, note name and note clip. Collect
 * adds an ID, shows the on-screen counter and raises UnityEvents on the collect that completes the
 * animals and on the one that completes everything. The last entry in the ID array counts as the
 * non-animal item. Lookups by ID go through Array.IndexOf, and every lookup is bounds-checked
 * against its own array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CollectibleManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its whole GameObject in
    /// Awake.
    /// </summary>
    public static CollectibleManager Instance { get; private set; }

    [Header("Все ID оригами (заполните в инспекторе 13 штук)")]
    [SerializeField]
    private string[] allCollectibleIDs = new string[13];

    [Header("Названия животных (тот же порядок, что у ID)")]
    [SerializeField]
    private string[] allNames = new string[13];

    [Header("Тексты мыслей для каждого оригами (тот же порядок, что у ID)")]
    [TextArea(2, 4)]
    [SerializeField]
    private string[] allThoughts = new string[13];

    [Header("Названия нот (тот же порядок, что у ID)")]
    [SerializeField]
    private string[] allNoteNames = new string[13];

    [Header("Все ноты колыбельной (13 штук)")]
    [SerializeField]
    private AudioClip[] allNotes = new AudioClip[13];

    [Header("Звук")]
    [SerializeField, Range(0f, 1f)] private float noteVolume = 0.5f;

    [Header("События")]
    public UnityEvent OnAnyCollected;
    public UnityEvent OnAllAnimalsCollected;
    public UnityEvent OnAllCollected;

    /// <summary>
    /// A HashSet makes a repeat collect a no-op and keeps CollectedCount equal to the number of
    /// distinct IDs passed to Collect.
    /// </summary>
    private HashSet<string> collectedIDs = new HashSet<string>();
    private AudioSource audioSource;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // The note source is created at runtime, and ignoreListenerPause lets notes play while
        // AudioListener.pause is set.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.ignoreListenerPause = true;
    }

    public bool IsCollected(string id)
    {
        return collectedIDs.Contains(id);
    }

    public void Collect(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        if (collectedIDs.Contains(id)) return;

        // Both flags are read before the add, so each event fires only on the change from false to
        // true and not on every later collect.
        bool animalsWereCollected = AllAnimalsCollected, allWereCollected = AllCollected;
        collectedIDs.Add(id);

        // The notification is searched for on every collect; if none exists, the counter is not
        // shown.
        CollectibleNotification notification = FindFirstObjectByType<CollectibleNotification>();
        if (notification != null)
        {
            notification.ShowCollected(CollectedCount, TotalCount);
        }

        Debug.Log($"Оригами собрано: {id} ({CollectedCount}/{TotalCount})");

        OnAnyCollected?.Invoke();

        // Fires once, on the collect that completes the animals, and not again on later collects.
        if (!animalsWereCollected && AllAnimalsCollected && CountCollectedAnimals() == TotalAnimals)
        {
            Debug.Log("Все 12 животных собраны! Журавль теперь доступен.");
            OnAllAnimalsCollected?.Invoke();
        }

        if (!allWereCollected && AllCollected)
        {
            Debug.Log("Все 13 оригами собраны!");
            OnAllCollected?.Invoke();
        }
    }

    public void PlayNote(string id)
    {
        // IndexOf returns -1 for an unknown ID, which the bounds check rejects; an empty clip slot
        // is skipped as well.
        int index = System.Array.IndexOf(allCollectibleIDs, id);
        if (index < 0 || index >= allNotes.Length) return;
        if (allNotes[index] == null) return;
        audioSource.PlayOneShot(allNotes[index], noteVolume);
    }

    public AudioClip GetNote(string id)
    {
        int index = System.Array.IndexOf(allCollectibleIDs, id);
        if (index < 0 || index >= allNotes.Length) return null;
        return allNotes[index];
    }

    public string GetNoteNameByIndex(int index)
    {
        if (index < 0 || index >= allNoteNames.Length) return "";
        return allNoteNames[index];
    }

    public string GetNameByIndex(int index)
    {
        if (index < 0 || index >= allNames.Length) return "";
        return allNames[index];
    }

    public string GetThought(string id)
    {
        int index = System.Array.IndexOf(allCollectibleIDs, id);
        if (index < 0 || index >= allThoughts.Length) return "";
        return allThoughts[index];
    }

    public string GetThoughtByIndex(int index)
    {
        if (index < 0 || index >= allThoughts.Length) return "";
        return allThoughts[index];
    }

    public string GetIDByIndex(int index)
    {
        if (index < 0 || index >= allCollectibleIDs.Length) return "";
        return allCollectibleIDs[index];
    }

    public string[] GetAllIDs()
    {
        // The array itself is returned, so changes made by a caller alter the manager's data.
        return allCollectibleIDs;
    }

    public float GetNoteVolume()
    {
        return noteVolume;
    }

    public int TotalCount => allCollectibleIDs.Length;
    public int CollectedCount => collectedIDs.Count;

    /// <summary>
    /// With 13 IDs, TotalAnimals is 12 and CountCollectedAnimals checks indices 0 to 11, leaving
    /// out the last ID.
    /// </summary>
    public int TotalAnimals => allCollectibleIDs.Length - 1;
    public int CollectedAnimals => CountCollectedAnimals();
    public bool AllAnimalsCollected => CollectedAnimals >= TotalAnimals;
    /// <summary>
    /// CollectedCount counts every stored ID, so IDs outside allCollectibleIDs also push it toward
    /// TotalCount.
    /// </summary>
    public bool AllCollected => CollectedCount >= TotalCount;

    public void ResetProgress()
    {
        // Clearing raises no events and touches nothing but the set.
        collectedIDs.Clear();
        Debug.Log("Прогресс оригами сброшен.");
    }

    private int CountCollectedAnimals()
    {
        int count = 0;
        for (int i = 0; i < allCollectibleIDs.Length - 1; i++)
        {
            if (collectedIDs.Contains(allCollectibleIDs[i]))
                count++;
        }
        return count;
    }
}
