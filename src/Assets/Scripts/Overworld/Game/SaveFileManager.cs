using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Steamworks;
using UnityEngine;

/// <summary>
/// Keeps the save game (GameData) of the selected profile, writes it to and reads it from Application.persistentDataPath,
/// and hands it to every subscribed ISaveFile / ISaveFileLate object: they fill it when saving and read it when loading.
/// </summary>
public class SaveFileManager : MonoBehaviour
{
    public static SaveFileManager instance;

    public const string DefaultProfile = "savegame";
    private const string SaveFileExtension = ".json";

    [Header("Debug")]
    public bool IgnoreInteractableAmount;

    public GameData Data { get; private set; }

    private string savePath;
    private string selectedProfile = DefaultProfile;
    private bool hasGameData;

    private readonly List<ISaveFile> saveFileObjects = new List<ISaveFile>();
    private readonly List<ISaveFileLate> saveFileObjectsLate = new List<ISaveFileLate>();

    private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
    {
        Formatting = Formatting.Indented,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ContractResolver = new UnityValueContractResolver(),
    };

    #region Initialization

    public void Initialize()
    {
        instance = this;
        savePath = Application.persistentDataPath;
        Directory.CreateDirectory(savePath);

        GameController.Instance.PlayerPrefsManager.Initialize(savePath);

        ReadProfile(selectedProfile);
    }

    #endregion

    #region Subscription

    public void SubscribeToSaveFileObjects(ISaveFile saveFileObject)
    {
        if (!saveFileObjects.Contains(saveFileObject))
            saveFileObjects.Add(saveFileObject);
    }

    public void SubscribeToSaveFileObjectsLate(ISaveFileLate saveFileObject)
    {
        if (!saveFileObjectsLate.Contains(saveFileObject))
            saveFileObjectsLate.Add(saveFileObject);
    }

    public void UnSubscribeFromSaveFileObjects(ISaveFile saveFileObject)
    {
        saveFileObjects.Remove(saveFileObject);
    }

    public void UnSubscribeFromSaveFileObjects(ISaveFileLate saveFileObject)
    {
        saveFileObjectsLate.Remove(saveFileObject);
    }

    #endregion

    #region Profiles

    /// <summary>
    /// Starts a new save game for the given profile and selects it. It is written with the next save.
    /// </summary>
    public void NewGame(string profile)
    {
        selectedProfile = profile;
        Data = new GameData();
        hasGameData = true;
    }

    public void SetSelectedProfileAndLoad(string profile)
    {
        ReadProfile(profile);
        LoadGameData();
        LoadBubbleData();
    }

    public bool HasGameData()
    {
        return hasGameData && Data != null;
    }

    private string GetProfilePath(string profile)
    {
        return Path.Combine(savePath, profile + SaveFileExtension);
    }

