// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value preferences kept in playerprefs.json in the persistent data path.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_Store;

        /// <summary>
        /// Preferences live in one JSON file under the persistent data path, unlike Unity, which
        /// uses a store that depends on the platform, such as the registry on Windows or a plist on
        /// macOS.
        /// </summary>
        static string FilePath { get { return Path.Combine(EngineHost.PersistentDataPath, "playerprefs.json"); } }

        internal static void Unload() { s_Store = null; }

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                s_Store = new Store();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        Store loaded = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath));
                        if (loaded != null)
                        {
                            s_Store.ints = loaded.ints ?? new Dictionary<string, int>();
                            s_Store.floats = loaded.floats ?? new Dictionary<string, float>();
                            s_Store.strings = loaded.strings ?? new Dictionary<string, string>();
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                }
                return s_Store;
            }
        }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        /// <summary>
        /// Every setter, and DeleteKey and DeleteAll, writes the whole file at once, unlike Unity,
        /// which keeps changes in memory until Save is called or the application quits normally.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll()
        {
            Data.ints.Clear();
            Data.floats.Clear();
            Data.strings.Clear();
            Save();
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(EngineHost.PersistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message);
            }
        }
    }
}
