using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Singleton that owns one inactive instance per monster ID (the catalogue), the current party in
/// Active, and a separate aethermancer. It takes part in both the normal and the late save passes.
/// </summary>
public class MonsterManager : MonoBehaviour, ISaveFile, ISaveFileLate
{
    #region Members

    public const int MAX_ACTIVE_MONSTERS = 3;

    /// <summary>
    /// What are the monsters with which the player is currently fighting
    /// </summary>
    public List<Monster> Active { get; set; }

    /// <summary>
    /// A temporary list for the current summons
    /// </summary>
    public List<Monster> Summons { get; set; }

    /// <summary>
    /// All monsters which the player captured, will be instantiated before combat and run-time
    /// </summary>
    public Dictionary<int, Monster> AllMonsters { get; private set; }

    /// <summary>
    ///  The basic aethermancer git
    /// </summary>
    public Monster AethermancerMonster { get; set; }

    private List<MonsterHistoryEvent> stashedMonsterEvents = new List<MonsterHistoryEvent>();

    #endregion

    #region Properties

    /// <summary>
    /// Reference for easy access for all scripts 
    /// </summary>
    public static MonsterManager Instance { get; set; }

    #endregion

    #region Unity Functions

    private void Awake()
    {
        // A second copy destroys itself and returns before creating any lists, so only the first
        // instance survives scene loads.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Active = new List<Monster>();
        Summons = new List<Monster>();

        AllMonsters = new Dictionary<int, Monster>();
    }

    #endregion

    #region Public Functions

