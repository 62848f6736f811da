// Part of the Unity engine stand-in: keeps the live GameObjects, components with frame methods, and ScriptableObjects (for Find and the frame loop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Registry
    {
        static long s_Order;
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static int s_DeadGameObjects;
        static readonly List<Component> s_Ticking = new List<Component>();
        static int s_DeadTicking;
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();

        // Prefab assets are built while this is above zero (EngineHost.BuildingPrefabs()).
        internal static int s_BuildingPrefabs;
        internal static bool BuildingPrefabs { get { return s_BuildingPrefabs > 0; } }

        internal static void Reset()
        {
            s_GameObjects.Clear();
            s_Ticking.Clear();
            s_ScriptableObjects.Clear();
            s_DeadGameObjects = 0;
            s_DeadTicking = 0;
            s_BuildingPrefabs = 0;
            s_Order = 0;
        }

        internal static List<GameObject> AllGameObjectsRaw { get { return s_GameObjects; } }
        internal static List<ScriptableObject> AllScriptableObjects { get { return s_ScriptableObjects; } }

        internal static void RegisterGameObject(GameObject go)
        {
            go.m_CreationOrder = ++s_Order;
            s_GameObjects.Add(go);
        }

        internal static void OnGameObjectDestroyed(GameObject go)
        {
            s_DeadGameObjects++;
            if (s_DeadGameObjects > 256 && s_DeadGameObjects > s_GameObjects.Count / 2)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_DeadGameObjects = 0;
            }
        }

        internal static void RegisterComponent(Component c)
        {
            MessageSet m = MessageSet.For(c.GetType());
            if (m.Ticks) s_Ticking.Add(c);
        }

        internal static void OnComponentDestroyed(Component c)
        {
            if (!MessageSet.For(c.GetType()).Ticks) return;
            s_DeadTicking++;
            if (s_DeadTicking > 256 && s_DeadTicking > s_Ticking.Count / 2)
            {
                s_Ticking.RemoveAll(t => t.m_Destroyed);
                s_DeadTicking = 0;
            }
        }

        internal static Component[] TickingSnapshot() { return s_Ticking.ToArray(); }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            if (!s_ScriptableObjects.Contains(so)) s_ScriptableObjects.Add(so);
        }

        // Scene objects (not prefab assets), alive, in creation order.
        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            GameObject[] snapshot = s_GameObjects.ToArray();
            foreach (GameObject go in snapshot)
                if (!go.m_Destroyed && !go.IsPrefabAsset) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in LiveGameObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            bool searchComponents = type.IsInterface || typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component));
            bool searchAssets = type.IsInterface || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject));
            if (searchComponents)
            {
                foreach (GameObject go in LiveGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                        yield return c;
                    }
                }
            }
            if (searchAssets)
            {
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }
    }
}
