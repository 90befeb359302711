// Stand-in for the Unity engine's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes built in code via EngineHost.RegisterScene.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    // The engine's record of a loaded scene (not Unity API).
    internal sealed class SceneData
    {
        internal string name;
        internal int handle;
        internal bool loaded = true;
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null && data.loaded;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        // Takes effect at the end of the current frame (or of the next Step).
        public static void LoadScene(string sceneName)
        {
            if (!Engine.sceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Engine.pendingScene = sceneName;
        }

        internal static void ClearHandlers() => sceneLoaded = null;

        internal static void RaiseLoaded(Scene scene)
        {
            try { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
            catch (System.Exception ex) { Debug.LogException(ex); }
        }
    }
}
