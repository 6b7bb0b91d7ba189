using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Stage
{
    /// <summary>A new inactive object, so its scripts wake only when a test activates it.</summary>
    public static GameObject Make(string name = "Object")
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    public static T Add<T>(string name = "Object") where T : Component => Make(name).AddComponent<T>();

    /// <summary>A new active UI element or component on an object of its own.</summary>
    public static T Ui<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    /// <summary>Presses the control and runs the frame that sees it.</summary>
    public static void Press(UnityEngine.InputSystem.ButtonControl control)
    {
        Host.Press(control);
        Host.Frame();
    }

    /// <summary>Sets several serialized fields, as a scene file would.</summary>
    public static T Wire<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) Host.Set(target, field, value);
        return target;
    }

    public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    public static bool WasHeard(AudioClip clip) => Host.Heard.Exists(s => s.clip == clip);

    public static int TimesHeard(AudioClip clip) => Host.Heard.FindAll(s => s.clip == clip).Count;

    /// <summary>A heartbeat with its AudioSource on that object, beating with the given clip.</summary>
    public static HeartbeatController Heart(GameObject on, AudioClip beat)
    {
        on.AddComponent<AudioSource>();
        return Wire(on.AddComponent<HeartbeatController>(), ("heartbeatClips", new[] { beat }));
    }

    /// <summary>A subtitle manager with its text and a default style; gives the text.</summary>
    public static TMPro.TextMeshProUGUI Subtitles(SubtitleStyle style = null, TMPro.TextMeshProUGUI echo = null)
    {
        SubtitleManager subtitles = Add<SubtitleManager>("Subtitles");
        subtitles.subtitleText = new GameObject("Subtitle").AddComponent<TMPro.TextMeshProUGUI>();
        subtitles.echoText = echo;
        subtitles.defaultStyle = style ?? ScriptableObject.CreateInstance<SubtitleStyle>();
        subtitles.gameObject.SetActive(true);
        return subtitles.subtitleText;
    }

    /// <summary>Runs frames until the condition holds, for at most that long; tells whether it came.</summary>
    public static bool Until(System.Func<bool> condition, float seconds)
    {
        for (float end = Time.time + seconds; !condition(); Host.Frame())
            if (Time.time >= end) return false;
        return true;
    }

    /// <summary>What the console printed while the action ran.</summary>
    public static string Log(System.Action action)
    {
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>A trigger box, inactive, with one script on it.</summary>
    public static T Zone<T>(Vector3 position, float size = 2f) where T : Component
    {
        GameObject zone = Make(typeof(T).Name);
        BoxCollider box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * size;
        zone.transform.position = position;
        return zone.AddComponent<T>();
    }

    /// <summary>An object kept under an inactive root, as a prefab is kept out of the scene.</summary>
    public static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(Make("Prefabs").transform, false);
        return prefab;
    }
}

/// <summary>The player as the hallway has it: a floor, the body with its box and movement, the main camera as its child.</summary>
class Rig
{
    public GameObject player, camera;
    public Rigidbody body;
    public PlayerMovement movement;

    public Rig()
    {
        GameObject floor = Stage.Make("Floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.SetActive(true);

        player = Stage.Make("Player");
        player.tag = "Player";
        movement = player.AddComponent<PlayerMovement>();
        body = player.GetComponent<Rigidbody>();
        BoxCollider box = player.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1, 0);
        box.size = new Vector3(0.5f, 2, 0.5f);

        camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
    }

    public Rig Start()
    {
        player.SetActive(true);
        Host.Frame();
        return this;
    }

    public void Walk(UnityEngine.InputSystem.ButtonControl key, float seconds)
    {
        Host.Hold(key, true);
        Host.Run(seconds);
        Host.Hold(key, false);
    }
}
