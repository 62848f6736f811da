// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle to a scene the host registered.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneData Data { get { return Scenes.ByHandle(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public bool IsValid() { return Data != null; }
        public string name
        {
            get { SceneData d = Data; return d == null ? null : d.Name; }
            set { SceneData d = Data; if (d != null) d.Name = value; }
        }
        public string path { get { SceneData d = Data; return d == null ? null : d.Path; } }
        public int buildIndex { get { SceneData d = Data; return d == null ? -1 : d.BuildIndex; } }
        public bool isLoaded { get { SceneData d = Data; return d != null && d.IsLoaded; } }

        public GameObject[] GetRootGameObjects()
        {
            // For an invalid scene this stub returns an empty array, unlike Unity, which throws an
            // ArgumentException.
            SceneData d = Data;
            return d == null ? new GameObject[0] : d.GetRoots().ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            // For an invalid scene this stub just leaves the list empty, unlike Unity, which
            // clears it and then throws an ArgumentException.
            SceneData d = Data;
            if (d != null) rootGameObjects.AddRange(d.GetRoots());
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override int GetHashCode() { return m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override string ToString() { return name ?? "(invalid scene)"; }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum LocalPhysicsMode
    {
        None = 0,
        Physics2D = 1,
        Physics3D = 2
    }

    [Serializable]
    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
    }

    [Flags]
    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }
}
