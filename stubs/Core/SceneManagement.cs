// Stand-in for Unity's SceneManager: scenes are built by code the host registers under each scene's name.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal static readonly Scene DontDestroyOnLoad = new Scene("DontDestroyOnLoad", -1);
        internal readonly int handle;

        internal Scene(string name, int handle) { this.name = name; this.handle = handle; }

        public string name { get; }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Loads at the start of the next frame, as Unity's synchronous load does.</summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Reset() { sceneLoaded = null; active = default; }
    }
}
