/*
 * Drives a journal UI that mirrors CollectibleManager's progress: one slot per ID index, tinted
 * and clickable only when collected, a progress line, and a button for a full lullaby clip.
 * Refresh rebuilds all of it from the manager and runs on enable and in Start. Clicking a slot
 * shows that item's name, note name and thought and replays its note. The lullaby plays only once
 * everything is collected, and not again after a playback runs to completion; disabling the
 * journal cuts playback short.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectibleJournal : MonoBehaviour
{
    [Header("Сетка слотов (13 штук)")]
    [SerializeField] private SlotUI[] slots = new SlotUI[13];

    [Header("UI мысли")]
    [SerializeField] private TextMeshProUGUI thoughtTitleText;

    [Header("UI прогресса")]
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI subtitleText;
    [SerializeField] private TextMeshProUGUI thoughtText;
    [SerializeField] private GameObject thoughtPanel;

    [Header("Кнопка прослушивания")]
    [SerializeField] private Button playLullabyButton;
    [SerializeField] private TextMeshProUGUI playButtonLabel;

    [Header("Цвета")]
    [SerializeField] private Color collectedColor = Color.white;
    [SerializeField] private Color notCollectedColor = new Color(0.3f, 0.3f, 0.3f, 1f);

    [Header("Звук")]
    [SerializeField] private AudioSource journalAudioSource;
    [SerializeField] private AudioClip fullLullabyClip;           // полная колыбельная
    [SerializeField, Range(0f, 1f)] private float lullabyVolume = 0.6f;

    [Header("Подписи")]
    [SerializeField] private string title = "МОБИЛЬ";
    [SerializeField] private string subtitleBefore = "Она хотела собрать его к его рождению. Не успела.";
    [SerializeField] private string subtitleAfter = "Она хотела собрать его к его рождению. Только позже.";

    /// <summary>
    /// isPlayingLullaby and hasPlayedOnce together choose the button state in UpdatePlayButton;
    /// lullabyCoroutine is kept so an early stop can cancel the wait.
    /// </summary>
    private bool isPlayingLullaby = false;
    private bool hasPlayedOnce = false;          // ← доступна лишь одна прослушка
    private Coroutine lullabyCoroutine;

    void OnEnable()
    {
        Refresh();
    }

    void OnDisable()
    {
        StopLullabyIfPlaying();
    }

    void Start()
    {
        // Audio на обход паузы
        if (journalAudioSource != null)
            journalAudioSource.ignoreListenerPause = true;

        // Кнопка прослушивания
        if (playLullabyButton != null)
            playLullabyButton.onClick.AddListener(PlayLullaby);

        for (int i = 0; i < slots.Length; i++)
        {
            // The loop variable is copied so each listener captures its own index; a C# for
            // variable is shared, so without the copy every slot would call OnSlotClicked with
            // slots.Length.
            int index = i;
            if (slots[i].button != null)
                slots[i].button.onClick.AddListener(() => OnSlotClicked(index));
        }

        Refresh();
    }

    public void Refresh()
    {
        if (CollectibleManager.Instance == null) return;

        int collected = CollectibleManager.Instance.CollectedCount;
        int total = CollectibleManager.Instance.TotalCount;
        bool allCollected = CollectibleManager.Instance.AllCollected;

        if (titleText != null)
            titleText.text = title;

        if (subtitleText != null)
            subtitleText.text = allCollected ? subtitleAfter : subtitleBefore;

        // Slot i shows manager ID i; a slot beyond the manager's ID list gets an empty ID, which
        // Collect never stores, so that slot stays grey and disabled.
        for (int i = 0; i < slots.Length; i++)
        {
            string id = CollectibleManager.Instance.GetIDByIndex(i);
            bool isCollected = CollectibleManager.Instance.IsCollected(id);

            if (slots[i].icon != null)
                slots[i].icon.color = isCollected ? collectedColor : notCollectedColor;

            if (slots[i].background != null)
                slots[i].background.color = isCollected
                    ? Color.white
                    : new Color(0.15f, 0.15f, 0.15f, 1f);

            // Buttons are interactable only for collected items, and OnSlotClicked checks the same
            // condition again.
            if (slots[i].button != null)
                slots[i].button.interactable = isCollected;
        }

        if (progressText != null)
        {
            if (allCollected)
                progressText.text = "Ты сложил его. Так, как она хотела. Только позже.";
            else
                progressText.text = $"Сложено: {collected} из {total}";
        }

        UpdatePlayButton(allCollected);

        // Any open thought is closed on each refresh, so reopening the journal starts with no item
        // selected.
        if (thoughtPanel != null) thoughtPanel.SetActive(false);
        if (thoughtTitleText != null) thoughtTitleText.text = "";
    }

    private void UpdatePlayButton(bool allCollected)
    {
        if (playLullabyButton == null) return;

        // The branches are checked in priority order: collection incomplete, playing now, already
        // played once, otherwise available.
        if (!allCollected)
        {
            // Кнопка неактивна — не все собраны
            playLullabyButton.interactable = false;
            if (playButtonLabel != null)
                playButtonLabel.text = "Мобиль не собран";
        }
        else if (isPlayingLullaby)
        {
            // Звучит сейчас
            playLullabyButton.interactable = false;
            if (playButtonLabel != null)
                playButtonLabel.text = "♪ Играет…";
        }
        else if (hasPlayedOnce)
        {
            // Уже звучала ОДИН раз — больше нельзя
            playLullabyButton.interactable = false;
            if (playButtonLabel != null)
                playButtonLabel.text = "Мобиль собран";
        }
        else
        {
            // Собрано все, не играет, ещё не играла
            playLullabyButton.interactable = true;
            if (playButtonLabel != null)
                playButtonLabel.text = "Прослушать";
        }
    }

    // ================================================================
    //  КЛИК ПО СЛОТУ
    // ================================================================

    private void OnSlotClicked(int index)
    {
        if (CollectibleManager.Instance == null) return;

        string id = CollectibleManager.Instance.GetIDByIndex(index);
        // A click on an uncollected slot does nothing, even if its button was left interactable.
        if (!CollectibleManager.Instance.IsCollected(id)) return;

        // Заголовок: ЖИВОТНОЕ — нота
        string animalName = CollectibleManager.Instance.GetNameByIndex(index);
        string noteName = CollectibleManager.Instance.GetNoteNameByIndex(index);

        if (thoughtTitleText != null)
        {
            // With a note name the title becomes TextMeshPro rich text: the name, then a smaller
            // dark red italic dash and note name; without one it is just the name.
            if (!string.IsNullOrEmpty(noteName))
                thoughtTitleText.text = animalName + " <size=30><color=#960000><i>— " + noteName + "</i></color></size>";
            else
                thoughtTitleText.text = animalName;
        }

        // Текст мысли
        string thought = CollectibleManager.Instance.GetThoughtByIndex(index);
        if (thoughtPanel != null) thoughtPanel.SetActive(true);
        if (thoughtText != null) thoughtText.text = thought;

        // The note plays through the manager's own AudioSource, which also ignores listener pause.
        CollectibleManager.Instance.PlayNote(id);
    }

    // ================================================================
    //  ПРОСЛУШИВАНИЕ ПОЛНОЙ КОЛЫБЕЛЬНОЙ
    // ================================================================

    public void PlayLullaby()
    {
        if (CollectibleManager.Instance == null) return;
        if (!CollectibleManager.Instance.AllCollected) return;

        // ← Главная защита: только ОДИН РАЗ за всё время
        if (hasPlayedOnce || isPlayingLullaby) return;

        if (journalAudioSource == null || fullLullabyClip == null)
        {
            return;
        }

        isPlayingLullaby = true;
        // The button is updated before Play, so it disables within the same call and a second
        // click cannot start another playback.
        UpdatePlayButton(true);

        journalAudioSource.clip = fullLullabyClip;
        journalAudioSource.volume = lullabyVolume;
        journalAudioSource.Play();

        lullabyCoroutine = StartCoroutine(WaitForLullabyEnd());
    }

    private IEnumerator WaitForLullabyEnd()
    {
        // Waiting in real time matches the pause-ignoring source, so the wait still ends when
        // Time.timeScale is 0; a 40 s clip is marked finished after 40.1 s.
        yield return new WaitForSecondsRealtime(fullLullabyClip.length + 0.1f);

        isPlayingLullaby = false;
        hasPlayedOnce = true;
        lullabyCoroutine = null;
        UpdatePlayButton(true);
    }

    private void StopLullabyIfPlaying()
    {
        // Cancelling the wait skips its completion step, so an interrupted playback does not set
        // hasPlayedOnce.
        if (!isPlayingLullaby) return;

        Debug.Log("Журнал закрыт — гамма остановлена.");
        if (lullabyCoroutine != null)
        {
            StopCoroutine(lullabyCoroutine);
            lullabyCoroutine = null;
        }
        if (journalAudioSource != null)
            journalAudioSource.Stop();

        isPlayingLullaby = false;
        // hasPlayedOnce НЕ сбрасываем — кнопка останется заблокированной
    }

    // ================================================================
    //  ВЛОЖЕННЫЙ КЛАСС SLOTUI — Unity его сериализует
    // ================================================================
    [System.Serializable]
    public class SlotUI
    {
        /// <summary>
        /// Each field is optional; Refresh and Start skip any that are null.
        /// </summary>
        public Image icon;
        public Button button;
        public Image background;
    }

}
