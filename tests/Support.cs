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

    public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    public static bool WasHeard(AudioClip clip) => Host.Heard.Exists(s => s.clip == clip);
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
