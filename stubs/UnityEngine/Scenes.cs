// Stand-in for the Unity engine: scene loading. There are no scene files; the host builds a scene's
// objects when sceneLoaded is raised.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every object, makes the scene active and raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.DestroyAll();
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
