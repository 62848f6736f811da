// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads the scenes the host registered (their setup creates the scene's objects).
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int sceneCount { get { return Scenes.LoadedScenes().Count; } }

        public static Scene GetActiveScene() { return Scenes.Active == null ? new Scene() : Scenes.Active.AsScene(); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.IsLoaded || d.IsDontDestroyOnLoad) return false;
            Scenes.SetActive(d);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            var list = Scenes.LoadedScenes();
            if (index < 0 || index >= list.Count) throw new ArgumentException("The scene index is out of range.");
            return list[index].AsScene();
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in Scenes.LoadedScenes())
                if (d.Name == name || d.Path == name) return d.AsScene();
            return new Scene();
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Scenes.QueueLoad(Scenes.ResolveName(sceneName), mode, null); }
        /// <summary>
        /// The returned Scene is always the default, invalid one, unlike Unity, which returns a
        /// handle to the scene being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            Scenes.QueueLoad(Scenes.ResolveName(sceneName), parameters.loadSceneMode, null);
            return new Scene();
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Scenes.QueueLoad(Scenes.ResolveIndex(sceneBuildIndex), mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Scenes.QueueLoad(Scenes.ResolveName(sceneName), mode, op);
            return op;
        }
        /// <summary>
        /// Only the load mode is passed on and localPhysicsMode is ignored, unlike Unity, which
        /// gives the loaded scene its own local physics scene when a physics mode is requested.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadSceneAsync(sceneName, parameters.loadSceneMode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Scenes.QueueLoad(Scenes.ResolveIndex(sceneBuildIndex), mode, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene, UnloadSceneOptions.None); }
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) { return UnloadSceneAsync(GetSceneByName(sceneName), options); }
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            SceneData d = scene.Data;
            if (d == null || !d.IsLoaded || d.IsDontDestroyOnLoad)
            {
                Debug.LogWarning("Scene to unload is invalid");
                return null;
            }
            if (Scenes.LoadedScenes().Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + d.Name + ", is not supported.");
                return null;
            }
            return Scenes.QueueUnload(d);
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName)
        {
            SceneData d = GetSceneByName(sceneName).Data;
            if (d == null) return false;
            Scenes.UnloadNow(d);
            return true;
        }
    }
}
