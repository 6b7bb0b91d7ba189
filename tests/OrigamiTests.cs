/*
 * Checks the origami collectibles end to end: picking them up by looking and pressing E or
 * clicking, the manager's counts and events, and the notification fade. It also covers the crane
 * that appears once the animals are found, the journal with its one-time lullaby, and the pause
 * menu with its volume and quit-to-menu flow. Manager() and Item() build the pieces by wiring
 * private fields by name. The counters any, animals and all record how often each manager event
 * fires. The animals event fires as soon as rat and ox are both in, while the all event also needs
 * crane.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class OrigamiTests
{
    /// <summary>
    /// The names, thoughts, note names and notes wired in Manager() are matched to these IDs by
    /// index. For example, slot 1 in the journal shows ox's name, note name and note.
    /// </summary>
    static readonly string[] ids = { "rat", "ox", "crane" };
    AudioClip[] notes = { Stage.Clip("до"), Stage.Clip("ре"), Stage.Clip("ми") };
    AudioClip paper = Stage.Clip("paper");
    CollectibleManager manager;
    /// <summary>
    /// Bumped by the listeners added in Manager(). Tests compare them as the tuple (any, animals,
    /// all).
    /// </summary>
    int any, animals, all;

    CollectibleManager Manager()
    {
        manager = Stage.Add<CollectibleManager>("Collectibles");
        // The crane's note name is empty, which the journal test uses to show a title without the
        // note suffix.
        Stage.Wire(manager, ("allCollectibleIDs", ids), ("allNames", new[] { "Крыса", "Бык", "Журавль" }),
            ("allThoughts", new[] { "Она любила крыс.", "Упрямый.", "Последний." }), ("allNoteNames", new[] { "До", "Ре", "" }), ("allNotes", notes));
        manager.OnAnyCollected.AddListener(() => any++);
        manager.OnAllAnimalsCollected.AddListener(() => animals++);
        manager.OnAllCollected.AddListener(() => all++);
        manager.gameObject.SetActive(true);
        return manager;
    }

    CollectibleItem Item(string id, Vector3 at, GameObject hover = null)
    {
        CollectibleItem item = Stage.Add<CollectibleItem>(id);
        // A 0.3-unit box gives the item something the look check can hit. It is small enough that
        // a 40-degree turn at 2 units away misses it.
        item.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
        item.transform.position = at;
        // hoverIndicator may be null, as it is for the items added later in the first test.
        Stage.Wire(item, ("collectibleID", id), ("paperSound", paper), ("hoverIndicator", hover));
        item.gameObject.SetActive(true);
        return item;
    }

    [Fact]
    public void LookingAtAnOrigamiAndPressingEOrClickingCollectsIt()
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        Manager();
        CollectibleNotification notification = Stage.Add<CollectibleNotification>("Notification");
        TextMeshProUGUI text = Stage.Ui<TextMeshProUGUI>();
        CanvasGroup group = Stage.Ui<CanvasGroup>();
        Host.Set(notification, "notificationText", text);
        Host.Set(notification, "notificationGroup", group);
        notification.gameObject.SetActive(true);
        GameObject hover = new GameObject("Hover");
        // Placed 2 units straight ahead at a height of 1.6, so the hover indicator lights on the
        // very first frame without turning.
        CollectibleItem rat = Item("rat", new Vector3(0, 1.6f, 2), hover);
        Host.Frame();
        Assert.True(hover.activeSelf);

        // Turning 40 degrees away hides the indicator and makes E do nothing, so a pickup needs
        // the item in view.
        rig.player.transform.rotation = Quaternion.Euler(0, 40, 0);
        Host.Frame();
        Assert.False(hover.activeSelf);
        Host.Press(Keyboard.current.eKey);
        Host.Frame();
        Assert.Equal(0, manager.CollectedCount);

        rig.player.transform.rotation = Quaternion.identity;
        Host.Frame();
        Host.Press(Keyboard.current.eKey);
        Host.Frame();
        Assert.False(hover.activeSelf);
        Assert.True(manager.IsCollected("rat"));
        // A pickup plays the item's note at 0.5 and then the paper rustle at 0.6, in that order.
        Assert.Equal(new[] { (notes[0], 0.5f), (paper, 0.6f) }, Host.Heard.ToArray());
        Assert.Equal("Оригами добавлено в журнал (1 / 3)", text.text);
        // 0.15 s into the notification fade the alpha is about half, and by 0.55 s it is full.
        // Meanwhile the item shrinks below half scale and is switched off.
        Host.Run(0.15f);
        Assert.InRange(group.alpha, 0.3f, 0.7f);
        Host.Run(0.4f);
        Assert.Equal(1f, group.alpha);
        Assert.True(rat.transform.localScale.x < 0.5f);
        Assert.False(rat.gameObject.activeSelf);
        // About 2.95 s after the pickup, the notification has faded out and its text is cleared.
        // So far only the any event has fired.
        Host.Run(2.4f);
        Assert.Equal((0f, ""), (group.alpha, text.text));
        Assert.Equal((1, 0, 0), (any, animals, all));

        // A second item with an already collected ID switches itself off, so it cannot be picked
        // up again. The left click therefore collects ox, which completes the animals.
        CollectibleItem again = Item("rat", new Vector3(0, 1.6f, 3));
        Item("ox", new Vector3(0, 1.6f, 2));
        Host.Frame();
        Assert.False(again.gameObject.activeSelf);
        Host.Press(Mouse.current.leftButton);
        Host.Frame();
        Assert.Equal("Оригами добавлено в журнал (2 / 3)", text.text);
        Assert.Equal((2, 1, 0), (any, animals, all));
        Assert.True(manager.AllAnimalsCollected);

        // An empty ID and a repeat of ox are both ignored: the count stays at 2 and no event
        // fires. Collecting crane then fires any and all once each.
        manager.Collect("");
        manager.Collect("ox");
        Assert.Equal(2, manager.CollectedCount);
        manager.Collect("crane");
        Assert.Equal((3, 1, 1), (any, animals, all));
        // ResetProgress empties the collection and clears the animals flag.
        manager.ResetProgress();
        Assert.Equal(0, manager.CollectedCount);
        Assert.False(manager.AllAnimalsCollected);
    }

    [Fact]
    public void TheCraneAppearsOnceWhenTheAnimalsAreCollected()
    {
        Host.Reset();
        Manager();
        GameObject crane = new GameObject("Crane");
        AudioClip appear = Stage.Clip("appear");
        CraneSpawner spawner = Stage.Add<CraneSpawner>("Chair");
        Host.Set(spawner, "craneObject", crane);
        Host.Set(spawner, "appearSound", appear);
        spawner.gameObject.SetActive(true);
        Host.Frame();
        // The crane stays hidden after rat alone and is shown on the frame after ox completes the
        // animals.
        Assert.False(crane.activeSelf);
        manager.Collect("rat");
        Host.Frame();
        Assert.False(crane.activeSelf);
        manager.Collect("ox");
        Host.Frame();
        Assert.True(crane.activeSelf);
        // Once hidden by hand, the crane stays off. The spawner shows it once and plays the appear
        // sound once, at 0.5.
        crane.SetActive(false);
        Host.Run(0.5f);
        Assert.False(crane.activeSelf);
        Assert.Equal(new[] { (appear, 0.5f) }, Host.Heard.ToArray());
    }

    [Fact]
    public void TheJournalShowsWhatIsFoldedAndPlaysTheLullabyOnce()
    {
        Host.Reset();
        Manager();
        GameObject panel = Stage.Make("Journal");
        CollectibleJournal journal = panel.AddComponent<CollectibleJournal>();
        CollectibleJournal.SlotUI[] slots = new CollectibleJournal.SlotUI[3];
        // Each slot gets its own icon, button and background. Slot order follows the ID order rat,
        // ox, crane.
        for (int i = 0; i < 3; i++) slots[i] = new CollectibleJournal.SlotUI { icon = Stage.Ui<Image>(), button = Stage.Ui<Button>(), background = Stage.Ui<Image>() };
        TextMeshProUGUI title = Stage.Ui<TextMeshProUGUI>(), subtitle = Stage.Ui<TextMeshProUGUI>(), progress = Stage.Ui<TextMeshProUGUI>();
        TextMeshProUGUI thoughtTitle = Stage.Ui<TextMeshProUGUI>(), thought = Stage.Ui<TextMeshProUGUI>(), label = Stage.Ui<TextMeshProUGUI>();
        GameObject thoughtPanel = new GameObject("Thought");
        Button play = Stage.Ui<Button>();
        AudioSource source = Stage.Ui<AudioSource>();
        AudioClip lullaby = Stage.Clip("lullaby", 3f);
        Stage.Wire(journal, ("slots", slots), ("titleText", title), ("subtitleText", subtitle), ("progressText", progress),
            ("thoughtTitleText", thoughtTitle), ("thoughtText", thought), ("thoughtPanel", thoughtPanel), ("playLullabyButton", play),
            ("playButtonLabel", label), ("journalAudioSource", source), ("fullLullabyClip", lullaby));
        JournalOpenButton opener = Stage.Add<JournalOpenButton>("Open");
        Host.Set(opener, "journalPanel", panel);
        Host.Set(opener, "journal", journal);
        opener.gameObject.SetActive(true);
        // Only ox, at index 1, is collected when the journal first opens.
        manager.Collect("ox");

        opener.OpenJournal();
        Host.Frame();
        Assert.True(panel.activeSelf);
        // The progress text counts what is folded. The subtitle ends with a line that changes once
        // all three are in.
        Assert.Equal(("МОБИЛЬ", "Сложено: 1 из 3"), (title.text, progress.text));
        Assert.EndsWith("Не успела.", subtitle.text);
        // Only collected slots are clickable. Collected icons stay white, while missing ones are
        // dimmed to 0.3 grey on a 0.15 grey background.
        Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(slots, s => s.button.interactable));
        Assert.Equal(Color.white, slots[1].icon.color);
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), slots[0].icon.color);
        Assert.Equal(new Color(0.15f, 0.15f, 0.15f, 1f), slots[2].background.color);
        Assert.False(thoughtPanel.activeSelf);
        // The lullaby button stays off, with its not-assembled label, until everything is
        // collected.
        Assert.Equal((false, "Мобиль не собран"), (play.interactable, label.text));

        // Clicking a missing slot shows nothing. Clicking ox opens the thought with its name, its
        // note name in rich-text size, colour and italic tags, and its thought. It also plays ox's
        // note at 0.5.
        slots[0].button.onClick.Invoke();
        Assert.False(thoughtPanel.activeSelf);
        slots[1].button.onClick.Invoke();
        Assert.True(thoughtPanel.activeSelf);
        Assert.Equal("Бык <size=30><color=#960000><i>— Ре</i></color></size>", thoughtTitle.text);
        Assert.Equal("Упрямый.", thought.text);
        Assert.Equal((notes[1], 0.5f), Host.Heard[0]);
        play.onClick.Invoke();
        // Play does nothing while the mobile is incomplete.
        Assert.False(source.isPlaying);

        manager.Collect("rat");
        manager.Collect("crane");
        // Closing and reopening refreshes the texts, so the completed progress and subtitle lines
        // appear.
        opener.CloseJournal();
        Assert.False(panel.activeSelf);
        opener.OpenJournal();
        Assert.Equal("Ты сложил его. Так, как она хотела. Только позже.", progress.text);
        Assert.EndsWith("Только позже.", subtitle.text);
        slots[2].button.onClick.Invoke();
        // With an empty note name, the title is the name alone, without the tags.
        Assert.Equal("Журавль", thoughtTitle.text);
        Assert.Equal((true, "Прослушать"), (play.interactable, label.text));

        // Starting the lullaby disables the button, shows the playing label and plays the full
        // clip at 0.6 through the journal's source.
        play.onClick.Invoke();
        Assert.Equal((false, "♪ Играет…"), (play.interactable, label.text));
        Assert.True(source.isPlaying);
        Assert.Equal((lullaby, 0.6f), Host.Heard[Host.Heard.Count - 1]);
        Host.Run(1f);
        // Closing the journal mid-play stops the source. Reopening offers the button again, since
        // the lullaby never finished.
        opener.CloseJournal();
        Assert.False(source.isPlaying);
        opener.OpenJournal();
        Assert.Equal((true, "Прослушать"), (play.interactable, label.text));

        // The 3-second clip is timed without the time scale: with the scale at 0, the label still
        // changes just after 3 s. A finished lullaby leaves the button off for good, so the last
        // click plays nothing and the clip has been heard twice in all.
        play.onClick.Invoke();
        Time.timeScale = 0f;
        Host.Run(3.05f);
        Assert.Equal("♪ Играет…", label.text);
        Host.Run(0.1f);
        Assert.Equal((false, "Мобиль собран"), (play.interactable, label.text));
        play.onClick.Invoke();
        Assert.Equal(2, Stage.TimesHeard(lullaby));
    }

    [Fact]
    public void EscapePausesAndResumesAfterClosingWhatIsOpen()
    {
        Host.Reset();
        GameState.IsDialogueActive = false;
        Rig rig = new Rig();
        MouseLookNew look = rig.player.AddComponent<MouseLookNew>();
        rig.Start();
        PauseManager pause = Stage.Add<PauseManager>("Pause");
        // New GameObjects start active, so the journal and warning panels begin open, unlike the
        // pause panel.
        GameObject pausePanel = new GameObject("PausePanel"), journal = new GameObject("Journal"), warning = new GameObject("Warning");
        pausePanel.SetActive(false);
        AudioClip heartbeat = Stage.Clip("pause heartbeat");
        AudioMixer mixer = new AudioMixer();
        Stage.Wire(pause, ("pausePanel", pausePanel), ("journalPanel", journal), ("exitWarningPanel", warning), ("mouseLook", look),
            ("audioMixer", mixer), ("pauseHeartbeatClip", heartbeat));
        pause.gameObject.SetActive(true);
        Host.Frame();
        // The exit warning is hidden on the first frame.
        Assert.False(warning.activeSelf);

        // The first Escape closes the journal without pausing; the second one pauses.
        Stage.Press(Keyboard.current.escapeKey);
        Assert.False(journal.activeSelf || pausePanel.activeSelf);
        Stage.Press(Keyboard.current.escapeKey);
        // Pausing shows the panel, pauses the audio listener, sets the time scale to 0, frees and
        // shows the cursor, disables the mouse look and plays the heartbeat clip at 0.25.
        Assert.True(pausePanel.activeSelf && AudioListener.pause && Cursor.visible);
        Assert.Equal((0f, CursorLockMode.None), (Time.timeScale, Cursor.lockState));
        Assert.False(look.enabled);
        Assert.Equal((heartbeat, 0.25f), Host.Heard[Host.Heard.Count - 1]);
        // With the time scale at 0, Time.time does not move over a second of frames.
        float now = Time.time;
        Host.Run(1f);
        Assert.Equal(now, Time.time);

        pause.RequestQuitToMainMenu();
        Assert.True(warning.activeSelf);
        // Escape closes an open exit warning first and leaves the game paused.
        Stage.Press(Keyboard.current.escapeKey);
        Assert.False(warning.activeSelf);
        Assert.True(pausePanel.activeSelf);
        pause.RequestQuitToMainMenu();
        pause.CancelQuit();
        Assert.False(warning.activeSelf);

        // While a dialogue is active, Escape does not resume.
        GameState.IsDialogueActive = true;
        Stage.Press(Keyboard.current.escapeKey);
        Assert.True(pausePanel.activeSelf);
        GameState.IsDialogueActive = false;
        // Resuming undoes each pause effect: scale 1, cursor locked and hidden, audio on, mouse
        // look enabled.
        Stage.Press(Keyboard.current.escapeKey);
        Assert.False(pausePanel.activeSelf || AudioListener.pause || Cursor.visible);
        Assert.Equal((1f, CursorLockMode.Locked), (Time.timeScale, Cursor.lockState));
        Assert.True(look.enabled);

        // The mixer takes 20·log10 of the slider value in decibels: 1 gives 0 dB and 0.5 gives
        // about -6.02 dB. 0 is first raised to 0.001, which gives -60 dB.
        pause.SetVolume(1f);
        Assert.True(mixer.GetFloat("MasterVolume", out float db) && db == 0f);
        pause.SetVolume(0.5f);
        mixer.GetFloat("MasterVolume", out db);
        Assert.Equal(-6.02f, db, 2);
        pause.SetVolume(0f);
        mixer.GetFloat("MasterVolume", out db);
        Assert.Equal(-60f, db, 3);
        // The saved volume is the raised 0.001, not the 0 passed in.
        Assert.Equal(0.001f, PlayerPrefs.GetFloat("MasterVolume"));

        // Pauses again, so QuitToMainMenu has to restore time scale 1 and unpause the audio as it
        // loads MainMenuScene.
        Stage.Press(Keyboard.current.escapeKey);
        pause.QuitToMainMenu();
        Assert.Equal((1f, false), (Time.timeScale, AudioListener.pause));
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WithoutAnExitWarningQuittingToTheMenuIsImmediate()
    {
        Host.Reset();
        PauseManager pause = Stage.Add<PauseManager>("Pause");
        pause.gameObject.SetActive(true);
        // With no exit warning wired, the request loads MainMenuScene at once.
        pause.RequestQuitToMainMenu();
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }
}
