/*
 * Keeps the player's persistent meta progress for the whole game: two meta currencies, each with a
 * lifetime total and a per-run gain, the unlocked meta upgrades, unlocked NPCs, the unlocked
 * difficulty and the run count. One instance survives scene loads as a singleton; duplicates
 * destroy themselves. It registers with SaveFileManager in Start, unregisters in OnDestroy,
 * rebuilds its state from GameData in LoadDataCore and writes it back in SaveData. Purchases go
 * through TryToBuyMetaUpgrade, which charges the matching currency and then calls
 * UnlockMetaUpgrade. That method creates an instance owned by the current aethermancer monster and
 * unlocks its Pilgrim's Rest decoration when that scene object exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ProgressManager : MonoBehaviour , ISaveFile
{
    #region Settings

    [Header("Settings")]
    [SerializeField] private int AetherCrystalsPerWorthinessLevel = 50;
    /// <summary>
    /// Flat reward for reaching worthiness level 5, used in place of the per-level amount.
    /// </summary>
    [SerializeField] private int AetherCrystalsForWorthinessLevelFive = 250;
    
    #endregion

    /// <summary>
    /// The setter is private, so the total changes only through AddAetherCrystals,
    /// SpendAetherCrystals, LoadDataCore and Clear.
    /// </summary>
    public int AetherCrystals { get; private set; }
    /// <summary>
    /// Only gains count toward this value, and it is reset by StartRun; spending never lowers it.
    /// </summary>
    public int AetherCrystalsGainedInRun { get; set; }

    public int LurkerTeeth { get; private set; }
    public int LurkerTeethGainedInRun { get; set; }

    public List<MetaUpgradeInstance> UnlockedMetaUpgrades { get; set; }
    /// <summary>
    /// Created here so UnlockNPC can add rescue characters before StartRun or a load replaces the
    /// list.
    /// </summary>
    public List<int> NPCsUnlockedInRun { get; set; } = new();

    public static ProgressManager Instance { get; set; }

    public List<int> UnlockedNPCs { get; set; }

    public int UnlockedDifficulty { get; set; }
    public int RunCount { get; set; }

#region References

    [Header("References")]
    public List<MetaData> MetaUpgrades;

    public List<MetaUpgrade> StarterSoulbondedMonster;
    public List<MetaUpgrade> DefaultUnlockedDecorationInPilgrimsRest;


#endregion
    private void OnValidate()
    {
        foreach (MetaData metaData in MetaUpgrades)
        {
            metaData.Validate();
        }
    }


    /// <summary>
    /// Only the surviving instance creates UnlockedMetaUpgrades. LoadDataCore, Clear and the unlock
    /// methods use that list, so they depend on Awake having run first.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
    
        else
        {
            Instance = this;
            UnlockedMetaUpgrades = new List<MetaUpgradeInstance>();
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Registration happens here and removal in OnDestroy, which ties this object's save/load
    /// participation to its lifetime.
    /// </summary>
    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    /// <summary>
    /// With the default settings, level 5 adds and returns 250 and any other value adds and returns
    /// 50. The returned amount is what was credited, including to AetherCrystalsGainedInRun.
    /// </summary>
    public int GainWorthinessLevel(int worthinessLevel)
    {
        if (worthinessLevel == 5)
        {
            AddAetherCrystals(AetherCrystalsForWorthinessLevelFive);
            return AetherCrystalsForWorthinessLevelFive;
        }
        
        AddAetherCrystals(AetherCrystalsPerWorthinessLevel);
        return AetherCrystalsPerWorthinessLevel;

    }

    public void StartRun()
    {
        AetherCrystalsGainedInRun = 0;
        LurkerTeethGainedInRun = 0;
        // A new list is assigned instead of clearing the old one, so a list already handed to
        // GameData by SaveData stays as it was.
        NPCsUnlockedInRun = new List<int>();
    }

    public void RunFinished()
    {
        // RunCount is incremented before SaveRunData is called.
        RunCount++;
        SaveFileManager.instance.SaveRunData();
    }

    public void AddAetherCrystals(int amount)
    {
        AetherCrystals += amount;
        AetherCrystalsGainedInRun += amount;
            
        // The null-conditional call lets currency change where no exploration HUD exists.
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void SpendAetherCrystals(int amount)
    {
        // Clamped at zero: spending 50 with 30 held leaves 0. Unlike lurker teeth, nothing is
        // recorded in the statistics.
        AetherCrystals = Mathf.Max(0 , AetherCrystals-amount);
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void AddLurkerTeeth(int amount)
    {
        LurkerTeeth += amount;
        LurkerTeethGainedInRun += amount;
            
        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public void SpendLurkerTeeth(int amount)
    {
        // An amount larger than the balance is ignored silently: no deduction, no statistic, no
        // HUD refresh.
        if (amount > LurkerTeeth)
        {
            return;
        }
        LurkerTeeth -= amount;
        
        StatisticsManager.Instance.IncreaseStatistic(EStatistic.LurkerTeethSpent, amount);

        ExplorationHUD.Instance?.UpdateRessourcesText();
    }

    public MetaUpgradeInstance UnlockMetaUpgrade(MetaUpgrade upgrade)
    {
        // Duplicates are detected by ID. A duplicate logs an error and yields null, so callers
        // must handle a null result.
        var alreadyUnlockedUpgrade = UnlockedMetaUpgrades.Any(instance => instance.MetaUpgrade.ID == upgrade.ID);
        if (alreadyUnlockedUpgrade)
        {
            Debug.LogError($"Tried to add a Meta Upgrade with the Name: \"{upgrade.Name}\" and ID:\"{upgrade.ID}\" but it was already unlocked!");
            return null;
        }
        
        MetaUpgradeInstance metaUpgradeInstance = new MetaUpgradeInstance(upgrade, MonsterManager.Instance.AethermancerMonster);
        UnlockedMetaUpgrades.Add(metaUpgradeInstance);

        if (PilgrimsRestScript.Instance != null)
        {
            PilgrimsRestScript.Instance.UnlockDecoration(upgrade);
        }
        return metaUpgradeInstance;
    }

    /// <summary>
    /// Matches by object reference, while UnlockMetaUpgrade and GetMetaUpgrade compare IDs.
    /// </summary>
    public bool HasMetaUpgrade(MetaUpgrade upgrade)
    {
        foreach (MetaUpgradeInstance metaUpgrade in UnlockedMetaUpgrades)
        {
            if (metaUpgrade.MetaUpgrade == upgrade)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasMetaUpgrade(EExplorationAbility ability)
    {
        foreach (MetaUpgradeInstance metaUpgrade in UnlockedMetaUpgrades)
        {
            // Only upgrades of type UnlockExplorationAbility are considered, so other upgrade
            // types never match an ability.
            if (metaUpgrade.MetaUpgrade.UpgradeType == EMetaUpgradeType.UnlockExplorationAbility && metaUpgrade.MetaUpgrade.UnlockedExplorationAbility == ability)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first unlocked instance with this ID, or null when the ID has not been unlocked.
    /// </summary>
    public MetaUpgradeInstance GetMetaUpgrade(int id)
    {
        foreach (MetaUpgradeInstance metaUpgrade in UnlockedMetaUpgrades)
        {
            if (metaUpgrade.MetaUpgrade.ID == id)
            {
                return metaUpgrade;
            }
        }

        return null;
    }


    /// <summary>
    /// Points every unlocked instance's Owner at whatever
    /// MonsterManager.Instance.AethermancerMonster currently is.
    /// </summary>
    public void ReassignAethermancer()
    {
        foreach (MetaUpgradeInstance instance in UnlockedMetaUpgrades)
        {
            instance.Owner = MonsterManager.Instance.AethermancerMonster;
        }
    }

    public bool TryToBuyMetaUpgrade(MetaUpgrade upgrade)
    {
        // Only Aether and LurkerTeeth are charged; any other CostCurrency skips both checks and
        // unlocks the upgrade without payment.
        if (upgrade.CostCurrency == ECollectibleLoot.Aether)
        {
            if (AetherCrystals < upgrade.Cost)
            {
                return false;
            }
            SpendAetherCrystals(upgrade.Cost);
        }
        else if(upgrade.CostCurrency == ECollectibleLoot.LurkerTeeth)
        {
            if (LurkerTeeth < upgrade.Cost)
            {
                return false;
            }
            SpendLurkerTeeth(upgrade.Cost);
        }
        
        UnlockMetaUpgrade(upgrade);
        return true;

    }
    public void UnlockNPC(DialogueCharacter character)
    {
        // When no list exists yet, one is created holding just this ID, and the method returns at
        // that point.
        if (UnlockedNPCs == null)
        {
            UnlockedNPCs = new List<int> { character.CharacterID };

            return;
        }
        UnlockedNPCs.Add(character.CharacterID);

        if (character.CharacterType == EDialogueCharacterType.RescueCharacter)
        {
            NPCsUnlockedInRun.Add(character.CharacterID);
        }
    }

    public bool IsNPCUnlocked(int characterID)
    {
        // A missing list counts as no NPC unlocked.
        if (UnlockedNPCs == null)
        {
            return false;
        }
        return UnlockedNPCs.Contains(characterID);
    }

    /// <summary>
    /// Rebuilds UnlockedNPCs from the statistics. Each interacted NPC ID is looked up in
    /// Prefabs.Instance.DialogueCharacters, and ToList()[0] requires a prefab with that ID to
    /// exist. An NPC is added only when it can be unlocked through a dialogue and that dialogue has
    /// been played.
    /// </summary>
    public void CalculateUnlockedNPCs()
    {
        Debug.Log("Recalculating unlocked NPCs");
        var allNPCs = StatisticsManager.Instance.GetAllInteractedNPCIDs();

        UnlockedNPCs = new List<int>();
        for (int i = 0; i < allNPCs.Count; i++)
        {
            var npcID = allNPCs[i];
            var npcPrefab = Prefabs.Instance.DialogueCharacters.Where(x => x.CharacterID == npcID).ToList()[0];
            DialogueContainer internalDialogue;
            if (npcPrefab.CanBeUnlockedViaDialogue(out internalDialogue))
            {
                if (DialogueManager.Instance.HasDialogueBeenPlayed(internalDialogue))
                {
                    UnlockedNPCs.Add(npcID);
                }
            }
        }
    }

    public void UnlockDefaultDecorInPilgrimsRest()
    {
        for (int i = 0; i < DefaultUnlockedDecorationInPilgrimsRest.Count; i++)
        {
            MetaUpgrade upgrade = DefaultUnlockedDecorationInPilgrimsRest[i];
            // Upgrades already held are skipped, which keeps UnlockMetaUpgrade from logging its
            // duplicate error.
            if (!HasMetaUpgrade(upgrade))
            {
                UnlockMetaUpgrade(upgrade);
            }
        }
       
    }
    
#region Savefile

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }


    public bool LoadDataCore(GameData data)
    {
        try
        {
            // Resets the currency, the upgrade list and the run count first, so loading replaces
            // the existing progress instead of adding to it.
            Clear();
            
            AetherCrystals = data.PrimaryMetaResource;
            AetherCrystalsGainedInRun = data.PrimaryMetaResourceGainedInRun;

            LurkerTeeth = data.SecondaryMetaResource;
            LurkerTeethGainedInRun = data.SecondaryMetaResourceGainedInRun;
            
            UnlockedDifficulty = data.UnlockedDifficulty;
            RunCount = data.RunCount;

            foreach (SerializableMetaUpgrade savedMetaUpgrade in data.MetaUpgrades)
            {
                // Saved upgrades hold only IDs and are resolved back through WorldData. IDs that
                // are unknown or don't resolve to a MetaUpgrade are skipped with a warning instead
                // of failing the load.
                Referenceable referencable = WorldData.Instance.GetReferenceable(savedMetaUpgrade.ID, false);
                if (referencable == null)
                {
                    Debug.LogWarning($"Trying to load a meta upgrade, that is not part of this build: {savedMetaUpgrade.ID}");
                    continue;
                }
                if (referencable is not MetaUpgrade)
                {
                    Debug.LogWarning($"Trying to load a referencable as a Memento that is not a Memento: {savedMetaUpgrade.ID}");
                    continue;
                }
                
                MetaUpgradeInstance instance = new MetaUpgradeInstance((MetaUpgrade)referencable, MonsterManager.Instance.AethermancerMonster);
                
                UnlockedMetaUpgrades.Add(instance);
            }

            // Unlocked NPCs come from SaveFileManager rather than from the passed GameData; only
            // the per-run list is read from data.
            UnlockedNPCs = SaveFileManager.instance.GetUnlockedNPCs();
            NPCsUnlockedInRun = data.NPCsUnlockedInRun;
        }
        
        catch (Exception e)
        {
            // Any exception is logged and reported as false. Fields assigned before the exception
            // keep their new values.
            Debug.LogError(e);
            Debug.LogError($"There was a Problem loading Data in the Progress Manager!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Nothing run-specific is restored here; the method always reports success.
    /// </summary>
    public bool LoadDataRun(GameData data)
    {
        
        return true;
    }

    public bool LoadDataBubble(GameData data)
    {
        return true;
    }

    public void SaveData(GameData data)
    {
        data.PrimaryMetaResource = AetherCrystals;
        data.PrimaryMetaResourceGainedInRun = AetherCrystalsGainedInRun;
        data.SecondaryMetaResource = LurkerTeeth;
        data.SecondaryMetaResourceGainedInRun = LurkerTeethGainedInRun;
        data.UnlockedDifficulty = UnlockedDifficulty;
        data.RunCount = RunCount;
        
        // The saved upgrade list is rebuilt from scratch and holds only each upgrade's ID, which
        // LoadDataCore resolves again.
        data.MetaUpgrades.Clear();
        foreach (MetaUpgradeInstance metaUpgrade in UnlockedMetaUpgrades)
        {
            SerializableMetaUpgrade toSave = new SerializableMetaUpgrade()
            {
                ID = metaUpgrade.MetaUpgrade.ID,
            };
            data.MetaUpgrades.Add(toSave);
        }
        
        // Both NPC lists are handed over as references, not copied.
        data.UnlockedNPCs = UnlockedNPCs;
        data.NPCsUnlockedInRun = NPCsUnlockedInRun;
    }
    
    /// <summary>
    /// Resets only crystals, upgrades and run count; LoadDataCore assigns every other loaded field
    /// itself.
    /// </summary>
    public void Clear()
    {
        AetherCrystals = 0;
        UnlockedMetaUpgrades.Clear();
        RunCount = 0;
    }
    #endregion
    
    #region Subclasses

    /// <summary>
    /// Inspector grouping of meta upgrades per NPC. Validate, run from OnValidate, keeps the hidden
    /// name field equal to the Npc value.
    /// </summary>
    [Serializable]
    public class MetaData
    {
        [HideInInspector]
        public string name;
        public List<MetaUpgrade> MetaUpgrades;
        public EMetaUpgradeNPC Npc;

        public void Validate()
        {
            name = Npc.ToString();
        }
    }
    #endregion
}
