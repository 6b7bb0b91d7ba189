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
