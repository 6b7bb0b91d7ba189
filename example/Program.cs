// The start: plays the engine's part for the beginning of the game. On each scene load it builds that
// scene's objects as the scene file would, then it gives a short fixed run of a player's input and
// prints what shows on screen after each step. Clips are silent placeholders.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static readonly List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
    static Button startButton, enterButton;
    static GameObject player;

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>A script on a new inactive object, so that it wakes only once its fields are set.</summary>
    static T Script<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static TextMeshProUGUI Label(string name, string text, GameObject parent = null)
    {
        TextMeshProUGUI label = new GameObject(name).AddComponent<TextMeshProUGUI>();
        if (parent != null) label.transform.SetParent(parent.transform, false);
        label.text = text;
        texts.Add(label);
        return label;
    }

    static GameObject Panel(string name, string text)
    {
        GameObject panel = new GameObject(name);
        panel.AddComponent<Image>();
        Label(name + " Text", text, panel);
        return panel;
    }

    static Button Button(string text, GameObject parent = null)
    {
        Button button = new GameObject(text).AddComponent<Button>();
        if (parent != null) button.transform.SetParent(parent.transform, false);
        Label(text + " Label", text, button.gameObject);
        return button;
    }

    static void MainMenuScene()
    {
        new GameObject("Canvas").AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        Label("Title", "Главное меню");
        startButton = Button("Начать игру");
        Button credits = Button("Титры"), reset = Button("Сбросить прогресс"), quit = Button("Выход");
        GameObject results = Panel("Results", "");

        MainMenu menu = Script<MainMenu>("MainMenu");
        Host.Set(menu, "creditsButton", credits.gameObject);
        Host.Set(menu, "resetProgressButton", reset.gameObject);
        Host.Set(menu, "resultsPanel", results);
        Host.Set(menu, "resultsText", results.GetComponentInChildren<TextMeshProUGUI>());
        Host.Set(menu, "resetWarningPanel", Panel("Reset Warning", "Сбросить весь прогресс?"));
        Host.Set(menu, "quitWarningPanel", Panel("Quit Warning", "Выйти из игры?"));
        startButton.onClick.AddListener(menu.StartGame);
        credits.onClick.AddListener(menu.OpenCredits);
        reset.onClick.AddListener(menu.RequestResetProgress);
        quit.onClick.AddListener(menu.RequestQuitGame);
        menu.gameObject.SetActive(true);

        GameObject panel = Panel("Exposition", "Экспозиция");
        enterButton = Button("Войти в дом", panel);
        ExpositionManager exposition = Script<ExpositionManager>("ExpositionManager");
        Host.Set(exposition, "expositionPanel", panel);
        Host.Set(exposition, "expositionText", panel.GetComponentInChildren<TextMeshProUGUI>());
        Host.Set(exposition, "doorSound", Clip("Дверь", 1.2f));
        enterButton.onClick.AddListener(exposition.StartGameWithFade);
        exposition.gameObject.SetActive(true);
    }

    static void Hallway()
    {
        GameObject floor = new GameObject("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        floor.transform.position = new Vector3(0, -0.5f, 0);

        player = new GameObject("Player") { tag = "Player" };
        player.SetActive(false);
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        movement.footstepClips = new[] { Clip("Шаг 1", 0.3f), Clip("Шаг 2", 0.3f) };
        BoxCollider body = player.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(0.5f, 2, 0.5f);
        player.AddComponent<FootstepLight>();
        HeartbeatController heartbeat = player.AddComponent<HeartbeatController>();
        player.AddComponent<AudioSource>();
        Host.Set(heartbeat, "heartbeatClips", new[] { Clip("Удар сердца", 0.4f) });
        MouseLookNew look = player.AddComponent<MouseLookNew>();
        look.playerBody = player.transform;
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();
        player.SetActive(true);

        SubtitleManager subtitles = Script<SubtitleManager>("SubtitleManager");
        subtitles.subtitleText = Label("Subtitle", "");
        subtitles.defaultStyle = ScriptableObject.CreateInstance<SubtitleStyle>();
        subtitles.gameObject.SetActive(true);

        HeadphonesWarning headphones = Script<HeadphonesWarning>("HeadphonesWarning");
        Host.Set(headphones, "warningPanel", Panel("Headphones", "Играйте в наушниках"));
        headphones.gameObject.SetActive(true);

        GameObject pausePanel = Panel("Pause", "Пауза");
        pausePanel.SetActive(false);
        PauseManager pause = Script<PauseManager>("PauseManager");
        Host.Set(pause, "pausePanel", pausePanel);
        Host.Set(pause, "mouseLook", look);
        Host.Set(pause, "pauseHeartbeatClip", Clip("Пульс в паузе", 1f));
        pause.gameObject.SetActive(true);

        string[] ids = { "rat", "ox", "tiger", "rabbit", "dragon", "snake", "horse", "goat", "monkey", "rooster", "dog", "pig", "crane" };
        string[] names = { "Крыса", "Бык", "Тигр", "Кролик", "Дракон", "Змея", "Лошадь", "Коза", "Обезьяна", "Петух", "Собака", "Свинья", "Журавль" };
        CollectibleManager collectibles = Script<CollectibleManager>("CollectibleManager");
        Host.Set(collectibles, "allCollectibleIDs", ids);
        Host.Set(collectibles, "allNames", names);
        Host.Set(collectibles, "allThoughts", System.Array.ConvertAll(names, n => "Мысль: " + n));
        Host.Set(collectibles, "allNotes", System.Array.ConvertAll(names, n => Clip("Нота: " + n, 1f)));
        collectibles.gameObject.SetActive(true);

        CollectibleNotification notification = Script<CollectibleNotification>("CollectibleNotification");
        Host.Set(notification, "notificationText", Label("Notification", ""));
        Host.Set(notification, "notificationGroup", new GameObject("Notification Group").AddComponent<CanvasGroup>());
        notification.gameObject.SetActive(true);

        CollectibleItem rat = Script<CollectibleItem>("Origami: Крыса");
        rat.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        rat.transform.position = new Vector3(0, 1.6f, 7);
        Host.Set(rat, "collectibleID", "rat");
        Host.Set(rat, "paperSound", Clip("Бумага", 0.5f));
        rat.gameObject.SetActive(true);
    }

    static void Show(string step)
    {
        System.Console.WriteLine($"--- {step} [{SceneManager.GetActiveScene().name}, {Time.time:F2} s]");
        texts.RemoveAll(t => t == null);
        foreach (TextMeshProUGUI t in texts)
            if (t.gameObject.activeInHierarchy && t.text != "") System.Console.WriteLine("    на экране: " + t.text.Replace("\n", " / "));
    }

    static void Press(ButtonControl control)
    {
        Host.Press(control);
        Host.Frame();
    }

    static void Main()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "MainMenuScene") MainMenuScene();
            else if (scene.name == "Hallway") Hallway();
        };
        SceneManager.LoadScene("MainMenuScene");
        Host.Frame();
        Show("Главное меню");

        startButton.onClick.Invoke();
        Host.Frame();
        Show("Кнопка «Начать игру»");

        enterButton.onClick.Invoke();
        Host.Run(2f);
        Show("Кнопка «Войти в дом»: затемнение и коридор");

        Host.Run(2f);
        Press(Keyboard.current.spaceKey);
        Show("Пробел на предупреждении о наушниках");

        Host.Hold(Keyboard.current.wKey, true);
        Host.Run(1f);
        Host.Hold(Keyboard.current.wKey, false);
        Host.Run(0.5f);
        Show($"W одну секунду: игрок в {player.transform.position}, услышано звуков: {Host.Heard.Count}");

        Press(Keyboard.current.eKey);
        Host.Run(0.5f);
        Show("E на оригами");

        Press(Keyboard.current.escapeKey);
        Show("Escape: пауза");
        Press(Keyboard.current.escapeKey);
        Show("Escape: игра продолжается");
    }
}
