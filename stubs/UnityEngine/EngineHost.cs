// Host-facing part of the Unity engine stand-in (not in Unity): what the player program does — registering scenes and resources, stepping frames, reading Quit; used by host/ and tests/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string s_PersistentDataPath;

        // Hooks for other parts of the engine stand-in (input, physics, animation): run once a frame at the named point.
        public static event Action BeforeUpdate;     // start of the frame, before Start/FixedUpdate/Update (input is read here)
        public static event Action PhysicsStep;      // after FixedUpdate scripts (physics simulation and trigger messages)
        public static event Action AfterUpdate;      // after Update, coroutines and Invoke, before LateUpdate (animation/particles/tweens advance)
        public static event Action AfterFrame;       // end of the frame, after destroys and scene loads (per-frame input state is reset)
        public static event Action OnReset;          // Reset() was called: clear static state of other stand-in parts

        // Runs the hook once a frame at the start of Step (after Time advances, before Start/FixedUpdate/Update). Survives Reset().
        public static void RegisterFrameStartHook(Action hook)
        {
            if (hook != null) BeforeUpdate += hook;
        }

        // Runs the hook at the end of every Reset() (other stand-in parts clear their static state). Survives Reset().
        public static void RegisterResetHook(Action hook)
        {
            if (hook != null) OnReset += hook;
        }

        // Where log lines go (default: standard output). Tests may replace it to capture the log.
        public static Action<LogType, string> LogSink = DefaultLogSink;

        public static bool QuitRequested { get; set; }
        public static int ExitCode { get; set; }
        public static bool IsDebugBuild { get; set; }
        public static string ApplicationVersion { get; set; } = "1.0.0";
        public static string ProductName { get; set; } = "Game";
        public static string CompanyName { get; set; } = "Company";
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;

        // Folder for Application.persistentDataPath: the env var GAME_PERSISTENT_DATA_PATH if set, else <cwd>/persistent.
        public static string PersistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_PersistentDataPath))
                {
                    string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                    s_PersistentDataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                }
                return s_PersistentDataPath;
            }
            set
            {
                s_PersistentDataPath = value;
                PlayerPrefs.Unload();
            }
        }

        static void DefaultLogSink(LogType type, string text)
        {
            Console.Out.WriteLine(text);
        }

        internal static void WriteLog(LogType type, string message, Exception exception)
        {
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "Warning: "; break;
                case LogType.Error: prefix = "Error: "; break;
                case LogType.Assert: prefix = "Assert: "; break;
                case LogType.Exception: prefix = "Exception: "; break;
                default: prefix = ""; break;
            }
            string line = exception != null ? prefix + TrimEngineFrames(exception.ToString()) : prefix + message;
            Action<LogType, string> sink = LogSink;
            if (sink != null) sink(type, line);
        }

        // Drops the reflection frames of the engine's message calls from a stack trace (they say nothing about the game).
        static string TrimEngineFrames(string text)
        {
            string[] lines = text.Split('\n');
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string l in lines)
            {
                string t = l.TrimStart();
                if (t.StartsWith("at System.Reflection.") || t.StartsWith("at System.RuntimeMethodHandle.") || t.StartsWith("--- End of inner exception stack trace ---")) continue;
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(l.TrimEnd('\r'));
            }
            return sb.ToString();
        }

        // Destroys everything and clears scenes, resources, time, random and registries (between test boots).
        public static void Reset()
        {
            foreach (GameObject go in Registry.AllGameObjectsRaw.ToArray())
                if (!go.m_Destroyed) MarkDestroyed(go);
            foreach (ScriptableObject so in Registry.AllScriptableObjects.ToArray()) so.m_Destroyed = true;
            Registry.Reset();
            Lifecycle.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            MainThreadContext.Instance.Clear();
            Scenes.Reset();
            Resources.Reset();
            Time.Reset();
            Random.Reset();
            PlayerPrefs.Unload();
            Screen.Reset();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            QuitRequested = false;
            ExitCode = 0;
            s_QuitNotified = false;
            Raise(OnReset);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        public static void RegisterScene(string name, Action setup) { Scenes.Register(name, setup); }

        // Loads a registered scene at once (Single or Additive), without waiting for a frame; for the host's first scene.
        public static Scene LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int i = Scenes.ResolveName(name);
            if (i < 0) return new Scene();
            Scene loaded = new Scene();
            MainThreadContext.Run(() => loaded = Scenes.LoadNow(i, mode).AsScene());
            return loaded;
        }

        // Everything created inside this scope is a prefab asset: in no scene, never awoken, found by no Find; Instantiate it to use it.
        public static IDisposable BuildingPrefabs()
        {
            Registry.s_BuildingPrefabs++;
            return new Scope(() => Registry.s_BuildingPrefabs--);
        }

        // Creates one prefab asset root object (children parented under it are part of the prefab).
        public static GameObject CreatePrefab(string name)
        {
            using (BuildingPrefabs()) return new GameObject(name);
        }

        sealed class Scope : IDisposable
        {
            Action m_End;
            public Scope(Action end) { m_End = end; }
            public void Dispose()
            {
                Action e = m_End;
                m_End = null;
                if (e != null) e();
            }
        }

        // Calls the static methods marked [RuntimeInitializeOnLoadMethod] with that load type (AfterSceneLoad is the attribute's default).
        public static void RunRuntimeInitializeMethods(Assembly asm, RuntimeInitializeLoadType loadType)
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            foreach (Type t in types)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || a.loadType != loadType || m.GetParameters().Length != 0) continue;
                    MainThreadContext.Run(() => Lifecycle.Call(null, m));
                }
            }
        }

        static bool s_QuitNotified;

        // One frame, in Unity's order.
        public static void Step() { MainThreadContext.Run(StepFrame); }

        static void StepFrame()
        {
            Time.BeginFrame();
            Scenes.ProcessSynchronousLoads();
            Raise(BeforeUpdate);
            Lifecycle.RunPendingStarts();

            for (int i = 0; i < 8 && Time.TryBeginFixedStep(); i++)
            {
                try
                {
                    Lifecycle.RunFixedUpdate();
                    Raise(PhysicsStep);
                    Coroutines.RunFixedPhase();
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            Lifecycle.RunUpdate();
            Coroutines.RunUpdatePhase();
            MainThreadContext.Instance.Execute();
            Invokes.Run();
            Raise(AfterUpdate);
            Lifecycle.RunLateUpdate();
            Coroutines.RunEndOfFramePhase();
            Lifecycle.ProcessDestroyQueue();
            Scenes.ProcessAsync();
            Raise(AfterFrame);

            if (QuitRequested && !s_QuitNotified)
            {
                s_QuitNotified = true;
                Lifecycle.Broadcast("OnApplicationQuit", null);
            }
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        // Steps until the condition holds or maxFrames pass; returns whether it held.
        public static bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Delegate d in a.GetInvocationList())
            {
                try { ((Action)d)(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
