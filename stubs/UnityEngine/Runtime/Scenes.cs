// Part of the Unity engine stand-in: the scene registry (scenes the host registered), loaded scenes, the active scene and DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public string Path;
        public int BuildIndex = -1;
        public bool IsLoaded;
        public bool IsDontDestroyOnLoad;

        public Scene AsScene() { return new Scene(Handle); }

        public List<GameObject> GetRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Registry.LiveGameObjects())
                if ((object)go.m_Transform.m_Parent == null && go.m_Scene == this) roots.Add(go);
            return roots;
        }
    }

    internal static class Scenes
    {
        sealed class Registered
        {
            public string Name;
            public Action Setup;
        }

        sealed class PendingOp
        {
            public int Index = -1;          // scene to load (registration index), or -1 for an unload
            public SceneData Unload;
            public LoadSceneMode Mode;
            public AsyncOperation Op;       // null for a synchronous LoadScene
            public int QueuedFrame;
        }

        static readonly List<Registered> s_Registered = new List<Registered>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        static readonly List<PendingOp> s_Pending = new List<PendingOp>();
        static int s_NextHandle = 1;
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static SceneData s_Creating;

        internal static void Reset()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
            s_ByHandle.Clear();
            s_Pending.Clear();
            s_NextHandle = 1;
            s_Active = null;
            s_DontDestroy = null;
            s_Creating = null;
        }

        internal static SceneData Active { get { return s_Active; } }
        internal static List<SceneData> LoadedScenes() { return new List<SceneData>(s_Loaded); }

        internal static SceneData ByHandle(int handle)
        {
            SceneData d;
            return s_ByHandle.TryGetValue(handle, out d) ? d : null;
        }

        internal static void Register(string name, Action setup)
        {
            foreach (Registered r in s_Registered)
                if (r.Name == name) { r.Setup = setup; return; }
            s_Registered.Add(new Registered { Name = name, Setup = setup });
        }

        static SceneData NewScene(string name, int buildIndex)
        {
            // Here the path is always built from the registered name as
            // Assets/Scenes/<name>.unity; only the DontDestroyOnLoad scene later clears it. Unity
            // reports the path where the scene asset actually lies.
            SceneData d = new SceneData { Handle = s_NextHandle++, Name = name, Path = "Assets/Scenes/" + name + ".unity", BuildIndex = buildIndex };
            s_ByHandle[d.Handle] = d;
            return d;
        }

        internal static SceneData CreateEmpty(string name)
        {
            SceneData d = NewScene(name, -1);
            d.IsLoaded = true;
            s_Loaded.Add(d);
            return d;
        }

        // The scene a new root object goes to: the scene being set up, else the active one (an empty "Untitled" scene if none was loaded yet).
        internal static SceneData SceneForNewObject()
        {
            if (s_Creating != null) return s_Creating;
            if (s_Active == null)
            {
                s_Active = CreateEmpty("Untitled");
            }
            return s_Active;
        }

        internal static void SetActive(SceneData d)
        {
            if (d == s_Active) return;
            s_Active = d;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (s_DontDestroy == null)
            {
                s_DontDestroy = NewScene("DontDestroyOnLoad", -1);
                s_DontDestroy.Path = "";
                s_DontDestroy.IsLoaded = true;
                s_DontDestroy.IsDontDestroyOnLoad = true;
            }
            go.m_Scene = s_DontDestroy;
        }

        static int ResolveNameQuiet(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            string n = name.Replace('\\', '/');
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            int slash = n.LastIndexOf('/');
            string shortName = slash >= 0 ? n.Substring(slash + 1) : n;
            for (int i = 0; i < s_Registered.Count; i++)
                if (string.Equals(s_Registered[i].Name, n, StringComparison.OrdinalIgnoreCase)) return i;
            for (int i = 0; i < s_Registered.Count; i++)
                if (string.Equals(s_Registered[i].Name, shortName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal static int ResolveName(string name)
        {
            int i = ResolveNameQuiet(name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return i;
        }

        internal static int ResolveIndex(int index)
        {
            if (index < 0 || index >= s_Registered.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + index);
                return -1;
            }
            return index;
        }

        internal static void QueueLoad(int index, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0) return;
            s_Pending.Add(new PendingOp { Index = index, Mode = mode, Op = op, QueuedFrame = Time.frameCount });
        }

        internal static AsyncOperation QueueUnload(SceneData d)
        {
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new PendingOp { Unload = d, Op = op, QueuedFrame = Time.frameCount });
            return op;
        }

        // Start of a frame: synchronous LoadScene calls made before take effect ("loads in the next frame").
        internal static void ProcessSynchronousLoads()
        {
            while (true)
            {
                PendingOp next = null;
                foreach (PendingOp p in s_Pending)
                    if (p.Op == null && p.QueuedFrame < Time.frameCount) { next = p; break; }
                if (next == null) return;
                s_Pending.Remove(next);
                LoadNow(next.Index, next.Mode);
            }
        }

        // End of a frame: async loads/unloads progress; each completes on a frame after it was asked for, in order.
        internal static void ProcessAsync()
        {
            while (true)
            {
                PendingOp p = null;
                foreach (PendingOp q in s_Pending)
                    if (q.Op != null) { p = q; break; }
                if (p == null) return;
                if (p.QueuedFrame >= Time.frameCount) return;
                if (p.Unload != null)
                {
                    s_Pending.Remove(p);
                    if (p.Unload.IsLoaded) UnloadNow(p.Unload);
                    p.Op.Complete();
                    continue;
                }
                if (!p.Op.allowSceneActivation)
                {
                    p.Op.m_Progress = 0.9f;
                    return;
                }
                s_Pending.Remove(p);
                p.Op.m_Progress = 0.9f;
                LoadNow(p.Index, p.Mode);
                p.Op.Complete();
            }
        }

        internal static SceneData LoadNow(int index, LoadSceneMode mode)
        {
            Registered reg = s_Registered[index];
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Loaded.ToArray()) UnloadNow(old);
            }
            SceneData d = NewScene(reg.Name, index);
            s_Loaded.Add(d);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = d;

            Lifecycle.BeginDefer();
            SceneData previousCreating = s_Creating;
            s_Creating = d;
            try
            {
                if (reg.Setup != null) reg.Setup();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Creating = previousCreating;
                d.IsLoaded = true;
                Lifecycle.EndDefer();
            }
            Time.OnSceneLoaded();
            return d;
        }

        internal static void UnloadNow(SceneData d)
        {
            foreach (GameObject go in Registry.LiveGameObjects())
                if ((object)go.m_Transform.m_Parent == null && go.m_Scene == d) Lifecycle.DestroyNow(go);
            d.IsLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            s_ByHandle.Remove(d.Handle);
        }
    }
}
