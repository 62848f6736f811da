/*
 * Keeps game settings as typed key/value lists in memory, mirrored to a local JSON file, to a
 * cloud copy through SaveFileManager, and to Unity's built-in PlayerPrefs. Initialize must run
 * once before any static accessor, which otherwise throws. It loads the local file, pulls selected
 * keys from the cloud copy when that copy carries a newer sync stamp, then saves. Every setter,
 * and DeleteAll, triggers a full save, so a single change rewrites all three stores. Values are
 * stored as strings and parsed on read, with floats kept in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;



[Serializable]
public class PlayerPrefsManager : MonoBehaviour
{
    /// <summary>
    /// Set only by Initialize; the static accessors all go through Instance and so depend on it.
    /// </summary>
    static PlayerPrefsManager instance;

    [SerializeField] string playerPrefFileName = "settings.game";

    PlayerPrefs playerPrefs;
    string savePath;

    [Serializable]
    class PlayerPref
    {
        [SerializeField] public string Key;
        [SerializeField] public string Value;

        public PlayerPref(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

    class PlayerPrefs
    {
        /// <summary>
        /// Starts at the smallest possible stamp, so a cloud copy carrying any real sync stamp
        /// counts as newer than a fresh local store.
        /// </summary>
        public long LastSynced = DateTime.MinValue.ToBinary();
        public List<PlayerPref> PlayerPrefsInt = new List<PlayerPref>();
        public List<PlayerPref> PlayerPrefsFloat = new List<PlayerPref>();
        public List<PlayerPref> PlayerPrefsString = new List<PlayerPref>();
    }

    static PlayerPrefsManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Guards static calls made before Initialize.
                throw new InvalidOperationException("JsonPlayerPrefs is not initialized yet.");
            }
            return instance;
        }
    }

    public void Initialize(string pathToFile)
    {
        if (instance != null)
        {
            Debug.LogWarning("JsonPlayerPrefs is already initialized.");
            return;
        }

        // The file name comes from the serialized field, so the same name is used for both the
        // local path and the cloud entry.
        savePath = Path.Combine(pathToFile, playerPrefFileName);
        playerPrefs = new PlayerPrefs();
        if (File.Exists(savePath))
        {
            string fileContents = "";
            using (FileStream s = new FileStream(savePath, FileMode.Open))
            {
                using (StreamReader sw = new StreamReader(s))
                {
                    fileContents = sw.ReadToEnd();
                }
            }

            PlayerPrefs pp = JsonUtility.FromJson<PlayerPrefs>(fileContents);
            playerPrefs.LastSynced = pp.LastSynced;
            playerPrefs.PlayerPrefsInt = pp.PlayerPrefsInt;
            playerPrefs.PlayerPrefsFloat = pp.PlayerPrefsFloat;
            playerPrefs.PlayerPrefsString = pp.PlayerPrefsString;
        }
        // Assigned before the cloud check because SetInt and SetString there go through the static
        // Instance, which would throw if this were still null.
        instance = this;
        CheckSteamCloudForNewSettings();
        // Writes back even when nothing changed, so the local file, the cloud copy and Unity's
        // PlayerPrefs line up after startup.
        SaveInternal();
    }

    void CheckSteamCloudForNewSettings()
    {
        string cloudFile = SaveFileManager.instance.LoadFileFromCloud(playerPrefFileName);
        if (cloudFile != null)
        {
            PlayerPrefs cloudPrefs = JsonUtility.FromJson<PlayerPrefs>(cloudFile);
            // Strictly greater: equal stamps leave local values alone. Only the three keys below
            // are copied; the rest of the cloud copy is ignored.
            if (cloudPrefs.LastSynced > playerPrefs.LastSynced)
            {
                // All three keys are looked up in the cloud int list. Each setter call saves
                // immediately, so one cloud sync can trigger up to three saves.
                if (TryGetPlayerPref("Skip_Tutorial", cloudPrefs.PlayerPrefsInt, out PlayerPref skipTutorial))
                {
                    SetInt(skipTutorial.Key, int.Parse(skipTutorial.Value));
                }
                if (TryGetPlayerPref("Disable_Dynamic_Tutorial", cloudPrefs.PlayerPrefsInt, out PlayerPref disableDynamicTutorial))
                {
                    SetInt(disableDynamicTutorial.Key, int.Parse(disableDynamicTutorial.Value));
                }
                if (TryGetPlayerPref("Current_Language", cloudPrefs.PlayerPrefsInt, out PlayerPref currentLanguage))
                {
                    SetString(currentLanguage.Key, currentLanguage.Value);
                }
            }
        }
    }


    public static void Save()
    {
        Instance.SaveInternal();
    }

    void SaveInternal()
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            // The stamp is refreshed only while Steam is initialized and the user is logged on;
            // saves made otherwise keep the old stamp.
            playerPrefs.LastSynced = System.DateTime.Now.ToBinary();
        }
        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
        string jsonContents = JsonUtility.ToJson(playerPrefs, true);
        SaveFileManager.instance.SaveFileToCloud(playerPrefFileName, jsonContents);
        // FileMode.Create truncates an existing file, so shorter content leaves no trailing bytes
        // from the previous save.
        using (FileStream s = new FileStream(savePath, FileMode.Create))
        {
            using (StreamWriter sw = new StreamWriter(s))
            {
                sw.Write(jsonContents);
            }
        }


        // Clearing first means keys removed from these lists also disappear from Unity's store,
        // which afterwards holds exactly the current lists.
        UnityEngine.PlayerPrefs.DeleteAll();
        foreach (var pref in playerPrefs.PlayerPrefsFloat)
        {
            // Parsed with the invariant culture to match how SetFloatInternal formats floats; a
            // comma-decimal system culture would otherwise misread "1.5".
            UnityEngine.PlayerPrefs.SetFloat(pref.Key, float.Parse(pref.Value, CultureInfo.InvariantCulture));
        }
        foreach (var pref in playerPrefs.PlayerPrefsInt)
        {
            UnityEngine.PlayerPrefs.SetInt(pref.Key, int.Parse(pref.Value));
        }
        foreach (var pref in playerPrefs.PlayerPrefsString)
        {
            UnityEngine.PlayerPrefs.SetString(pref.Key, pref.Value);
        }
    }

    public static void DeleteAll()
    {
        Instance.DeleteAllInternal();
    }

    void DeleteAllInternal()
    {
        playerPrefs.PlayerPrefsInt.Clear();
        playerPrefs.PlayerPrefsFloat.Clear();
        playerPrefs.PlayerPrefsString.Clear();

        // Goes through the static Save, so this also requires the instance to be set.
        Save();
    }

    public static void DeleteKey(string key)
    {
        Instance.DeleteKeyInternal(key);
    }

    /// <summary>
    /// Changes memory only; the file, cloud copy and Unity store keep the key until a later save
    /// runs.
    /// </summary>
    void DeleteKeyInternal(string key)
    {

        DeleteKeyInList(playerPrefs.PlayerPrefsInt, key);
        DeleteKeyInList(playerPrefs.PlayerPrefsFloat, key);
        DeleteKeyInList(playerPrefs.PlayerPrefsString, key);
    }

    void DeleteKeyInList(List<PlayerPref> playerPrefs, string key)
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited; every duplicate of
        // the key is removed, not just the first.
        for (int i = playerPrefs.Count - 1; i >= 0; i--)
        {
            if (playerPrefs[i].Key == key)
            {
                playerPrefs.RemoveAt(i);
            }
        }
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return Instance.GetFloatInternal(key, defaultValue);
    }

    float GetFloatInternal(string key, float defaultValue)
    {
        // A missing key and an unparsable value both yield defaultValue; NumberStyles.Any also
        // accepts forms such as thousands separators or a currency symbol.
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsFloat, out var playerPref)
            && float.TryParse(playerPref.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
        {
            return value;
        }
        return defaultValue;
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return Instance.GetIntInternal(key, defaultValue);
    }

    int GetIntInternal(string key, int defaultValue)
    {
        // Uses the current culture for parsing, as SetIntInternal formats with the default
        // ToString.
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsInt, out var playerPref)
            && int.TryParse(playerPref.Value, out int value))
        {
            return value;
        }
        return defaultValue;
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return Instance.GetStringInternal(key, defaultValue);
    }

    string GetStringInternal(string key, string defaultValue)
    {
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsString, out var playerPref))
        {
            return playerPref.Value;
        }
        return defaultValue;
    }

    public static bool HasKey(string key)
    {
        return Instance.HasKeyInternal(key);
    }

    bool HasKeyInternal(string key)
    {
        // A key is reported if it exists in any of the three lists. Because each setter searches
        // only its own list, the same key can sit in several lists at once.
        return playerPrefs.PlayerPrefsFloat.Any(t => t.Key == key)
            || playerPrefs.PlayerPrefsInt.Any(t => t.Key == key)
            || playerPrefs.PlayerPrefsString.Any(t => t.Key == key);
    }

    public static void SetFloat(string key, float value)
    {
        Instance.SetFloatInternal(key, value);
    }

    void SetFloatInternal(string key, float value)
    {
        // The first matching entry is updated in place; otherwise a new entry is appended. In both
        // cases the whole store is then saved.
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsFloat, out var playerPref))
        {
            playerPref.Value = value.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            playerPrefs.PlayerPrefsFloat.Add(new PlayerPref(key, value.ToString(CultureInfo.InvariantCulture)));
        }
        Save();
    }

    public static void SetInt(string key, int value)
    {
        Instance.SetIntInternal(key, value);
    }

    void SetIntInternal(string key, int value)
    {
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsInt, out var playerPref))
        {
            playerPref.Value = value.ToString();
        }
        else
        {
            playerPrefs.PlayerPrefsInt.Add(new PlayerPref(key, value.ToString()));
        }
        Save();
    }

    public static void SetString(string key, string value)
    {
        Instance.SetStringInternal(key, value);
    }

    void SetStringInternal(string key, string value)
    {
        if (TryGetPlayerPref(key, playerPrefs.PlayerPrefsString, out var playerPref))
        {
            playerPref.Value = value;
        }
        else
        {
            playerPrefs.PlayerPrefsString.Add(new PlayerPref(key, value));
        }
        Save();
    }

    /// <summary>
    /// Linear scan with ordinal string equality, returning the first match; cost grows with the
    /// number of keys of that type.
    /// </summary>
    bool TryGetPlayerPref(string key, List<PlayerPref> playerPrefs, out PlayerPref playerPref)
    {
        playerPref = null;
        foreach (var pref in playerPrefs)
        {
            if (pref.Key == key)
            {
                playerPref = pref;
                return true;
            }
        }
        return false;
    }
}