    public void InitializeMonsterManager(bool initBaseSkills = true, bool loadMetaData = true)
    {
        // Destroys earlier instances first, so calling this again does not leave stale children
        // behind.
        Clear();

        foreach (GameObject monster in GameController.Instance.CompleteMonsterList)
            AddMonsterByPrefab(monster, initBaseSkills);

        // Metadata is applied only after every prefab is instantiated, because UpdateMetaData
        // needs the monster to be in AllMonsters already. The combat prototype skips it.
        if (loadMetaData && GameController.Instance.GameplayType != EGameplayType.CombatPrototype)
            foreach (SerializableMonster sMonster in SaveFileManager.instance.GetMonsterMetaData())
                UpdateMetaData(sMonster);

        InstantiateCombatAethermancer();
    }

    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    /// <summary>
    /// Loads the Meta Data, like monster levels and unlocked perks and skills
    /// </summary>
    public bool LoadDataCore(GameData data)
    {
        try
        {
            foreach (SerializableMonster sMonster in data.AllMonsters)
            {
                // Saved IDs that are not in the catalogue are skipped with a warning instead of
                // failing the whole load.
                if (!AllMonsters.ContainsKey(sMonster.ID))
                {
                    Debug.LogWarning("Trying to load a monster, that is not part of this build: " + sMonster.ID);
                    continue;
                }

                Monster monster = AllMonsters[sMonster.ID];

                monster.Worthiness.WorthinessLevel = sMonster.WorthinessLevel;
                monster.Worthiness.CurrentWorthiness = sMonster.CurrentWorthiness;

                // The nickname is only applied when it was flagged as set, so an unset nickname
                // leaves the monster's current name in place.
                if (sMonster.HasNicknameSet)
                {
                    monster.SetNickname(sMonster.Nickname);
                }
                
            }
        }
        catch (Exception e)
        {
            // Any exception stops the loop. Monsters processed before it keep their loaded values,
            // and the load reports false.
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading the Core Data in the Monster Manager");
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Loads the Run related data
    /// </summary>
    public bool LoadDataRun(GameData data)
    {
        try
        {
            foreach (SerializableMonster sMonster in data.AllMonsters)
            {
                if (!AllMonsters.ContainsKey(sMonster.ID))
                {
                    Debug.LogWarning("Trying to load a monster, that is not part of this build: " + sMonster.ID);
                    continue;
                }

                Monster monster = AllMonsters[sMonster.ID];

                monster = sMonster.Deserialize(monster);
            }

            Active.Clear();
            // The party is rebuilt from the saved IDs. An ID missing from the catalogue throws,
            // which is caught below, so Active can end up partly filled.
            foreach (int id in data.ActiveMonsters)
                Active.Add(AllMonsters[id]);

            // This runs only after the whole party is in place.
            foreach (Monster monster in Active)
                monster.SkillManager.OnSavegameLoaded();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading the Run Data in the Monster Manager");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Loads the data for the bubble. Monster manager doesn't need anything
    /// </summary>
    public bool LoadDataBubble(GameData data)
    {
        return true;
    }
    
    /// <summary>
    /// Is used to update entities that depend on other entities, that are processed in LoadData
    /// </summary>
    public void LoadDataLate(GameData data)
    { }

    /// <summary>
    /// Saves the Data of the Monster Manager
    /// </summary>
    public void SaveData(GameData data)
    {
        // Both lists are cleared before they are written, so saving repeatedly does not duplicate
        // entries.
        data.ActiveMonsters.Clear();

        foreach (Monster monster in Active)
        {
            data.ActiveMonsters.Add(monster.ID);
            data.WorthinessRunData.AddMonster(monster.ID, monster.Shift);
            
            foreach (WorthinessType type in Enum.GetValues(typeof(WorthinessType)))
                data.WorthinessRunData.AddWorthinessGained(type, monster.ID, monster.Shift, monster.Worthiness.GetStatValue(type), monster.Worthiness.GetWorthinessPerStat(type));

            // Per-combat numbers are reset right after they are written, so each value is recorded
            // by one save only.
            monster.Worthiness.ClearPerCombatNumbers();
        }

        data.AllMonsters.Clear();
        // Every catalogued monster is serialized, not only the party.
        foreach (KeyValuePair<int, Monster> entry in AllMonsters)
        {
            var serializedMonster = new SerializableMonster(entry.Value);

            data.AllMonsters.Add(serializedMonster);
        }
    }
    
    /// <summary>
    /// Saves data that needs to be called after SaveData
    /// </summary>
    public void SaveDataLate(GameData data)
    {
        // Stashed events are flushed in the late pass and then cleared. Events added after a save
        // wait for the next one.
        foreach (MonsterHistoryEvent monsterHistoryEvent in stashedMonsterEvents)
        {
            data.BiomeHistory.AddMonsterEvent(monsterHistoryEvent);
        }
        stashedMonsterEvents.Clear();
    }
    
    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
        SaveFileManager.instance.SubscribeToSaveFileObjectsLate(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        // The casts pick the overload for each interface this class implements.
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects((ISaveFile)this);
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects((ISaveFileLate)this);
    }

    #region MonsterAdding

    public void AddMonsterEvent(MonsterHistoryEvent monsterEvent)
    {
        stashedMonsterEvents.Add(monsterEvent);
    }

    /// <summary>
    /// Adds the monster to the active party
    /// </summary>
    public Monster AddActiveMonster(GameObject monsterPrefab, int addAtIndex = -1)
    {
        // Returns the shared catalogue instance for the prefab's ID, not a new copy. The ID must
        // already be catalogued, or the lookup throws.
        Monster monster = AllMonsters[monsterPrefab.GetComponent<Monster>().ID];

        monster.SkillManager.InitBaseSkills();

        // -1 appends. Any other index must lie between 0 and Active.Count, or Insert throws.
        if (addAtIndex == -1)
            Active.Add(monster);
        else
            Active.Insert(addAtIndex, monster);

        return monster;
    }
    
    /// <summary>
    /// Reinitialize a single monster.
    /// This is used to reset all of it stats, unlocked skills perks and shifts.
    /// </summary>
    public void ReinitializeMonster(Monster monster, bool updateShiftInMetaData = false)
    {
        int id = monster.ID;
        GameObject monsterPrefab = null;
        // The prefab is looked up in MonsterList, skipping null entries and objects without a
        // Monster. If nothing matches, the old instance is still destroyed and removed, and
        // AddMonsterByPrefab(null) adds nothing, so the ID drops out of the catalogue.
        foreach (GameObject monsterGo in GameController.Instance.MonsterList)
        {
            if (monsterGo == null) continue;
            Monster m = monsterGo.GetComponent<Monster>();
            if (m == null) continue;
            if (m.ID == id)
            {
                monsterPrefab = monsterGo;
                break;
            }
        }
        Destroy(AllMonsters[id].gameObject);
        AllMonsters.Remove(id);
        AddMonsterByPrefab(monsterPrefab);
        
        // Saved metadata is reapplied, so a reset keeps worthiness and nickname. The shift is
        // restored only when asked.
        var metaData = SaveFileManager.instance.GetMonsterMetaData();
        var saveFileMonster = metaData.Find(serializableMonster => serializableMonster.ID == id);
        
        if(saveFileMonster != null)
            UpdateMetaData(saveFileMonster, updateShiftInMetaData);
    }

    /// <summary>
    /// Creates a monster form the represented monster prefab and adds it to the "catalogue".
    /// These monsters are then either used from the combat preview (only for the stats) or for the beginning-of-combat display.
    ///EDIT: If bool is true the skills should be initialized to the base skills (this is for e.g. the codex) Otherwise the true equipped skills are loaded.
    /// </summary>
    private Monster AddMonsterByPrefab(GameObject monsterPrefab, bool initBaseSkills = true)
    {
        if (monsterPrefab == null)
            return null;
        // Instantiating under this object lets the DontDestroyOnLoad root carry the catalogue
        // across scenes.
        Monster monster = Instantiate(monsterPrefab, base.transform, false).GetComponent<Monster>();
        monster.BelongsToPlayer = true;

        // This only inits the skill set, but does not do a proper init.
        // The skilldata might be wrong after this point, as some skills are doubled. (Example: Charged Punch and Punch).
        if (initBaseSkills)
            monster.LevelManager.SetLevel(1);

        monster.Worthiness.Init();
        monster.SkillManager.LearnBaseSkills(false, false);
        monster.Stats.UpdateDefaultPerks();
        monster.Stats.Calculate(true);

        // With a duplicate ID the first instance stays catalogued. The new one is still returned
        // and left as an inactive child.
        if (!AllMonsters.ContainsKey(monster.ID))
            AllMonsters.Add(monster.ID, monster);
        
        monster.gameObject.SetActive(false);
        
        return monster;
    }

    private void InstantiateCombatAethermancer()
    {
        // The aethermancer is kept outside AllMonsters. GetMonster falls back to it.
        GameObject aethermancer = Instantiate(Prefabs.Instance.AethermancerMonster, base.transform, false);
        AethermancerMonster = aethermancer.GetComponent<Monster>();
        aethermancer.SetActive(false);
        
        AethermancerMonster.BelongsToPlayer = true;
        
        // Runs only after AethermancerMonster points to the new instance.
        ProgressManager.Instance.ReassignAethermancer();
    }

    /// <summary>
    /// Update the meta-relevant data of the monster.
    /// This needs to be called after AddMonsterByPrefab(), as the monster needs to be created before this function could be used.
    /// </summary>
    private void UpdateMetaData(SerializableMonster serializableMonster, bool updateShift = false)
    {
        // An unknown ID logs an error and changes nothing.
        if (!AllMonsters.ContainsKey(serializableMonster.ID))
        {
            Debug.LogError(String.Format("No Monster with the id {0} found!", serializableMonster.ID));
            return;
        }

        Monster monster = AllMonsters[serializableMonster.ID];

        monster.Worthiness.WorthinessLevel = serializableMonster.WorthinessLevel;
        monster.Worthiness.CurrentWorthiness = serializableMonster.CurrentWorthiness;
        // Unlike LoadDataCore, the nickname is always written here, and the flag is copied
        // separately.
        monster.SetNickname(serializableMonster.Nickname);
        monster.HasNicknameSet = serializableMonster.HasNicknameSet;
        
        monster.Stats.UpdateDefaultPerks();

        if (updateShift)
        {
            monster.SetShift((EMonsterShift)serializableMonster.Shift);
        }
    }

    #endregion
    
    #region Misc
    
    /// <summary>
    /// Matches by ID against the party only, not the catalogue.
    /// </summary>
    public bool HasMonster(Monster monster)
    {
        foreach (Monster activeMonster in Active)
        {
            if (activeMonster.ID == monster.ID)
            {
                return true;
            }
        }

        return false;
    }
    
    public bool HasMonsterFromMemento(List<MonsterMemento> mementos)
    {
        foreach (MonsterMemento memento in mementos)
        {
            if (HasMonster(memento.Monster))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasMonsterWithType(GameObject type)
    {
        foreach (Monster activeMonster in Active)
        {
            if (activeMonster.SkillManager.HasType(type))
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    public Monster GetMonster(int monsterId)
    {
        if (AllMonsters.ContainsKey(monsterId))
        {
            return AllMonsters[monsterId];
        }

        // Reached only when the catalogue has no match. AethermancerMonster must be set here, or
        // this throws.
        if (AethermancerMonster.ID == monsterId)
        {
            return AethermancerMonster;
        }
        return null;
    }

    public int GetXpForNewMonster()
    {
        // Prepend(0) keeps Max from throwing on an empty party. With no party, highestLevel
        // becomes -1.
        int highestXp = Active.Select(monster => monster.LevelManager.ExpTotal).Prepend(0).Max();
        int highestLevel = Active.Select(monster => monster.Level).Prepend(0).Max() - 1;
        int xpFromHighestLevel = MonsterLevelManager.CalculateNeededExperience(highestLevel);

        // Example: the highest total XP is 1200 and the highest level is 5. If
        // CalculateNeededExperience(4) is 1000, the new monster gets 200. Both maxima can come
        // from different monsters.
        int newMonsterXp = highestXp - xpFromHighestLevel;

        return newMonsterXp;
    }
    
    /// <summary>
    /// Destorys all monsters in the Monster Manager
    /// </summary>
    public void Clear()
    {
        // Destroy is deferred to the end of the frame. The collections are emptied immediately,
        // but the objects linger until then.
        foreach (KeyValuePair<int, Monster> monsterEntry in AllMonsters)
        {
            Destroy(monsterEntry.Value.gameObject);
        }

        foreach (Monster monster in Active)
        {
            Destroy(monster.gameObject);
        }
        
        if (AethermancerMonster != null)
            Destroy(AethermancerMonster.gameObject);
    
        Active.Clear();
        Summons.Clear();
        AllMonsters.Clear();
    }
    
    /// <summary>
    /// Destroyes all monsters in the Active list and the aethermancer and reinitializes new ones
    /// </summary>
    public void ClearActiveAndAethermancer()
    {
        // ReinitializeMonster replaces catalogue entries, not Active, so iterating Active here
        // stays valid.
        foreach (Monster monster in Active)
        {
            ReinitializeMonster(monster);
        }
        
        if (AethermancerMonster != null)
            Destroy(AethermancerMonster.gameObject);
    
        // The party is left empty. No replacement monsters are added to it.
        Active.Clear();
        Summons.Clear();
        InstantiateCombatAethermancer();
    }

    #endregion
}
