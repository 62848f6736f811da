// Stand-in for UnityEngine.Resources (Unity engine): loads the assets the host registered under a Resources path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// Only assets that the host passed to Register can be found, unlike Unity, which can load
        /// any asset under a Resources folder of the project.
        /// </summary>
        static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

        internal static void Reset() { s_Assets.Clear(); }

        static string Normalize(string path)
        {
            if (path == null) return "";
            string p = path.Replace('\\', '/').Trim('/');
            int dot = p.LastIndexOf('.');
            int slash = p.LastIndexOf('/');
            if (dot > slash && dot > 0) p = p.Substring(0, dot);
            return p;
        }

        internal static void Register(string path, Object asset)
        {
            if ((object)asset == null) return;
            ScriptableObject so = asset as ScriptableObject;
            if ((object)so != null) Registry.RegisterScriptableObject(so);
            s_Assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
        }

        // The asset itself, or for a component type, that component on a registered prefab.
        static Object Match(Object asset, Type type)
        {
            if ((object)asset == null || asset.m_Destroyed) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            GameObject go = asset as GameObject;
            if ((object)go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface))
            {
                Component c = go.GetComponent(type);
                if ((object)c != null) return c;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string p = Normalize(path);
            foreach (KeyValuePair<string, Object> kv in s_Assets)
            {
                if (!string.Equals(kv.Key, p, StringComparison.OrdinalIgnoreCase)) continue;
                Object m = Match(kv.Value, systemTypeInstance);
                if ((object)m != null) return m;
            }
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string p = Normalize(path);
            List<Object> result = new List<Object>();
            foreach (KeyValuePair<string, Object> kv in s_Assets)
            {
                bool inFolder = p.Length == 0 || string.Equals(kv.Key, p, StringComparison.OrdinalIgnoreCase)
                    || kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
                if (!inFolder) continue;
                Object m = Match(kv.Value, systemTypeInstance);
                if ((object)m != null && !result.Contains(m)) result.Add(m);
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded and the request completed before it is returned, unlike Unity,
            // where the request usually is still pending and finishes on a later frame.
            ResourceRequest r = new ResourceRequest();
            r.m_Asset = Load(path, type);
            r.Complete();
            return r;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Registry.FindObjects(typeof(T), true)) list.Add((T)o);
            foreach (KeyValuePair<string, Object> kv in s_Assets)
            {
                T t = kv.Value as T;
                if ((object)t != null && !list.Contains(t)) list.Add(t);
            }
            return list.ToArray();
        }
    }
}
