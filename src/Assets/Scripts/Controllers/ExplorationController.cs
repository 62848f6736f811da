/*
 * Drives the exploration side of a run. It picks the start routine for each loaded area, seeds and
 * generates the level map, and pushes or pops this object's game-state layers around cinematics
 * and menus. It chains the starter and secondary memento popups, starts combats from overworld
 * monster groups, and tracks loot drops against pity thresholds. It also manages aether-spring
 * boons through a per-element level table. Run state is saved and loaded through the save-file
 * manager, and loot counters are saved from a map-start snapshot rather than their live values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// Singleton that registers itself as a save-file object in Start and unregisters in OnDestroy.
/// </summary>
public class ExplorationController : MonoBehaviour, ISaveFile
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static ExplorationController Instance { get; private set; }

    /// <summary>
    /// The four secondary mementos are chosen by GetSecondaryMementoForStarter from the starter
    /// monster's Name.
    /// </summary>
    public MonsterMemento SecondaryMementoJotunn;
    public MonsterMemento SecondaryMementoCherufe;
    public MonsterMemento SecondaryMementoNixe;
    public MonsterMemento SecondaryMementoMinokawa;
    /// <summary>
    /// Passed to StartLevel as the map bubble. A bubble in the First section generates a fresh
    /// randomized map; any other bubble generates the next bubble from afterTutorialLevelBiome.
    /// </summary>
    public MapBubble AfterTutorialMapBubble;
    public MapBubble AfterRestSiteMapBubble;
    public EArea AfterRestSiteArea;
    [SerializeField] public TilemapLevelBiome afterTutorialLevelBiome;

    public int NewGameSouls = 1;
    [SerializeField] private List<EElement> activeAetherSprings = new List<EElement>();
    [Space, SerializeField] public List<GameObject> AvailableBoons;
    [SerializeField] public List<GameObject> AvailableHalfBoons;
    [SerializeField] private float chanceForAdditionalEquipmentDrops = 0.5f;
    /// <summary>
    /// Counts spring boons picked per element. It is created only in ResetAetherSprings, so that
    /// call must come before ActivateAetherSpring, GetPossibleBoons or LoadDataRun's level
    /// counting. Values of 1 and 2 steer which elements are offered next.
    /// </summary>
    Dictionary<EElement, int> boonLevel;
    /// <summary>
    /// Holds PityCounter threshold values already satisfied this run. The startOfMap copy is the
    /// snapshot taken in MapFinished, and SaveData writes that snapshot.
    /// </summary>
    private List<int> fulfilledPityCounter = new List<int>();
    private List<int> startOfMapPityCounter = new List<int>();
    private MonsterGroup lastMonsterGroup;
    /// <summary>
    /// Snapshot of lootDropCounter at the last map boundary. Saving this instead of the live count
    /// rolls back drops from an unfinished map on reload.
    /// </summary>
    private int startOfMapLootDropCounter = 0;
    private int lootDropCounter = 0;
    /// <summary>
    /// Stays -1 until SetUnansweredLurkerQuestion is called. SaveData does not write it.
    /// </summary>
    private int unansweredLurkerQuestionID = -1;
    private bool passedLurkerQuestion;

    private void Awake()
    {
        EncounterGroups = new List<MonsterGroup>();

        // A duplicate returns before Initialize, so only the surviving instance gets the boon
        // lists.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            Instance = this;
        }

        Initialize();
    }

    public EArea CurrentArea { get; set; }
    public int CurrentZone { get; set; }
    /// <summary>
    /// Falls back to one zone while no LevelGenerator exists.
    /// </summary>
    public int ZoneCount { get { return LevelGenerator.Instance == null ? 1 : LevelGenerator.Instance.LevelBiome.ZoneCount; } }
    public int TotalCombatsWonThisRun { get; set; }
    public EDifficulty Difficulty { get; set; }
    public List<MonsterEncounter> EncounterData { get; set; }
    public List<MonsterGroup> EncounterGroups { get; set; }
    public List<Boon> ActiveBoons { get; set; }
    public List<BoonInstance> ActiveBoonInstances { get; set; }
    public bool IsInRestSite { get { return SceneLoader.Instance.CurrentSceneType == ESceneType.RestSite; } }
    public bool IsExplorationArea { get { return SceneLoader.Instance.CurrentSceneType == ESceneType.Exploration; } }
    /// <summary>
    /// True only while the inventory holds no mementos at all.
    /// </summary>
    public bool ShouldShowStarterSelection {  get { return InventoryManager.Instance.Mementos.Count == 0; } }

    // Getter
    public List<EElement> ActiveAetherSprings { get { return activeAetherSprings; } }

    /// <summary>
    /// boonLevel is not created here; it first exists after ResetAetherSprings.
    /// </summary>
    private void Initialize()
    {
        activeAetherSprings = new List<EElement>();
        ActiveBoons = new List<Boon>();
        ActiveBoonInstances = new List<BoonInstance>();
    }

    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }
    #region Start
    /// <summary>
    /// Returns the callback to run for a loaded area, or null when nothing should start. Pilgrims
    /// Rest and rest sites only record the area. The tutorial and the first area of AreaOrder on
    /// its first bubble return their own starters without setting CurrentArea here. For example,
    /// AreaOrder[0] with isFirstBubble false falls through to StartCurrentArea.
    /// </summary>
    public UnityAction GetStartFunction(EArea area, bool isRestSite, bool isFirstBubble)
    {
        if (area == EArea.PilgrimsRest || isRestSite)
        {
            CurrentArea = area;
            return null;
        }

        if (area == EArea.Tutorial)
        {
            return StartTutorialArea;
        }

        if (SceneLoader.Instance.AreaOrder[0] == area && isFirstBubble)
        {
            return StartFirstArea;
        }

        CurrentArea = area;
        return StartCurrentArea;
    }
    public void StartFirstArea()
    {
        // Passing true makes StartLevel look for saved data of the next area when deciding whether
        // to reuse the saved seed.
        StartLevel(SceneLoader.Instance.AreaOrder[0], true);

        // A new run (start items, save, fresh springs) begins only when there is no saved data for
        // this area or the saved party is empty, so a resumed save keeps its items and boons.
        if (!SaveFileManager.instance.HasDataOfCurrentArea(true, true) || SaveFileManager.instance.GetActiveMonsters().Count <= 0)
        {
            StartRun();
            ResetAetherSprings();
        }
    }

    public void StartPilgrimsRest()
    {
        GameStateManager.Instance.RemoveStateLayer(this);
        PilgrimsRestPopupCheck();
    }

    /// <summary>
    /// Zero mementos opens the starter flow and exactly one grants the fixed secondary memento.
    /// Both push an InMenu layer that the end of each popup chain removes. Two or more mementos
    /// show nothing.
    /// </summary>
    public void PilgrimsRestPopupCheck()
    {
        if (ShouldShowStarterSelection)
        {
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
            TutorialMonsterMessage();
        }
        else if(InventoryManager.Instance.Mementos.Count == 1)
        {
            // Show Second Monster Selection, which cant be skipped.
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
            GrantSecondaryMemento();
        }
    }

    public void StartTutorialArea()
    {
        MonsterManager.Instance.InitializeMonsterManager(true, true);

        // A save with monsters already in this area skips the intro, so the cutscene is not
        // replayed on reload.
        if (SaveFileManager.instance.HasDataOfCurrentArea(true, true) && SaveFileManager.instance.GetActiveMonsters().Count > 0)
        {
            return;
        }

        // Start Tutorial Intro/Cutscene
        TutorialIntroScript.Instance.IntroCutscene.Open(StartTutorial);
    }

    /// <summary>
    /// Runs as the intro cutscene's close callback. Skipping the tutorial loads Pilgrims Rest
    /// directly. Otherwise the starter popup opens after a 1.5 second timer, while the InMenu layer
    /// holds input.
    /// </summary>
    private void StartTutorial()
    {
        if(GameSettingsController.Instance.SkipTutorial)
        {
            WwiseAudioController.Instance.ReturnToPilgrimsRest();
            GameController.Instance.SceneLoader.LoadScenesAsync(SceneLoader.Instance.PilgrimsRest, ESceneType.PilgrimsRest, true, true);
        }
        else
        {
            Timer.StartTimer(gameObject, 1.5f, TutorialMonsterMessage);
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu);
            WwiseAudioController.Instance.StartExploration(CurrentArea);
            ResetAetherSprings();
        }
    }

    public void StartNextArea()
    {
        // The InCinematic layer pushed below is popped by FinishSpawnAnimation when the 3 second
        // timer fires.
        StartLevel(SceneLoader.Instance.GetNextArea(CurrentArea));

        Timer.StartTimer(gameObject, 3, FinishSpawnAnimation);
        // May Cause Bugs if the level position is not set properly via the level generator
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
    }

    public void StartCurrentArea()
    {
        StartLevel(CurrentArea, false);

        Timer.StartTimer(gameObject, 3, FinishSpawnAnimation);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
    }

    public void StartAfterTutorialArea()
    {
        StartLevel(EArea.PilgrimagePath, false, AfterTutorialMapBubble);

        Timer.StartTimer(gameObject, 3, FinishSpawnAnimation);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
    }

    public void StartAfterRestSiteArea()
    {
        StartLevel(AfterRestSiteArea, true, AfterRestSiteMapBubble);

        Timer.StartTimer(gameObject, 3, FinishSpawnAnimation);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
    }

    /// <summary>
    /// Random.value lies in [0, 1], so the fresh seed falls between 0 and 100000. When the save
    /// holds data for the area being checked, the saved seed is used instead, so reloading
    /// regenerates the same map.
    /// </summary>
    private void StartLevel(EArea area, bool checkNextArea = true, MapBubble mapBubble = null)
    {
        int newSeed = (int)(UnityEngine.Random.value * 100000f);

        // checkNextArea chooses between the save's next-area check and its current-area check.
        if (checkNextArea ? SaveFileManager.instance.HasDataOfNextArea(false) : SaveFileManager.instance.HasDataOfCurrentArea(false, true))
        {
                newSeed = SaveFileManager.instance.GetSeed();
        }


        LevelGenerator.Instance.counterSeed = newSeed;
        LevelGenerator.Instance.NumberOfAreas = 9;
        // With no bubble, the tutorial skips map generation entirely, while every other area
        // generates a randomized map for that area.
        if (mapBubble != null)
        {
            if (mapBubble.BubbleSection == MapBubble.MapBubbleSection.First)
            {
                LevelGenerator.Instance.GenerateRandomizedMap(true, area, mapBubble);
            }
            else
            {
                LevelGenerator.Instance.GenerateNextMapBubble(mapBubble, afterTutorialLevelBiome, true);
            }
        }
        else if (area != EArea.Tutorial)
        {
            LevelGenerator.Instance.GenerateRandomizedMap(true, area);
        }

        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InExploration);

        // Visibility follows CurrentArea rather than the area argument, and the HUD stays hidden
        // in the Void.
        UIController.Instance.SetExplorationHUDVisibility(CurrentArea == EArea.Void ? false : true, true, false);

        // Reset Aether Charges here, so that we avoid weirdness with Bloodletter having no Aether to steal
        // Note, the UI isn't actually visible during the black screen so it used to "pop in"
        InventoryManager.Instance.ResetCharges();

        WwiseAudioController.Instance.StartExploration(area);

        // The banner text comes from GetCurrentArea, so inside a rest site it reads the rest-site
        // name whatever the area is.
        if (CurrentArea != EArea.Void)
            UIController.Instance.BigTextBanner.Open(GetCurrentArea(CurrentArea, IsInRestSite));
    }

    /// <summary>
    /// First link of the starter chain: popup, then shrine in StarterSelection, then
    /// FinishStarterSelect, then the memento popup, then FinishedStarterMementoPopup.
    /// </summary>
    private void TutorialMonsterMessage()
    {
        PopupController.Instance.Open(Loca.TEXT("First Monster"), Loca.TEXT("Choose your Soulbonded monster. \n(You can start with this monster in future runs.)"), OpenTutorialMonsterSelect);
    }

    // this is a lot of work to just raise the monster select screen :'(
    private void OpenTutorialMonsterSelect()
    {
        UIController.Instance.SetMonsterShrineVisibility(visible: true, EShrineState.StarterSelection, 0, () => FinishStarterSelect());
    }

    private void FinishStarterSelect()
    {
        // Uses the first owned memento, which is the one just picked, and indexes AllMonsters by
        // its monster's ID.
        MonsterMementoPopup.Instance.UnlockNewMonsterMementoNotification(MonsterManager.Instance.AllMonsters[InventoryManager.Instance.Mementos.First().Monster.ID], EMonsterShift.Normal, FinishedStarterMementoPopup);
    }

    /// <summary>
    /// In the tutorial this starts the run, records one revive for the first active monster, pops
    /// the InMenu layer and lifts the black screen. In any other area the chain continues into the
    /// secondary memento.
    /// </summary>
    private void FinishedStarterMementoPopup()
    {
        if (CurrentArea == EArea.Tutorial)
        {
            StartRun();

            StatisticsManager.Instance.IncreaseStatistic(EStatistic.MonstersRevived, MonsterManager.Instance.Active.First().ID, 1);

            GameStateManager.Instance.RemoveStateLayer(this);
            UIController.Instance.SetBlackScreenVisibility(false);

            TutorialExplorationManager.Instance.EnableFirstDialogue();
        }
        else
        {
            GrantSecondaryMemento();
        }
    }

    /// <summary>
    /// Looks up the companion memento for the first owned memento's monster, unlocks it in the
    /// Normal shift, and shows its popup. The popup's callback pops the InMenu layer.
    /// </summary>
    private void GrantSecondaryMemento()
    {
        MonsterMemento mementoForStarter = GetSecondaryMementoForStarter(
            InventoryManager.Instance.Mementos.First().Monster);

        InventoryManager.Instance.UnlockMonsterMemento(mementoForStarter.Monster, EMonsterShift.Normal);
        MonsterMementoPopup.Instance.UnlockNewMonsterMementoNotification(
            mementoForStarter.Monster,
            EMonsterShift.Normal,
            FinishedSecondaryMementoPopup);
    }

    private void FinishedSecondaryMementoPopup()
    {
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    private void StartRun()
    {
        AddStartItems();
        // AddStartItems must run first so the saved run already contains the starting setup.
        SaveFileManager.instance.SaveGame(false);    // Avoids a situation where the Player has an unsaveable new run open.
    }

    /// <summary>
    /// Zeroes both live and snapshot loot state so a new run starts with no pity thresholds met.
    /// </summary>
    public void CleanupLootdropData()
    {
        lootDropCounter = 0;
        startOfMapLootDropCounter = 0;
        fulfilledPityCounter.Clear();
        startOfMapPityCounter.Clear();
    }

    private void FinishSpawnAnimation()
    {
        GameStateManager.Instance.RemoveStateLayer(this);
    }
    #endregion

    #region Encounters

    /// <summary>
    /// Called at a map boundary. The list is copied so later pity entries do not leak into the
    /// snapshot that SaveData writes.
    /// </summary>
    public void MapFinished()
    {
        startOfMapLootDropCounter = lootDropCounter;
        startOfMapPityCounter = new List<int>(fulfilledPityCounter);
    }

    /// <summary>
    /// Counts one drop, then marks at most one pity option as met. That option is the first in
    /// table order whose rarity matches the drop, whose reward type appears among the drop's
    /// rewards, and whose threshold is not already recorded.
    /// </summary>
    public void LootDropDetermined(LootDropTable table, LootDropTable.LootDropOption lootDrop)
    {
        lootDropCounter++;

        foreach(LootDropTable.PityOption pityDrop in table.PityDrops)
        {
            if (pityDrop.Rarity != lootDrop.Rarity)
                continue;

            if (!lootDrop.LootRewards.Any(reward => reward.RewardType == pityDrop.RewardType))
                continue;

            if (fulfilledPityCounter.Contains(pityDrop.PityCounter))
                continue;

            fulfilledPityCounter.Add(pityDrop.PityCounter);
            break;
        }
    }

    public bool CheckShouldUsePityDrop(LootDropTable.PityOption pityDrop)
    {
        // The drop being decided is number lootDropCounter + 1. For example, a counter of 4 and a
        // PityCounter of 5 gives 5 >= 5, so the option is used if 5 is not yet recorded.
        // Thresholds are stored by value, so options sharing a PityCounter share one entry.
        return lootDropCounter + 1 >= pityDrop.PityCounter && !fulfilledPityCounter.Contains(pityDrop.PityCounter);
    }

    /// <summary>
    /// Unless ignoreGameState is set, combat needs at least one of: exploration state, an aether
    /// blitz, or a dash in progress. The group is remembered in lastMonsterGroup for
    /// ClearLastEncounter.
    /// </summary>
    public void StartCombat(MonsterGroup monsters, bool aetherBlitzed, OverworldMonster blitzedMonster, bool loadingIntoCombat = false, bool ignoreGameState = false)
    {
        if (!ignoreGameState)
        {
            // We are only allowed to blitz a monster, during dash, which is part of exploration
            if (GameStateManager.Instance.CurrentState != GameStateManager.EGameState.InExploration && !aetherBlitzed && !PlayerMovementController.Instance.IsDashing)
            {
                return;
            }
        }

        // Without a blitzed monster, only the first trigger found, inactive ones included, is
        // flagged. When loading into combat with a blitzed monster, the triggers are left as they
        // are.
        if (blitzedMonster == null)
        {
            // Regular Combat with normal stats
            monsters.GetComponentInChildren<MonsterGroupTrigger>(true).StartedCombat = true;
        }
        else if (!loadingIntoCombat)
        {
            // Aether Strengthened Combat
            MonsterGroupTrigger[] monsterGroupTriggers = monsters.GetComponentsInChildren<MonsterGroupTrigger>(true);
            foreach (MonsterGroupTrigger trigger in monsterGroupTriggers)
            {
                // Only the trigger whose Monster is the blitzed one gets StartedCombat and
                // GotStaggered, while every trigger records the player's current height advantage.
                trigger.StartedCombat = blitzedMonster == trigger.Monster;
                trigger.GotStaggered = blitzedMonster == trigger.Monster;
                trigger.PlayerHadHeightAdvantage = PlayerController.Instance.HasHeightAdvantage;
            }
        }

        lastMonsterGroup = monsters;
        // IndexOf gives -1 when blitzedMonster is null or not part of this group.
        GameController.Instance.StartCombat(monsters.EncounterData, aetherBlitzed, monsters.OverworldMonsters.IndexOf(blitzedMonster));
        UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(false);
        UIController.Instance.SetExplorationHUDVisibility(false, false, false);
        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);
    }

    /// <summary>
    /// Shows or hides the player, level, lighting and character together. Lighting is reset only
    /// when showing, and the null checks let this run before a level exists.
    /// </summary>
    public void SetExplorationVisibility(bool isVisible)
    {
        PlayerController.Instance.gameObject.SetActive(isVisible);

        if (isVisible)
        {
            PlayerLightController.Instance.ResetLighting();
        }

        if (GameController.Instance.CurrentLevel != null)
        {
            GameController.Instance.CurrentLevel.gameObject.SetActive(isVisible);
        }

        if (GameController.Instance.ExplorationLighting != null)
        {
            GameController.Instance.ExplorationLighting.gameObject.SetActive(isVisible);
        }

        if (GameController.Instance.PlayerCharacter != null)
        {
            GameController.Instance.PlayerCharacter.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// Null checks skip groups that have been destroyed since they were listed.
    /// </summary>
    public void StopMonsterGroupsFromChasing()
    {
        foreach (MonsterGroup encounter in EncounterGroups)
        {
            if (encounter != null)
            {
                encounter.StopMonsterGroupChase();
            }
        }
    }

    /// <summary>
    /// Finishes the last combat's group once and forgets it, so further calls return early.
    /// </summary>
    public void ClearLastEncounter()
    {
        if (lastMonsterGroup == null)
        {
            return;
        }

        lastMonsterGroup.FinishCombat(false);
        lastMonsterGroup = null;
    }

    #endregion

    #region Boons
    /// <summary>
    /// Sets up inventory, consumables and the aethermancer's run-start skills, then fills the
    /// level's monster shrine. The cast expects the map's MonsterShrine to be a
    /// MonsterShrineTrigger.
    /// </summary>
    public void AddStartItems()
    {
        InventoryManager.Instance.InitPlayerStartSetup();
        PlayerController.Instance.AddStartConsumables();

        MonsterManager.Instance.AethermancerMonster.SkillManager.OnRunStart();

        ((MonsterShrineTrigger)LevelGenerator.Instance.Map.MonsterShrine).GenerateMementosForShrine(true, false);
    }

    /// <summary>
    /// Assigns new lists rather than clearing the old ones, so references taken earlier keep their
    /// old contents. All four elements start at level 0.
    /// </summary>
    public void ResetAetherSprings()
    {
        activeAetherSprings = new List<EElement>();
        ActiveBoons = new List<Boon>();
        ActiveBoonInstances = new List<BoonInstance>();
        ExplorationHUD.Instance.UpdateBoonText();
        boonLevel = new Dictionary<EElement, int>
        {
            {EElement.Fire, 0},
            {EElement.Water, 0},
            {EElement.Wind, 0},
            {EElement.Earth, 0}
        };
    }

    /// <summary>
    /// With getAllBoons, returns the full pool unfiltered. Otherwise the offered tier is one above
    /// the highest tier among elemental active boons, starting at 1: holding tiers 1 and 2 gives
    /// tier 3.
    /// </summary>
    public List<GameObject> GetPossibleBoons(bool getAllBoons = false)
    {
        if (getAllBoons)
        {
            return AvailableBoons;
        }
        else
        {
            // Element selection runs before the tier count and may draw random values, whichever
            // tier results.
            List<EElement> elements = GetPossibleAetherBoonElements();

            int currentLevelTier = 1;
            ActiveBoons.ForEach(x =>
            {
                if (x.Element != EElement.None && x.Tier >= currentLevelTier)
                {
                    currentLevelTier = x.Tier + 1;
                }
            });

            if (currentLevelTier != 3)
            {
                return AvailableBoons.Where(x => x.GetComponent<Boon>().Tier == currentLevelTier && elements.Contains(x.GetComponent<Boon>().Element)).ToList();
            }
            else
            {
                // A repeated element means one element reached level 2, so tier 3 offers only that
                // element's boons, special ones included. With two different elements, special
                // boons are left out.
                if (elements[0] == elements[1])
                {
                    return AvailableBoons.Where(x => x.GetComponent<Boon>().Tier == currentLevelTier && elements[0] == x.GetComponent<Boon>().Element).ToList();
                }
                return AvailableBoons.Where(x => x.GetComponent<Boon>().Tier == currentLevelTier && elements.Contains(x.GetComponent<Boon>().Element) && !x.GetComponent<Boon>().SpecialBoon).ToList();
            }
        }
    }

    /// <summary>
    /// Returns the first entry, or None when the list is empty.
    /// </summary>
    public EElement GetActiveAetherSpring()
    {
        if (activeAetherSprings.Count == 0)
            return EElement.None;

        return activeAetherSprings[0];
    }

    public void ActivateAetherSpring(GameObject selectedBoon)
    {
        // The element's level rises before activation, which moves later element and tier choices
        // along.
        boonLevel[selectedBoon.GetComponent<Boon>().Element]++;

        ActivateBoon(selectedBoon);
    }


    public void ActivateBoon(GameObject selectedBoon)
    {
        Boon boon = selectedBoon.GetComponent<Boon>();

        // Picking an altar table boon first removes any altar table boons already held, so at most
        // one set of them stays active.
        if (boon.IsAltarTableBoon)
        {
            RemoveAltarTableBoon();
        }

        ActivateBoon(boon);

        ExplorationHUD.Instance.UpdateBoonText();

    }

    /// <summary>
    /// Sums ValueGained over every Gold-effect boon, so two boons worth 5 and 10 add 15 gold.
    /// </summary>
    public int GetAdditionalGoldFromBoons()
    {
        int goldFromBoons = 0;

        foreach (Boon boon in ActiveBoons)
        {
            if (boon.Effect == Boon.BoonEffect.Gold)
            {
                goldFromBoons += boon.ValueGained;
            }
        }

        return goldFromBoons;
    }

    public bool HasPurifyingBoon()
    {
        return ActiveBoons.Where(x => x.Effect == Boon.BoonEffect.Purifying).ToList().Count > 0;
    }

    public Boon GetPurifyingBoon()
    {
        // Returns the first purifying boon in activation order, or null.
        var l = ActiveBoons.Where(x => x.Effect == Boon.BoonEffect.Purifying).ToList();
        if (l.Count == 0)
            return null;
        else return l.First();
    }

    /// <summary>
    /// Each Experience boon rolls once per call against ChanceGained, so a chance of 0 never
    /// triggers. SingleAlly adds the value to one random index below the active monster count,
    /// while AllAllies adds it to every entry. The array is changed in place and returned.
    /// </summary>
    public int[] AddEXPFromBoons(int[] currentEXP)
    {
        foreach (Boon boon in ActiveBoons.Where(x => x.Effect == Boon.BoonEffect.Experience))
        {
            // Have to add exp for each monster here since we don't add EXP per combat.
            if (UnityEngine.Random.value < boon.ChanceGained)
            {
                if (boon.BoonTarget == ETargetType.SingleAlly)
                {
                    int index = UnityEngine.Random.Range(0, MonsterManager.Instance.Active.Count);
                    currentEXP[index] += boon.ValueGained;
                }
                else if (boon.BoonTarget == ETargetType.AllAllies)
                {
                    for (int i = 0; i < currentEXP.Length; i++)
                    {
                        currentEXP[i] += boon.ValueGained;
                    }   
                }
            }
        }
        
        return currentEXP;
    }

    /// <summary>
    /// Only boons with a positive duration count combats. With a duration of 3, the third call
    /// brings CombatCount to 3 and removes the boon. Removals are collected first because
    /// RemoveBoon changes the list being enumerated.
    /// </summary>
    public void IncreaseBoonCombatCount()
    {
        List<BoonInstance> removeInstances = new List<BoonInstance>();
        foreach (BoonInstance boonInstance in ActiveBoonInstances.Where(x => x.Boon.BoonDuration > 0))
        {
            boonInstance.CombatCount++;
            if (boonInstance.CombatCount >= boonInstance.Boon.BoonDuration)
            {
                removeInstances.Add(boonInstance);
            }
        }

        foreach (BoonInstance removeInstance in removeInstances)
        {
            RemoveBoon(removeInstance);
        }
        ExplorationHUD.Instance.UpdateBoonText();
    }

    private void RemoveAltarTableBoon()
    {
        // ToList takes a copy because RemoveBoon changes ActiveBoonInstances during the loop.
        foreach (BoonInstance boonInstance in ActiveBoonInstances.Where(x => x.Boon.IsAltarTableBoon).ToList())
        {
            RemoveBoon(boonInstance);
        }
    }

    /// <summary>
    /// Drops the instance and its boon. For Perk boons it also strips every perk this boon applied
    /// from its owner, skipping perks with no owner.
    /// </summary>
    private void RemoveBoon(BoonInstance boonInstance)
    {
        Debug.Log("Removed: " + boonInstance.Boon.Name);

        ActiveBoonInstances.Remove(boonInstance);
        ActiveBoons.Remove(boonInstance.Boon);

        if (boonInstance.Boon.Effect == Boon.BoonEffect.Perk)
        {
            for (int i = 0; i < boonInstance.AppliedPerks.Count; i++)
            {
                Monster owner = boonInstance.AppliedPerks[i].Owner;
                if(owner != null)
                {
                    owner.Stats.RemovePerk(boonInstance.AppliedPerks[i]);
                }
            }
        }
    }

    /// <summary>
    /// Returns the pair of elements offered at a spring. An element at level 2 is returned twice. A
    /// single level-1 element is paired with a random one of the other three, and exactly two
    /// level-1 elements are returned as they are. With no levels, the generator is stabilized and
    /// two distinct elements are drawn.
    /// </summary>
    private List<EElement> GetPossibleAetherBoonElements()
    {
        List<EElement> possibleElements = new List<EElement>() {
                EElement.Fire,
                EElement.Water,
                EElement.Wind,
                EElement.Earth
            };

        if (boonLevel.ContainsValue(2))
        {
            EElement element = boonLevel.Keys.Where(x => boonLevel[x] == 2).ToList()[0];
            return new List<EElement>() { element, element };
        }
        else if (boonLevel.ContainsValue(1))
        {
            List<EElement> elements = boonLevel.Keys.Where(x => boonLevel[x] == 1).ToList();
            possibleElements.Remove(elements[0]);

            if (elements.Count == 1)
            {
                // RoundToInt(value * (count - 1)) maps to an index in range. For a count of 3, a
                // value of 0.4 gives 0.8 and rounds to 1, while the end indices each cover half as
                // much of the range as the middle ones.
                EElement secondElement = possibleElements[Mathf.RoundToInt(UnityEngine.Random.value * (possibleElements.Count - 1))];
                return new List<EElement>() { elements[0], secondElement, };
            }
            else if (elements.Count == 2)
            {
                return elements;
            }
            else
            {
                // More than two level-1 elements has no pairing and yields null.
                Debug.LogError("Issue choosing elements");
                return null;
            }
        }
        else
        {
            LevelGenerator.Instance.StabilizeGeneration(351697);

            EElement thisElement = possibleElements[Mathf.RoundToInt(UnityEngine.Random.value * (possibleElements.Count - 1))];
            possibleElements.Remove(thisElement);
            EElement otherElement = possibleElements[Mathf.RoundToInt(UnityEngine.Random.value * (possibleElements.Count - 1))];

            return new List<EElement>() { thisElement, otherElement };
        }
    }

    /// <summary>
    /// Gives each active Perk boon's perk to the last monster in the active list. The last entry of
    /// Perks is read as the one just added, then tagged with its source and recorded so RemoveBoon
    /// can strip it later.
    /// </summary>
    public void ActivateBoonEffectsForRebirthedMonster()
    {
        foreach(var boon in ActiveBoonInstances.Where(x => x.Boon.Effect == Boon.BoonEffect.Perk))
        {
            var monsters = MonsterManager.Instance.Active;
            var monster = monsters[monsters.Count - 1];

            monster.Stats.AddPerk(boon.Boon.AppliedPerk, 1f);
            monster.Stats.Perks[monster.Stats.Perks.Count - 1].BoonSource = boon;
            boon.AppliedPerks.Add(monster.Stats.Perks[monster.Stats.Perks.Count - 1]);
        }
    }

    private void ActivateBoon(Boon boon)
    {
        // The boon is marked discovered and listed before its effect branch runs.
        Boon activeBoon = boon;

        activeBoon.IsDiscovered = true;
        ActiveBoons.Add(activeBoon);
        Debug.Log("Activating boon: " + activeBoon.Name);

        if (activeBoon.Effect == Boon.BoonEffect.Combat)
        {
            // Combat boons get an instance so IncreaseBoonCombatCount and SaveData can track their
            // combat count.
            ActiveBoonInstances.Add(new BoonInstance(activeBoon, MonsterManager.Instance.AethermancerMonster));
        }
        else if (activeBoon.Effect == Boon.BoonEffect.EquipmentDrop)
        {
            LevelGenerator.Instance.PropGenerator.RerollEquipment();
        }
        else if (activeBoon.Effect == Boon.BoonEffect.Perk)
        {
            if (activeBoon.AppliedPerk == null)
            {
                Debug.LogError("Missing perk for boon: " + activeBoon.Name);
                return;
            }

            // The instance collects every perk it applies, so RemoveBoon can undo them on all
            // monsters.
            BoonInstance instance = new BoonInstance(activeBoon, MonsterManager.Instance.AethermancerMonster);
            ActiveBoonInstances.Add(instance);
            instance.AppliedPerks = new List<PerkInstance>();

            for (int i = 0; i < MonsterManager.Instance.Active.Count; i++)
            {
                // Apply the perk to each active monster
                Monster monster = MonsterManager.Instance.Active[i];

                monster.Stats.AddPerk(activeBoon.AppliedPerk, 1f);
                monster.Stats.Perks[monster.Stats.Perks.Count - 1].BoonSource = instance;

                instance.AppliedPerks.Add(monster.Stats.Perks[monster.Stats.Perks.Count - 1]);
            }
        }
    }
    #endregion

    #region Load & Save
    /// <summary>
    /// Returns true without reading anything.
    /// </summary>
    public bool LoadDataCore(GameData data)
    {
        return true;
    }
    
    /// <summary>
    /// Rebuilds run boons from saved IDs and skips IDs that do not resolve. Only Combat boons get
    /// instances, restored with their saved combat count. Elemental boons raise boonLevel, so tier
    /// and element choices resume where they were. Any exception is logged and reported as false.
    /// </summary>
    public bool LoadDataRun(GameData data)
    {
        try
        {
            ActiveBoons.Clear();
            ActiveBoonInstances.Clear();
            TotalCombatsWonThisRun = data.TotalCombatsFoughtThisRun;
            // Must come before the loop so boonLevel exists before it is incremented.
            ResetAetherSprings();

            foreach (SerializableBoon m in data.Boons)
            {
                Referenceable referenceable = WorldData.Instance.GetReferenceable(m.ID, true);
                if (referenceable != null)
                {
                    Boon boon = (Boon)referenceable;
                    ActiveBoons.Add(boon);
                    if(boon.Effect == Boon.BoonEffect.Combat)
                    {
                        BoonInstance boonInstance = new BoonInstance(boon, MonsterManager.Instance.AethermancerMonster);
                        boonInstance.CombatCount = m.CombatCount;
                        ActiveBoonInstances.Add(boonInstance);
                    } 
                    if (boon.Element != EElement.None)
                    {
                        boonLevel[boon.Element]++;
                    }
                }
            }

            ExplorationHUD.Instance.UpdateBoonText();
            ExplorationHUD.Instance.UpdateRessourcesText();

            Difficulty = (EDifficulty)data.Difficulty;
            passedLurkerQuestion = data.PassedLurkerQuestion;

            return true;
        } 
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Data in the Exploration Controller!");
            return false;
        }
    }

    /// <summary>
    /// Live and snapshot counters both start from the saved values. The lists are copied so the two
    /// never share one instance.
    /// </summary>
    public void LoadLootcounter(GameData data)
    {
        lootDropCounter = data.LootCounter;
        startOfMapLootDropCounter = data.LootCounter;
        fulfilledPityCounter = new List<int>(data.FullfilledPityCounter);
        startOfMapPityCounter = new List<int>(data.FullfilledPityCounter);
    }

    public bool LoadDataBubble(GameData data)
    {
        return true;
    }

    /// <summary>
    /// Writes the map-start loot snapshot rather than the live counters. Boons without an instance
    /// are saved with a combat count of 0.
    /// </summary>
    public void SaveData(GameData data)
    {
        data.Boons.Clear();
        data.TotalCombatsFoughtThisRun = TotalCombatsWonThisRun;
        data.LootCounter = startOfMapLootDropCounter;
        data.FullfilledPityCounter = new List<int>(startOfMapPityCounter);

        foreach (Boon boon in ActiveBoons)
        {
            BoonInstance instance = GetBoonInstanceForBoon(boon);
            SerializableBoon m = new SerializableBoon()
            {
                ID = boon.ID,
                CombatCount = instance != null ? instance.CombatCount : 0
            };
            data.Boons.Add(m);
        }

        data.Difficulty = (int)Difficulty;
        data.PassedLurkerQuestion = passedLurkerQuestion;
    }

    /// <summary>
    /// Matches by reference and returns the first hit, or null.
    /// </summary>
    public BoonInstance GetBoonInstanceForBoon(Boon boon)
    {
        foreach(BoonInstance instance in ActiveBoonInstances)
        {
            if (instance.Boon == boon)
                return instance;
        }
        return null;
    }

    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }
    #endregion

    /// <summary>
    /// Inside a rest site this always returns the rest-site name, and areas not listed map to an
    /// empty string.
    /// </summary>
    public static string GetCurrentArea(EArea area, bool isInRestSite)
    {
        if (isInRestSite)
        {
            return Loca.TEXT("Rest Site");
        }

        switch (area)
        {
            case EArea.PilgrimsRest:
                return Loca.TEXT("Pilgrims Rest");
            case EArea.PilgrimagePath:
                return Loca.TEXT("Pilgrimage Path");
            case EArea.ForbiddenFortress:
                return Loca.TEXT("Forbidden Fortress");
            case EArea.GardenDistrict:
                return Loca.TEXT("Garden District");
            case EArea.Tutorial:
                return Loca.TEXT("Tutorial");
            case EArea.Void:
                return Loca.TEXT("Void");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Reports whether the saved bubble tier is past the last zone index. With a ZoneCount of 3,
    /// tier 3 gives 3 &gt; 2 and is invalid, while tier 2 is valid. A missing biome counts as
    /// valid.
    /// </summary>
    public bool IsBubbleInvalid()
    {
        Debug.Log("Invalid bubble found, porting player to next Rest site");
        TilemapLevelBiome biome = SceneLoader.Instance.GetTilemap(SaveFileManager.instance.GetArea());
        if(biome == null)
        {
            Debug.Log("Level Biome is null");
            return false;
        }

        return SaveFileManager.instance.GetBubbleTier() > biome.ZoneCount - 1;
    }

    /// <summary>
    /// Matched on the starter's Name string; any other name returns null.
    /// </summary>
    public MonsterMemento GetSecondaryMementoForStarter(Monster starter)
    {
        if(starter.Name == "Jotunn")
        {
            return SecondaryMementoJotunn;
        }else if (starter.Name == "Cherufe")
        {
            return SecondaryMementoCherufe;
        }
        else if (starter.Name == "Nixe")
        {
            return SecondaryMementoNixe;
        }
        else if (starter.Name == "Minokawa")
        {
            return SecondaryMementoMinokawa;
        }

        return null;
    }

    /// <summary>
    /// The passed flag is saved and loaded with the run, but the unanswered question ID is kept
    /// only in memory.
    /// </summary>
    public void SetPassedLurkerQuestion(bool wasCorrect)
    {
        this.passedLurkerQuestion = wasCorrect;
    }
    public void SetUnansweredLurkerQuestion(DialogueContainer questionDialogue)
    {
        this.unansweredLurkerQuestionID = questionDialogue.Id;
    }

    public int GetUnansweredLurkerQuestion()
    {
        return unansweredLurkerQuestionID;
    }

    public bool HasPassedLastLurkerQuestion()
    {
        return passedLurkerQuestion;
    }
}