    private void ReadProfile(string profile)
    {
        selectedProfile = profile;
        string path = GetProfilePath(profile);

        if (!File.Exists(path))
        {
            Data = new GameData();
            hasGameData = false;
            return;
        }

        try
        {
            Data = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(path), jsonSettings) ?? new GameData();
            hasGameData = true;
            Debug.Log($"Save file loaded: {path}");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError($"The save file {path} could not be read, starting without save data.");
            Data = new GameData();
            hasGameData = false;
        }
    }

    private void WriteProfile()
    {
        string path = GetProfilePath(selectedProfile);
        string json = JsonConvert.SerializeObject(Data, jsonSettings);
        File.WriteAllText(path, json);
        SaveFileToCloud(selectedProfile + SaveFileExtension, json);
        hasGameData = true;
    }

    #endregion

    #region Saving

    /// <summary>
    /// Collects the data of every subscriber and writes the save file.
    /// </summary>
    public void SaveGame(bool logToConsole = true)
    {
        CollectData();
        WriteProfile();

        if (logToConsole)
        {
            Debug.Log($"Game saved: {GetProfilePath(selectedProfile)}");
        }
    }

    /// <summary>
    /// Saves the state of the run (used when a run ends, so that the end of run summary and the meta progress are stored).
    /// </summary>
    public void SaveRunData()
    {
        SaveGame(false);
    }

    /// <summary>
    /// Removes everything that belongs to the current run from the save, keeping the meta progression.
    /// </summary>
    /// <param name="save">Write the save file afterwards.</param>
    /// <param name="load">Load the (now empty) run data into the subscribers.</param>
    public void DeleteRunDataSaveAndLoad(bool save = true, bool load = true)
    {
        CollectData();

        GameData freshRun = new GameData();
        GameData old = Data;

        freshRun.DialogueProgression = old.DialogueProgression;
        freshRun.RepeatedDialoguesPlayed = old.RepeatedDialoguesPlayed;
        freshRun.PrimaryMetaResource = old.PrimaryMetaResource;
        freshRun.PrimaryMetaResourceGainedInRun = old.PrimaryMetaResourceGainedInRun;
        freshRun.SecondaryMetaResource = old.SecondaryMetaResource;
        freshRun.SecondaryMetaResourceGainedInRun = old.SecondaryMetaResourceGainedInRun;
        freshRun.UnlockedDifficulty = old.UnlockedDifficulty;
        freshRun.RunCount = old.RunCount;
        freshRun.MetaUpgrades = old.MetaUpgrades;
        freshRun.UnlockedNPCs = old.UnlockedNPCs;
        freshRun.NPCsUnlockedInRun = old.NPCsUnlockedInRun;
        freshRun.Mementos = old.Mementos;
        freshRun.TutorialInfos = old.TutorialInfos;
        freshRun.Statistics = old.Statistics;

        // The monsters keep their meta progression (worthiness, nickname); their run state is rebuilt from the prefabs when a run starts
        freshRun.AllMonsters = old.AllMonsters;

        Data = freshRun;

        if (save)
        {
            WriteProfile();
        }

        if (load)
        {
            LoadGameData();
        }
    }

    private void CollectData()
    {
        if (Data == null)
        {
            Data = new GameData();
        }

        foreach (ISaveFile saveFileObject in saveFileObjects.ToArray())
        {
            try
            {
                saveFileObject.SaveData(Data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogError($"There was a problem saving the data of {saveFileObject}");
            }
        }

        foreach (ISaveFileLate saveFileObject in saveFileObjectsLate.ToArray())
        {
            try
            {
                saveFileObject.SaveDataLate(Data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogError($"There was a problem saving the late data of {saveFileObject}");
            }
        }
    }

    #endregion

    #region Loading

    /// <summary>
    /// Loads the core (meta) data and the run data into every subscriber.
    /// </summary>
    public void LoadGameData()
    {
        if (Data == null)
            return;

        ISaveFile[] subscribers = saveFileObjects.ToArray();

        foreach (ISaveFile saveFileObject in subscribers)
        {
            if (!saveFileObject.LoadDataCore(Data))
                Debug.LogError($"Loading the core data of {saveFileObject} failed.");
        }

        foreach (ISaveFile saveFileObject in subscribers)
        {
            if (!saveFileObject.LoadDataRun(Data))
                Debug.LogError($"Loading the run data of {saveFileObject} failed.");
        }
    }

    /// <summary>
    /// Loads the data of the current map bubble (interactables, minimap...) into every subscriber, if the save was made in this bubble.
    /// Called once the map of the bubble exists.
    /// </summary>
    public void LoadBubbleData()
    {
        if (Data == null || !HasDataOfCurrentArea(true, true))
            return;

        ExplorationController.Instance.LoadLootcounter(Data);

        foreach (ISaveFile saveFileObject in saveFileObjects.ToArray())
        {
            if (!saveFileObject.LoadDataBubble(Data))
                Debug.LogError($"Loading the bubble data of {saveFileObject} failed.");
        }

        foreach (ISaveFileLate saveFileObject in saveFileObjectsLate.ToArray())
        {
            try
            {
                saveFileObject.LoadDataLate(Data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogError($"Loading the late data of {saveFileObject} failed.");
            }
        }
    }

    #endregion

    #region Queries

    /// <summary>
    /// Is the saved run in the area (and map bubble) the player is currently in?
    /// </summary>
    /// <param name="checkMapBubble">Also require the saved map bubble tier to be the current one.</param>
    /// <param name="checkRestSite">Also require the save to be made in a rest site exactly when the player is in one.</param>
    public bool HasDataOfCurrentArea(bool checkMapBubble = true, bool checkRestSite = true)
    {
        if (!HasGameData() || Data.CurrentArea < 0 || ExplorationController.Instance == null)
            return false;

        if (Data.CurrentArea != (int)ExplorationController.Instance.CurrentArea)
            return false;

        return MatchesSavedBubble(checkMapBubble, checkRestSite);
    }

    /// <summary>
    /// Is the saved run in the area that follows the current one?
    /// </summary>
    public bool HasDataOfNextArea(bool checkMapBubble)
    {
        if (!HasGameData() || Data.CurrentArea < 0 || ExplorationController.Instance == null)
            return false;

        if (Data.CurrentArea != (int)SceneLoader.Instance.GetNextArea(ExplorationController.Instance.CurrentArea))
            return false;

        return MatchesSavedBubble(checkMapBubble, false);
    }

    private bool MatchesSavedBubble(bool checkMapBubble, bool checkRestSite)
    {
        bool isInRestSite = SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite;
        if (checkRestSite && Data.IsInRestSite != isInRestSite)
            return false;

        // Premade maps (rest sites, Pilgrims Rest, tutorial) have no map bubble tier
        if (checkMapBubble && !Data.IsInRestSite && Data.MapBubbleTier >= 0 && Data.MapBubbleTier != ExplorationController.Instance.CurrentZone)
            return false;

        return true;
    }

    public int GetSeed()
    {
        return Data.Seed;
    }

    public EArea GetArea()
    {
        return (EArea)Data.CurrentArea;
    }

    public int GetBubbleTier()
    {
        return Data.MapBubbleTier;
    }

    public int GetBubbleID()
    {
        return Data.CurrentBubbleID;
    }

    public List<List<int>> GetBubbleOrder()
    {
        List<List<int>> order = new List<List<int>>();
        foreach (SerializableMapBubbleOrderStage stage in Data.MapBubbleOrderStages)
        {
            order.Add(stage.BubbleIDs != null ? new List<int>(stage.BubbleIDs) : new List<int>());
        }
        return order;
    }

    public Dictionary<int, int> GetSmallEventCounter()
    {
        return new Dictionary<int, int>(Data.SmallEventCounter);
    }

    public List<int> GetActiveMonsters()
    {
        return Data.ActiveMonsters;
    }

    public List<SerializableMonster> GetMonsterMetaData()
    {
        return Data.AllMonsters;
    }

    public List<int> GetUnlockedNPCs()
    {
        // A save made before the progress was ever loaded holds no list (ProgressManager saves its unset list as null)
        return Data.UnlockedNPCs != null ? new List<int>(Data.UnlockedNPCs) : new List<int>();
    }

    public int GetUnansweredLurkerQuestionID()
    {
        return Data.UnansweredLurkerQuestionID;
    }

    public bool WasLastLurkerQuestionCorrect()
    {
        return Data.PassedLurkerQuestion;
    }

    /// <summary>
    /// Does one of the saved meta upgrades carry a run bonus of this type?
    /// </summary>
    public bool HasPassiveMetaUpgrade(PassiveRunBonus.EBonusType bonusType)
    {
        foreach (MetaUpgrade metaUpgrade in GetSavedMetaUpgrades())
        {
            foreach (PassiveRunBonus runBonus in metaUpgrade.GetComponents<PassiveRunBonus>())
            {
                if (runBonus.BonusType == bonusType)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hidden monsters appear in the run areas once the search command was unlocked.
    /// </summary>
    public bool AreHiddenMonstersUnlocked(EArea area)
    {
        if (!SceneLoader.Instance.AreaOrder.Contains(area))
            return false;

        foreach (MetaUpgrade metaUpgrade in GetSavedMetaUpgrades())
        {
            if (metaUpgrade.UpgradeType == EMetaUpgradeType.UnlockExplorationAbility && metaUpgrade.UnlockedExplorationAbility == EExplorationAbility.SearchCommand)
                return true;
        }
        return false;
    }

    public bool HasMementoOfMonster(Monster monster)
    {
        foreach (SerializableMemento savedMemento in Data.Mementos)
        {
            Referenceable referenceable = WorldData.Instance.GetReferenceable(savedMemento.ID, false);
            MonsterMemento memento = referenceable != null ? referenceable.GetComponent<MonsterMemento>() : null;
            if (memento != null && memento.Monster != null && memento.Monster.ID == monster.ID)
                return true;
        }
        return false;
    }

    private List<MetaUpgrade> GetSavedMetaUpgrades()
    {
        List<MetaUpgrade> metaUpgrades = new List<MetaUpgrade>();
        if (Data == null)
            return metaUpgrades;

        foreach (SerializableMetaUpgrade savedMetaUpgrade in Data.MetaUpgrades)
        {
            MetaUpgrade metaUpgrade = WorldData.Instance.GetReferenceable(savedMetaUpgrade.ID, false) as MetaUpgrade;
            if (metaUpgrade != null)
                metaUpgrades.Add(metaUpgrade);
        }
        return metaUpgrades;
    }

    #endregion

    #region Cloud

    private static bool IsCloudAvailable => SteamManager.Initialized && SteamUser.BLoggedOn() && SteamRemoteStorage.IsCloudEnabledForAccount() && SteamRemoteStorage.IsCloudEnabledForApp();

    /// <summary>
    /// Reads a file from the Steam cloud. Null if the cloud is not available or has no such file.
    /// </summary>
    public string LoadFileFromCloud(string fileName)
    {
        if (!IsCloudAvailable || !SteamRemoteStorage.FileExists(fileName))
            return null;

        int size = SteamRemoteStorage.GetFileSize(fileName);
        byte[] buffer = new byte[size];
        int read = SteamRemoteStorage.FileRead(fileName, buffer, size);
        return Encoding.UTF8.GetString(buffer, 0, read);
    }

    public void SaveFileToCloud(string fileName, string contents)
    {
        if (!IsCloudAvailable)
            return;

        byte[] bytes = Encoding.UTF8.GetBytes(contents);
        if (!SteamRemoteStorage.FileWrite(fileName, bytes, bytes.Length))
        {
            Debug.LogWarning($"Could not write {fileName} to the Steam cloud.");
        }
    }

    #endregion

    /// <summary>
    /// Unity's value types (vectors, colors) are written with their fields only; their computed properties (normalized, magnitude...) would recurse.
    /// </summary>
    private class UnityValueContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (objectType.IsValueType && objectType.Namespace != null && objectType.Namespace.StartsWith("UnityEngine"))
            {
                List<MemberInfo> members = new List<MemberInfo>();
                members.AddRange(objectType.GetFields(BindingFlags.Public | BindingFlags.Instance));
                if (members.Count == 0)
                {
                    members.AddRange(objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0));
                }
                return members;
            }

            return base.GetSerializableMembers(objectType);
        }
    }
}
