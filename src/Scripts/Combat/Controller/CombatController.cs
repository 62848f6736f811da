/*
 * Singleton MonoBehaviour that holds the live combat roster and drives a fight's setup and
 * teardown. StartCombat instantiates the encounter's enemies and passes them, with the active
 * player party, to SetMonsters, which rebuilds Enemies, AllMonsters and the three MonsterList
 * targeting wrappers. InitAllMonsters then places and orients every monster, and InitCombatState
 * starts UI, timeline, state and combat modifiers in that order. StartPreview snapshots the roster
 * lists into the Temp lists, and ClearPreview restores them and destroys summons created in
 * between. CleanupCombatData destroys enemies and summons after a fight, while ClearRunData resets
 * the player side; side is decided throughout by Monster.BelongsToPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Executes and controls combat behaviour
/// </summary>
public class CombatController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later controller finding a different instance already set destroys its own
    /// GameObject, so the first one stays.
    /// </summary>
    public static CombatController Instance { get; set; }

    /// <summary>
    /// Instantiated under a non-summon monster's sprite by InitMonster when the fight is a champion
    /// encounter.
    /// </summary>
    public CombatChampionVFX ChampionVfxPrefab;

    public int MaxSummonsPerMonster = 1;

    #region Properties

    // Monsters in Combat
    public List<CombatModifier> CombatModifiers {get; protected set; }

    /// <summary>
    /// Replaced wholesale by SetMonsters, which also points TargetEnemies.Monsters at the same list
    /// object; ClearPreview edits it in place, so that link survives previews.
    /// </summary>
    public List<Monster> Enemies { get; protected set; }
    /// <summary>
    /// Destroyed and emptied in CleanupCombatData; RemoveEnemy also takes a monster out of it.
    /// </summary>
    public List<Monster> DeadEnemies { get; protected set; }

    /// <summary>
    /// Not stored here but read from MonsterManager's Active list each time, so ClearPreview's
    /// Clear/AddRange on it rewrites that manager list directly.
    /// </summary>
    public List<Monster> PlayerMonsters
    {
        get { return MonsterManager.Instance.Active; }
    }

    /// <summary>
    /// Filled by SetMonsters with enemies first, then player monsters; GetBossOrDeity searches it
    /// in that order.
    /// </summary>
    public List<Monster> AllMonsters { get; protected set; }
    public List<Monster> DeadPlayerMonsters { get; protected set; }
    /// <summary>
    /// Only entries that are also in DeadPlayerMonsters get reinitialized during CleanupCombatData,
    /// after which this list is replaced with a new empty one.
    /// </summary>
    public List<Monster> DeadPlayerMonsterToReinitialize { get; protected set; }

    public List<Summon> AllSummons { get; protected set; }

    /// <summary>
    /// Assigned in InitAllMonsters from MonsterManager; InitCombatState uses its State, so
    /// InitAllMonsters has to run first.
    /// </summary>
    public Monster Aethermancer { get; protected set; }

    // Target used by monster
    public MonsterList TargetEnemies { get; protected set; }
    public MonsterList TargetPlayerMonsters { get; protected set; }
    public MonsterList TargetAllMonsters { get; protected set; }

    // Controllers
    public CombatTimeline Timeline { get; protected set; }
    public CombatStateManager State { get; protected set; }
    public CombatPlacements Placements { get; protected set; }
    public CombatBackground Backgrounds { get; protected set; }

    // Status
    public Monster CurrentMonster { get; set; }
    public MonsterEncounter CurrentEncounter { get; set; }

    /// <summary>
    /// Set from StartCombat's enemyOrientation; CombatPlacements mirrors x when it equals 1.
    /// </summary>
    public int CombatOrientation { get; protected set; }
    /// <summary>
    /// Base added to every placement offset in CombatPlacements before mirroring.
    /// </summary>
    public Vector3 CenterPosition { get; protected set; }

    // Status Stack
    public List<PassiveInstance> PassivesTriggerStack { get; protected set; }

    // Hate Mechanic
    public Monster LastAITarget { get; set; }

    /// <summary>
    /// Both aether managers are components added in Awake; only PlayerAether gets IsPlayer = true.
    /// </summary>
    public CombatAetherManager PlayerAether { get; set; }
    public CombatAetherManager EnemyAether { get; set; }

    // Blitz mechanic // player that attacked first monster
    public bool WasAetherBlitzed { get; set; }
    public bool PlayerHadHeightAdvantage { get; set; }

    /// <summary>
    /// Passed to CombatPlacements to pick the recording layout; InitAllMonsters sets it back to
    /// false after enemies and player monsters are placed.
    /// </summary>
    public bool UseRecordingPosition { get; set; }
    /// <summary>
    /// When true, InitMonsters uses each monster's stored InitialCombatPositionIndex instead of
    /// list order, and placements use the fixed three-slot layout.
    /// </summary>
    public bool UseManualPosition { get; set; }

    public CombatVariablesManager CombatVariables { get; set; }
    /// <summary>
    /// Set by StartCombat only when WasAetherBlitzed is true and the index falls inside Enemies.
    /// </summary>
    public Monster BlitzedMonster { get; set; }

    // Preview
    public List<Monster> TempPlayerMonsters { get; set; } = new List<Monster>();
    /// <summary>
    /// Snapshot lists for preview; also recreated in Awake, and the MonsterList wrappers reference
    /// these same objects as PreviewMonsters.
    /// </summary>
    public List<Monster> TempEnemies { get; set; } = new List<Monster>();
    public List<Monster> TempAllMonsters { get; set; } = new List<Monster>();
    public List<Summon> TempAllSummons { get; set; } = new List<Summon>();

    public InputActions Input { get; set; }

    /// <summary>
    /// Get all monsters in Combat
    /// </summary>
    /// <param name="playerMonsters"></param>
    /// <returns></returns>
    public List<Monster> GetMonsters(bool playerMonsters)
    {
        if (!playerMonsters) return Enemies;
        else return PlayerMonsters;
    }

    /// <summary>
    /// Builds a new list each call, player monsters first, which is the reverse of AllMonsters'
    /// order.
    /// </summary>
    public List<Monster> GetMonsters()
    {
        List<Monster> all = new List<Monster>();
        all.AddRange(PlayerMonsters);
        all.AddRange(Enemies);

        return all;
    }

    public List<Monster> GetAlliedMonsters(Monster monster)
    {
        if(!monster.BelongsToPlayer) return Enemies;
        else return PlayerMonsters;
    }

    public List<Monster> GetOppositeMonsters(Monster monster)
    {
        if (!monster.BelongsToPlayer) return PlayerMonsters;
        else return Enemies;
    }

    public List<Summon> GetAlliedSummons(Monster monster)
    {
        // New filtered list each call; summons are matched to the monster's side by
        // BelongsToPlayer.
        return AllSummons.Where(summon => summon.BelongsToPlayer == monster.BelongsToPlayer).ToList();
    }

    // Monster Lists
    public MonsterList GetAlliedMonsterList(Monster monster)
    {
        if (!monster.BelongsToPlayer) return TargetEnemies;
        else return TargetPlayerMonsters;
    }

    public MonsterList GetOppositeMonsterList(Monster monster)
    {
        if (!monster.BelongsToPlayer) return TargetPlayerMonsters;
        else return TargetEnemies;
    }

    // Boss or Deity
    public Monster GetBossOrDeity()
    {
        // First match in AllMonsters order, so an enemy wins over a player monster; null when
        // there is none.
        return AllMonsters.FirstOrDefault(monster => monster.MonsterKind == EMonsterKind.Boss || monster.MonsterKind == EMonsterKind.Deity);
    }

    // Aether
    public CombatAetherManager GetAether(Monster monster)
    {
        if (!monster.BelongsToPlayer) return EnemyAether;
        else return PlayerAether;
    }

    public CombatAetherManager GetOppositeAether(Monster monster)
    {
        if (!monster.BelongsToPlayer) return PlayerAether;
        else return EnemyAether;
    }

    #endregion


    #region Unity Functions

    private void Awake()
    {
        // Returning here keeps a duplicate from overwriting Instance or building any state before
        // it is destroyed.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Keeps the controller alive across scene loads, which the static Instance relies on.
        DontDestroyOnLoad(gameObject);

        Enemies = new List<Monster>();
        AllMonsters = new List<Monster>();

        CombatModifiers = new List<CombatModifier>();

        Timeline = GetComponent<CombatTimeline>();
        Placements = gameObject.GetComponent<CombatPlacements>();
        Backgrounds = gameObject.GetComponent<CombatBackground>();

        TargetEnemies = new MonsterList();
        TargetPlayerMonsters = new MonsterList();
        TargetAllMonsters = new MonsterList();

        State = GetComponent<CombatStateManager>();
        DeadEnemies = new List<Monster>();
        DeadPlayerMonsters = new List<Monster>();
        DeadPlayerMonsterToReinitialize = new List<Monster>();

        AllSummons = new List<Summon>();

        PassivesTriggerStack = new List<PassiveInstance>();

        PlayerAether = gameObject.AddComponent<CombatAetherManager>();
        EnemyAether = gameObject.AddComponent<CombatAetherManager>();

        CombatVariables = gameObject.AddComponent<CombatVariablesManager>();

        TempPlayerMonsters = new List<Monster>();
        TempEnemies = new List<Monster>();
        TempAllMonsters = new List<Monster>();
        TempAllSummons = new List<Summon>();

        PlayerAether.IsPlayer = true;

        // Input is created here in Awake because OnEnable, which Unity calls after Awake, enables
        // it without a null check.
        Initialize();
    }

    private void Initialize()
    {
        Input = new InputActions();
    }

    private void Start()
    {
        // Set HUD
        CombatUIController.Instance.PlayerAetherHUD.Init(PlayerAether);
        // Relies on CombatUIController.Instance existing by Start, and on both aether managers
        // created in Awake.
        CombatUIController.Instance.EnemyAetherHUD.Init(EnemyAether);

        // Setup Input
        Input.Main.OpenMenu.started += context =>
        {
            // The pause menu opens only during the InCombat base state while none of the listed
            // submenus, selectors, priority layers or popups is open; otherwise the press is
            // ignored.
            if (!(GameStateManager.Instance.BaseState == GameStateManager.EGameState.InCombat
                    && !UIController.Instance.IsInSubmenu
                    && !UIController.Instance.CombatUI.Menu.TargetSelector.IsSelecting
                    &&!(UIController.Instance.PostCombatMenu.CurrentState == PostCombatMenu.EPostCombatMenuState.WorthinessUIDetailed)
                    && !GameStateManager.Instance.IsPriorityLayerOpen
                    && !PopupController.Instance.IsOpen
                    && !UIController.Instance.PostCombatMenu.SkillSelectMenu.SkillReplaceMenu.IsOpen
                    && !CombatMenu.Instance.IsSubmenu)) // Kool HACK to avoid in menu
            return;

            // Split between combat and exploration handled in function
            UIController.Instance.SetPauseMenuVisibility(GameStateManager.Instance.IsCombat);
        };

    }

    public void OnEnable()
    {
        Input.Enable();
    }

    private void OnDisable()
    {
        // Input is created only by Initialize, which a duplicate returning early from Awake never
        // reaches.
        Input?.Disable();
    }

    #endregion

    /// <summary>
    /// Prepares enemies and combat meters for combat sequence.
    /// </summary>
    /// <param name="encounter"></param>
    public void StartCombat(MonsterEncounter encounter, int blitzedMonsterIndex, int enemyOrientation, Vector3 centerPosition, List<CombatModifier> combatModifiers = null)
    {
        // Set before anything else so the OpenMenu handler and other state checks already see
        // InCombat.
        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InCombat);

        Backgrounds.SetBackgroundActive(ExplorationController.Instance.CurrentArea);
        LevelGenerator.Instance?.LevelBiome.VignetteSettingsCombat.ApplyTo(PostProcessingController.Instance.CustomVignetteMaterial);
        LevelGenerator.Instance?.LevelBiome.GodRaySettingsCombat.ApplyTo(PostProcessingController.Instance.GodRayMaterial);
        CurrentEncounter = encounter;
        CombatOrientation = enemyOrientation;
        CenterPosition = centerPosition;
        // May be null; every loop over CombatModifiers checks for that.
        CombatModifiers = combatModifiers;

        List<Monster> monstersToRecord = new List<Monster>();
        // The loop keeps the encounter index i, so GetMonsterShift(i) matches the slot even when
        // null entries are skipped. For example, enemies [A, null, B] give Enemies [A, B], and B
        // gets the shift for index 2; blitzedMonsterIndex later indexes this compacted list.
        for (int i = 0; i < encounter.Enemies.Count; ++i)
        {
            GameObject enemy = encounter.Enemies[i];

            if (enemy == null) continue;

            Monster enemyMonster = Instantiate(enemy).GetComponent<Monster>();
            enemyMonster.Shift = encounter.GetMonsterShift(i);
            monstersToRecord.Add(enemyMonster);

            // The deity check runs after the boss check, so in an encounter flagged as both, the
            // kind ends up Deity while GetsAdditionalTurn stays true.
            if (CurrentEncounter.IsBossEncounter)
            {
                enemyMonster.MonsterKind = EMonsterKind.Boss;
                enemyMonster.GetsAdditionalTurn = true;
            }

            // Should only be one or zero
            if (CurrentEncounter.IsDeityEncounter)
            {
                enemyMonster.MonsterKind = EMonsterKind.Deity;
            }
        }

        // SetMonsters destroys the previous enemies' GameObjects before installing the new list.
        SetMonsters(MonsterManager.Instance.Active, monstersToRecord);
        CombatUIController.Instance.PlayerMonsterHUDsSetActive(false);
        // Only enemies receive the champion flag; InitAllMonsters initializes player monsters
        // without it.
        InitAllMonsters( enemyOrientation, encounter.EncounterType == MonsterEncounter.EEncounterType.Champion);

        // Must follow InitAllMonsters, because InitCombatState uses the Aethermancer assigned
        // there.
        InitCombatState();

        // Bounds check guards against an index outside the compacted enemy list, including -1.
        if (WasAetherBlitzed && blitzedMonsterIndex >= 0 && blitzedMonsterIndex < Enemies.Count)
        {
            BlitzedMonster = Enemies[blitzedMonsterIndex];
        }
    }

    /// <summary>
    /// AllMonsters keeps its list object and is cleared and refilled, while Enemies is replaced by
    /// the new list. AllMonsters takes its player part from PlayerMonsters rather than
    /// newPlayerMonsters; StartCombat passes the same Active list for both.
    /// </summary>
    public void SetMonsters(List<Monster> newPlayerMonsters, List<Monster> newEnemyMonsters)
    {
        foreach (var monster in Enemies)
        {
            Destroy(monster.gameObject);
        }
        Enemies.Clear();
        AllMonsters.Clear();

        Enemies = newEnemyMonsters;
        TargetEnemies.Monsters = Enemies;
        TargetEnemies.PreviewMonsters = TempEnemies;
        TargetPlayerMonsters.Monsters = newPlayerMonsters;
        TargetPlayerMonsters.PreviewMonsters = TempPlayerMonsters;

        AllMonsters.AddRange(Enemies);
        AllMonsters.AddRange(PlayerMonsters);
        TargetAllMonsters.Monsters = AllMonsters;
        TargetAllMonsters.PreviewMonsters = TempAllMonsters;
    }

    /// <summary>
    /// Order is UI, tutorial hook, Aethermancer, timeline, general state, then modifiers;
    /// Aethermancer must already be set.
    /// </summary>
    public void InitCombatState()
    {
        // Init UI
        CombatUIController.Instance.StartCombat();

        DynamicTutorialManager.Instance.OnCombatStart();

        // Init AM
        Aethermancer.State.StartCombatAethermancer();

        // Order and Ordering 
        Timeline.StartCombat();

        // Setup Misc Combat Stuff
        State.StartCombat();

        if(CombatModifiers != null)
        foreach (var modifier in CombatModifiers)
        {
            modifier.StartCombatTrigger();
        }
    }

    /// <summary>
    /// Same sequence as InitCombatState, except the timeline starts from a given turn order,
    /// first-round inactivity, first side and delay.
    /// </summary>
    public void InitCombatStateCombatRecorder(List<Monster> customTurnOrder, List<Monster> inactiveInFirstRound, bool playerGoesFirst, float startDelay)
    {
        // Init UI
        CombatUIController.Instance.StartCombat();

        DynamicTutorialManager.Instance.OnCombatStart();

        // Init AM
        Aethermancer.State.StartCombatAethermancer();

        // Order and Ordering 
        Timeline.StartCombat(customTurnOrder, inactiveInFirstRound, playerGoesFirst, startDelay);

        // Setup Misc Combat Stuff
        State.StartCombat();

        if (CombatModifiers != null)
            foreach (var modifier in CombatModifiers)
            {
                modifier.StartCombatTrigger();
            }
    }

    /// <summary>
    /// Reset stuff that changes between rounds.
    /// </summary>
    public void StartRound()
    {
        // Only forwards the round start to each modifier; nothing else is reset here.
        if (CombatModifiers != null)
            foreach (var modifier in CombatModifiers)
            {
                modifier.StartRoundTrigger();
            }
    }

    public void CleanupCombatData(bool restartingEncounter = true)
    {
        try
        {
            // CurrentEncounter is cleared only when restartingEncounter is true, which is the
            // default.
            if(restartingEncounter)
            CurrentEncounter = null;


            LastAITarget = null;

            // Removing from DeadPlayerMonsterToReinitialize while iterating DeadPlayerMonsters is
            // allowed because these are different lists.
            foreach (Monster cleanUp in DeadPlayerMonsters)
            {
                if (DeadPlayerMonsterToReinitialize.Contains(cleanUp))
                {
                    DeadPlayerMonsterToReinitialize.Remove(cleanUp);
                    MonsterManager.Instance.ReinitializeMonster(cleanUp,false);
                }
            }

            foreach (Summon summon in AllSummons)
            {
                Destroy(summon.gameObject);
            }

            // Player monsters belong to MonsterManager, so they only get EndCombatCleanup, while
            // enemies and summons are destroyed.
            foreach (Monster monster in PlayerMonsters)
            {
                monster.State.EndCombatCleanup();
            }

            foreach (Monster monster in Enemies)
            {
                Destroy(monster.gameObject);
            }

            foreach (Monster monster in DeadEnemies)
            {
                Destroy(monster.gameObject);
            }

            AllSummons.Clear();
            Enemies.Clear();
            DeadEnemies.Clear();
            // DeadPlayerMonsters is left untouched here; only ClearRunData resets it.
            DeadPlayerMonsterToReinitialize = new List<Monster>();
            MonsterManager.Instance.Summons.Clear();

            DeathAnimator.Instance.ClearEffects();
        }
        catch (Exception e)
        {
            // If any step throws, the rest is skipped, but summons, dead enemies and
            // MonsterManager's summons are still emptied.
            Debug.LogWarning("Exception in CombatController.Cleanup()! " + e);
            AllSummons.Clear();
            DeadEnemies.Clear();
            MonsterManager.Instance.Summons.Clear();
        }
    }

    public void ClearRunData()
    {
        foreach (Monster monster in PlayerMonsters)
        {
            monster.Cleanup();
            monster.gameObject.SetActive(false);
        }

        // Replaced rather than cleared, so any outside holder of the old list keeps its contents.
        DeadPlayerMonsters = new List<Monster>();
    }

    /// <summary>
    /// Copies list membership only: monster objects are shared, so ClearPreview restores which
    /// monsters are listed, not their state.
    /// </summary>
    public void StartPreview()
    {
        TempPlayerMonsters.Clear();
        TempPlayerMonsters.AddRange(PlayerMonsters);

        TempEnemies.Clear();
        TempEnemies.AddRange(Enemies);

        TempAllMonsters.Clear();
        TempAllMonsters.AddRange(AllMonsters);

        TempAllSummons.Clear();
        TempAllSummons.AddRange(AllSummons);
    }

    public void ClearPreview()
    {
        // Restores in place, keeping list identity for the MonsterList wrappers; this refills
        // MonsterManager's Active list. StartPreview must have run first, or the roster is
        // emptied.
        PlayerMonsters.Clear();
        PlayerMonsters.AddRange(TempPlayerMonsters);
        TempPlayerMonsters.Clear();

        Enemies.Clear();
        Enemies.AddRange(TempEnemies);
        TempEnemies.Clear();

        AllMonsters.Clear();
        AllMonsters.AddRange(TempAllMonsters);
        TempAllMonsters.Clear();

        // Since Summonings can occur without you ending the turn, despawn any Summon from a Skill Previewcast
        foreach (var summon in AllSummons)
        {
            // A summon missing from the snapshot was created during the preview, so its GameObject
            // is destroyed.
            if (!TempAllSummons.Contains(summon))
            {
                Destroy(summon.gameObject);
            }
        }

        AllSummons.Clear();
        AllSummons.AddRange(TempAllSummons);
        TempAllSummons.Clear();
    }

    public void InitAllMonsters(int enemyOrientation = -1, bool isChampionFight = false)
    {
        InitMonsters(Enemies, enemyOrientation, isChampionFight);
        // Player monsters get the negated orientation so the two sides face each other; for
        // example, -1 for enemies gives 1 for players.
        InitMonsters(PlayerMonsters, -enemyOrientation);

        Aethermancer = MonsterManager.Instance.AethermancerMonster;
        Aethermancer.State.InitTargetVisuals();
        Aethermancer.SetMonsterOrientation(-enemyOrientation);
        UseRecordingPosition = false;
        // The Aethermancer is placed at Placements.AethermancerPosition as given, without
        // CenterPosition or mirroring.
        MonsterManager.Instance.AethermancerMonster.SetCombatPosition(Placements.AethermancerPosition);
        MonsterManager.Instance.AethermancerMonster.gameObject.SetActive(true);

        // Runs after every enemy is initialized, so aura duplicates are judged over the full enemy
        // list.
        UpdateEnemyAuras();
    }

    private void InitMonsters(List<Monster> monsters, int orientation, bool isChampion = false)
    {
        for (int i = 0; i < monsters.Count; ++i)
        {
            int index;
            
            if (UseManualPosition)
            {
                // Manual mode reuses the slot stored by a previous InitMonster pass.
                index = monsters[i].InitialCombatPositionIndex;
            }
            else
            {
                index = i;
            }

            InitMonster(monsters[i], orientation, index, isChampion);
        }
    }

    public void InitMonster(Monster monster, int orientation, int index = 0, bool isChampion = false)
    {
        monster.gameObject.SetActive(true);
        monster.SetMonsterOrientation(orientation);

        // Summons are placed by their SummonIndex and SummonLinePosition; isSelected is left at
        // its default of false.
        if (!monster.IsSummon)
            monster.SetCombatPosition(Placements.GetMonsterPosition(monster, index, UseRecordingPosition, UseManualPosition));
        else 
            monster.SetCombatPosition(Placements.GetSummonPosition(monster, ((Summon)monster).SummonIndex, ((Summon)monster).SummonLinePosition, useRecordingPosition: UseRecordingPosition, useManualPosition: UseManualPosition));

        // Summons return after StartCombat, so they skip slot bookkeeping and champion VFX.
        monster.State.StartCombat(index);

        if (monster.IsSummon)
            return;

        // Stores the slot in manual-layout terms (Top, Front, Bottom), counting the side's whole
        // list. One monster maps to 1 (Front), two map to 0 and 2 (Top and Bottom), and three or
        // more keep their index; for example, the second of two gets 2.
        if (GetMonsters(monster.BelongsToPlayer).Count == 1)
        {
            monster.InitialCombatPositionIndex = 1;
        }
        else if (GetMonsters(monster.BelongsToPlayer).Count == 2)
        {
            if (index == 0)
                monster.InitialCombatPositionIndex = 0;
            else
                monster.InitialCombatPositionIndex = 2;
        }
        else
        {
            monster.InitialCombatPositionIndex = index;
        }

        if(isChampion)
        {
            // Parented to the sprite transform, so the effect follows the sprite.
            var vfx = Instantiate(ChampionVfxPrefab, monster.Sprite.transform);
            vfx.SetMonster(monster);
        }

    }

    /// <summary>
    /// Removes the monster from the roster lists and the timeline but does not destroy its
    /// GameObject.
    /// </summary>
    public void RemoveEnemy(Monster monster)
    {
        Enemies.Remove(monster);
        AllMonsters.Remove(monster);
        DeadEnemies.Remove(monster);
        Timeline.RemoveMonster(monster);
    }

    // Checks all enemies for Aura traits and disables those that another enemy already has active
    public void UpdateEnemyAuras()
    {
        foreach (var enemy in Enemies)
        {
            foreach (var trait in enemy.SkillManager.Traits)
            {
                if (trait.Trait.Aura)
                {
                    trait.IsDisabled = HasEnemyDuplicateAuraTrait(trait);
                }
            }
        }
    }

    /// <summary>
    /// Checks all enemies whether any has the same Aura trait already activated
    /// </summary>
    /// <param name="trait"></param>
    /// <returns></returns>
    private bool HasEnemyDuplicateAuraTrait(SkillInstance trait)
    {
        foreach (var otherEnemy in Enemies)
        {
            // Only other enemies are compared, so two copies on the same enemy are never checked
            // against each other.
            if (otherEnemy == trait.Owner)
            {
                continue;
            }

            foreach (var otherTrait in otherEnemy.SkillManager.Traits)
            {
                // A disabled copy elsewhere does not count, so only an active duplicate disables
                // this trait.
                if (otherTrait.Trait == trait.Trait && !otherTrait.IsDisabled)
                {
                    return true;
                }
            }
        }

        return false;
    }

}
