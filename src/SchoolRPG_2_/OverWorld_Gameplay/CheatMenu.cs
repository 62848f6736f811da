/*
 * Builds and runs a debug menu whose entries depend on where the game is when the cheat key is
 * pressed. The input action calls Open, which checks the game state in a fixed order: post-combat
 * menu, monster selection, combat, the prototype shrine, exploration, main menu, combat recorder,
 * then a fallback. The first match decides which named cheats are registered. Each cheat becomes a
 * text item in MenuList and a delegate in a dictionary keyed by that same text, so OnItemSelected
 * finds the action from the chosen item's text. Cheats that need further input lock MenuList and
 * open a sub-menu, and ReturnFromSubMenu hands control back. Open pushes an InMenu layer on
 * GameStateManager and Close removes it, also unlocking the menu underneath and returning
 * selection to a suspended combat menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Single component that owns the cheat list, the game-state checks that choose its entries, and
/// the handlers each entry runs.
/// </summary>
public class CheatMenu : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Sub-menus for cheats that need a further choice; their openers first lock MenuList, which
    /// stays locked until ReturnFromSubMenu runs.
    /// </summary>
    [Header("CheatMenus")]
    public MenuList MenuList;
    public CheatMonsterTypeMenu MonsterTypeMenu;
    public CheatEquipmentMenu EquipmentMenu;
    public CheatConsumableMenu ArtifactMenu;
    public CheatSkillsMenu SkillsMenu;
    public CheatSkillWeightMenu SkillWeightMenu;
    public CheatBuffAddMenu BuffAddMenu;
    public CheatAetherSpringAddMenu CheatAetherSpringAddMenu;
    public CheatNextBubbleMenu CheatNextBubbleMenu;
    public CheatMetaUpgradeMenu CheatMetaUpgradeMenu;
    public CheatAffixMenu AffixMenu;
    public CheatMonsterStatsMenu MonsterStatsMenu;
    public CheatAetherMenu CheatAetherMenu;
    public CheatMementoMenu CheatMementoMenu;
    public CheatValueMenu ValueMenu;
    public CheatMonsterMenu CheatMonsterMenu;
    public CheatCombatBackgroundMenu CombatBackgroundSelection;
    public CombatRecordingAetherMenu RecordingAetherMenu;
    public CombatRecordingMonsterTeamsMenu RecordingTeamsMenu;
    public AdjustMonsterGroupMenu AdjustGroupMenu;
    public CombatRecordingTurnOrderMenu AdjustTurnOrderMenu;

    [Header("NeededForCheats")]
    public SpriteRenderer Background;
    /// <summary>
    /// Prefab instantiated by AddSummons; it must carry a Summon component or the GetComponent
    /// result is null.
    /// </summary>
    public GameObject SummonToSpawn;

    [Header("References")]
    public PrototypeScript PrototypeScript;
    public CosmeticVfxController CosmeticVfxController;
    /// <summary>
    /// Filled by ShowMonsters with one entry per prefab in GameController.MonsterList; picking an
    /// entry calls SelectMonster.
    /// </summary>
    public MenuList MonsterSelectMenu;
    /// <summary>
    /// Prefab for MonsterSelectMenu entries; it needs both a MonsterDisplay and a MenuListItem
    /// component.
    /// </summary>
    public GameObject MonsterMenuItem;
    /// <summary>
    /// Rebuilt on every call to OpenExplorationRecordingTools, so its entries always match the
    /// current shrine availability.
    /// </summary>
    public MenuList ExplorationRecordingToolsMenu;
    /// <summary>
    /// Holds one numbered entry per exploration encounter group, built by OpenMonsterGroupsMenu.
    /// </summary>
    public MenuList MonsterGroupMenu;

    /// <summary>
    /// Guards Open against running twice; set before the entries are built and cleared only in
    /// Close.
    /// </summary>
    protected bool isOpen;
    private bool isSelectingMonsters;

    /// <summary>
    /// Created in Start, so it is null before Start has run; the game-state callback enables and
    /// disables it, and Close re-enables it.
    /// </summary>
    public InputActions Input { get; private set; }

    public bool IsOpen => isOpen;

    #endregion

    #region Cheat Delegate

    /// <summary>
    /// Maps each entry's display text to its action; cleared at the start of every Open. Because
    /// Dictionary.Add rejects duplicate keys, a name can be registered only once per Open.
    /// </summary>
    protected Dictionary<string, CheatDelegate> cheats = new Dictionary<string, CheatDelegate>();

    /// <summary>
    /// Names of cheats that close the menu before their action runs; OnItemSelected checks this
    /// list by item text.
    /// </summary>
    protected List<string> cheatsCloseMenu = new List<string>();
    /// <summary>
    /// Set when Open takes selection away from the combat menu, so Close knows to give it back;
    /// reset in Close.
    /// </summary>
    private bool combatWasOpen;

    /// <summary>
    /// Signature every cheat action must match: no parameters and no return value.
    /// </summary>
    protected delegate void CheatDelegate();

    #endregion

    #region Cheats

    /// <summary>
    /// These strings serve three roles: menu labels, dictionary keys, and case labels in
    /// SelectMonster, which switches on the text of MenuList.CurrentSelected. Renaming one changes
    /// all three together.
    /// </summary>
    public struct CheatNames
    {
        public const string ADDITEMS = "Add Items";
        public const string RESETDATADISCLAIMERDISPLAYED = "Reset Data Disclaimer Displayed";
        public const string SHOWWEIGHTS = "Show Weights";
        public const string REROLLEQUIPMENT = "Reroll Equipment";
        public const string SELECTEQUIPMENT = "Select Equipment";
        public const string SELECTARTIFACT = "Grant Artifact";
        public const string ADDAFFIX = "Add Affix";
        public const string REMOVEAFFIX = "Remove Affix";
        public const string REMOVEALLAFFIXES = "Remove All Affixes";
        //Combat Cheats
        public const string WINCOMBAT = "Win Combat";
        public const string LOSECOMBAT = "Lose Combat";
        public const string OPENAETHERMENU = "Get Aether";
        public const string CHANGESTATSFORPLAYER = "Change Stat(s) for Player";
        public const string CHANGESTATSFORENEMIES = "Change Stat(s) for Enemies";
        public const string KILLMONSTER = "Kill Monster";
        public const string SETNEXTCOMBATLEVEL = "Set Next Combat Level";
        public const string FORCETARGET = "Force Enemies to Target";
        public const string FORCEACTION = "Change Target Enemy Action";
        public const string ADDSUMMONSTOPLAYER = "Add Summons To Player";
        public const string ADDSUMMONSTOENEMIES = "Add Summons To Enemies";
        public const string ACTIVATEUIPARTIALLY = "Act. UI (Actions & PopUps)";
        public const string DEACTIVATEUIPARTIALLY = "Deact. UI (Actions & PopUps)";
        public const string ACTIVATEUIEVERYTHING = "Act. UI (Everything)";
        public const string DEACTIVATEUIEVERYTHING = "Deact. UI (Everything)";
        public const string SETSTATSFORTESTING = "Set Aether and HP for Testing";
        public const string GRANTACTION = "Grant Action";
        public const string PERFORMACTION = "Perform Action";
        public const string GRANTTRAIT = "Grant Trait";
        public const string GRANTPERK = "Gain Perk";
        public const string SETHPFORMONSTER = "Set HP for Monster";
        public const string ADDBUFFSTOPLAYER = "Add (De)Buff(s) To Player";
        public const string ADDBUFFSTOENEMIES = "Add (De)Buff(s) To Enemies";
        public const string ADDBUFFSTOMONSTER = "Add Buff To Monster";
        public const string REMOVEBUFFSFROMPLAYER = "Remove Buffs from Player";
        public const string REMOVEBUFFSFROMENEMIES = "Remove Buffs from Enemies";
        public const string ACTIVATEINFINITETURNS = "Activate Infinite Turns";
        public const string DEACTIVATEINFINITETURNS = "Deactivate Infinite Turns";
        public const string RESTARTCOMBAT = "Restart Combat";
        //Combat test Cheats
        public const string QUICKSTART = "Quick Start";
        public const string REROLLMONSTER = "Re roll Monster";
        //Combat defeat test Cheats
        public const string SELECTMONSTER = "Select Monster";
        public const string SELECTMONSTERMULTIPLE = "Select Monster x3";
        public const string DEACTIVATEALLMONSTERS = "Deactivate All Monsters";
        public const string ACTIVATEALLMONSTERS = "Activate All Monsters";
        public const string SELECTENEMIES = "Select Enemies";
        public const string SELECTENEMIESMULTIPLE = "Select Enemies x3";
        public const string SETUPMONSTERRECORDINGSCENE = "Set Up Monster Recording Scene";
        //Exploration Cheats
        public const string STARTRUN = "Start Run";
        public const string SKIPSTARTRUNMENU = "Skip Start Run Menu";
        public const string DEACTIVATEPLAYERCOLLIDER = "Deactivate Player Collider";
        public const string ACTIVATEPLAYERCOLLIDER = "Activate Player Collider";
        public const string HIDEEXPLOREUIANDPLAYER = "Hide Explore UI and Player";
        public const string UNHIDEEXPLOREUIANDPLAYER = "Unhide Explore UI and Player";
        public const string GETALLMEMENTOS = "Get All Mementos";
        public const string ENABLESUMMONRESTRICTIONS = "Enable Summon Restrictions";
        public const string DISABLESUMMONRESTRICTIONS = "Disable Summon Restrictions";
        public const string INFINITEMONEY = "Infinite Money";
        public const string INFINITELURKERTEETH = "Infinite Lurker Teeth";
        public const string INFINITEREROLLS = "Infinite Rerolls";
        public const string PROGRESSTORESTSITE = "Progress To Rest Site";
        public const string DEFEATALLENCOUNTERS = "Defeat all encounters";
        public const string UNCOVERMAP = "Uncover Map";
        public const string PROGRESSTONEXTBUBBLE = "Progress to Next Bubble";
        public const string REPORTBUG = "Report Bug";
        public const string RESTARTRUN = "Restart Run";
        public const string GAINXP = "Gain XP";
        public const string GAINWORTHINESS = "Gain Worthiness";
        public const string GAINEQUIPMENT = "Gain Equipment";
        public const string GAINSOUL = "Gain Soul";
        public const string ADDMONSTER = "Add Monster to Team";
        public const string GAINBOON = "Gain a Boon";
        public const string GAINMETAUPGRADEPASSIVE = "Gain Metaupgrade (Passives)";
        public const string GAINMETAUPGRADEMONSTER = "Gain Metaupgrade (Monsters)";
        public const string GAINMETAUPGRADEDECORATION = "Gain Metaupgrade (Decoration)";
        public const string GAINAETHERCRYSTALS = "Gain Aether Crystals";
        public const string UNLOCKDIFFICULTIES = "Unlock Difficulty Options";
        public const string GETSPECIFICSOUL = "Get a Soul according Memento";
        public const string GETINFINITEBLANKMEMENTO = "Get Infinite Blank Memento";
        public const string TELEPORTOTENDOFBUBBLE = "Teleport to End of Bubble";
        public const string SETFASTMODESPEED1 = "Set Fast Mode Speed I";
        public const string SETFASTMODESPEED2 = "Set Fast Mode Speed II";
        public const string SETFASTMODESPEED3 = "Set Fast Mode Speed III";
        public const string OPEN_COMBAT_RECORDER = "Open Combat Recorder";
        public const string CLOSE_COMBAT_RECORDER = "Close Combat Recorder";
        public const string OPEN_BACKGROUND_SELECTION = "Choose Background";
        public const string OPEN_RECORDING_AETHER = "Set Aether Amounts";
        public const string OPEN_RECORDING_TEAMS = "Set Monsters";
        public const string OPEN_TURN_ORDER = "Set Turn Order";
        public const string ACTIVATE_VICTORY_MESSAGES = "Activate Victory Messages";
        public const string DEACTIVATE_VICTORY_MESSAGES = "Deactivate Victory Messages";
        public const string ACTIVATE_CHERNOBOG_TEASER = "Activate Chernobog Teaser";
        public const string DEACTIVATE_CHERNOBOG_TEASER = "Deactivate Chernobog Teaser";
        public const string IMPORT_RECORDING_SETUP = "Import Setup";
        public const string EXPORT_RECORDING_SETUP = "Export Setup";
        public const string OPEN_RECORDING_TOOLS = "Open Recording Tools";
        /// <summary>
        /// These two are items in ExplorationRecordingToolsMenu only; they are never added to the
        /// cheats dictionary.
        /// </summary>
        public const string OPEN_MONSTERGROUP_MENU = "Adjust Monster Groups";
        public const string REBIRTH_AT_SHRINE = "Rebirth at Shrine";
    }

    #endregion

    #region Instanziation

    /// <summary>
    /// Activates the monster-type and skills sub-menu objects at load time, whatever their active
    /// state in the saved scene.
    /// </summary>
    private void Awake()
    {
        MonsterTypeMenu.gameObject.SetActive(true);
        SkillsMenu.gameObject.SetActive(true);
    }


    private void Start()
    {
        // Zero X and Y scale keeps the menu invisible at start while leaving Z at 1.
        transform.localScale = new Vector3(0, 0, 1);
        PrototypeScript = FindObjectOfType<PrototypeScript>();

        // Choosing an item runs the matching cheat, and cancelling closes the whole cheat menu.
        MenuList.OnItemSelected = OnItemSelected;
        MenuList.OnSelectionCancelled = OnSelectionCancelled;

        // The monster picker reports its choice to SelectMonster, and cancelling it returns to the
        // main list through MonsterSelectionCancelled.
        MonsterSelectMenu.OnItemSelected = SelectMonster;
        MonsterSelectMenu.OnSelectionCancelled = MonsterSelectionCancelled;
        ExplorationRecordingToolsMenu.OnSelectionCancelled = CloseExplorationRecordingTools;
        MonsterGroupMenu.OnSelectionCancelled = CloseMonsterGroupsMenu;

        Input = new InputActions();
        // Only the started phase of the action is handled, so one press calls InputCheats once.
        Input.Main.CheatsUtilityControl.started += _ => InputCheats();
        Input.Enable();
    }

    /// <summary>
    /// Builds a fresh set of entries for the current game state, shows the list, and registers the
    /// menu as the active InMenu layer.
    /// </summary>
    public void Open()
    {
        // Pressing the key again while the menu is open does nothing.
        if (isOpen)
        {
            return;
        }

        // The menu never opens on top of the in-game bug report menu.
        if (IngameBugReportMenu.Instance.IsOpen)
        {
            return;
        }

        ShadeLayer.Instance.Open(gameObject);

        isOpen = true;

        // The list and dictionary are rebuilt every time, so toggle labels always show the action
        // that matches the current state.
        MenuList.Clear();
        cheats.Clear();
        isSelectingMonsters = false;

        // Branch order matters because the first true condition wins. The combat branch excludes
        // the recorder, so recorder scenes fall through to their own branch further down.
        if (UIController.Instance.PostCombatMenu.IsOpen)
        {
            // Locks the topmost menu already on the stack so it ignores input while cheats are
            // shown; Close unlocks the same entry.
            if (MenuList.MenuStack.Count > 0)
            {
                MenuList.MenuStack[MenuList.MenuStack.Count - 1].SetLocked(true);
            }

            AddCheat(CheatNames.ADDITEMS, AddItems);
            // Passing false keeps the cheat menu open, because this entry opens a sub-menu that
            // returns to it.
            AddCheat(CheatNames.SHOWWEIGHTS, OpenCheatSkillWeightMenu, false);
        }
        else if (UIController.Instance.MonsterSelectMenu.IsOpen)
        {
            if (MenuList.MenuStack.Count > 0)
            {
                MenuList.MenuStack[MenuList.MenuStack.Count - 1].SetLocked(true);
            }

            AddCheat(CheatNames.REROLLEQUIPMENT, ReRollEquipment);
            AddCheat(CheatNames.SELECTEQUIPMENT, OpenEquipmentMenu, false);
            AddCheat(CheatNames.ADDAFFIX, OpenAffixMenu, false);
            // Both affix entries open the same sub-menu.
            AddCheat(CheatNames.REMOVEAFFIX, OpenAffixMenu, false);
            AddCheat(CheatNames.REMOVEALLAFFIXES, RemoveAllAffixes);
            AddCheat(CheatNames.ADDITEMS, AddItems);
        }
        else if (GameStateManager.Instance.IsCombat && CombatRecorder.Instance == null)
        {
            // A pending target selection is cancelled first so it does not compete with the cheat
            // menu for input.
            if (CombatMenu.Instance.TargetSelector.IsSelecting)
            {
                CombatMenu.Instance.TargetSelector.CancelInput();
            }

            // Selection is taken from the combat menu only if it had it, and combatWasOpen records
            // this so Close restores only what was changed.
            if (CombatMenu.Instance.MenuList.IsSelecting)
            {
                combatWasOpen = true;
                CombatMenu.Instance.MenuList.SetSelecting(false);
            }

            if (MenuList.MenuStack.Count > 0)
            {
                MenuList.MenuStack[MenuList.MenuStack.Count - 1].SetLocked(true);
            }

            AddCheat(CheatNames.WINCOMBAT, WinCombat);
            AddCheat(CheatNames.SETHPFORMONSTER, OpenMonsterMenu, false);
            AddCheat(CheatNames.KILLMONSTER, OpenMonsterMenu, false);
            AddCheat(CheatNames.OPENAETHERMENU, OpenAetherMenu, false);
            AddCheat(CheatNames.CHANGESTATSFORPLAYER, OpenMonsterStatsMenu, false);
            AddCheat(CheatNames.CHANGESTATSFORENEMIES, OpenMonsterStatsMenu, false);
            // The label reflects the current state. For example, in DisableSelectionMenus the item
            // reads as the Act. label, and DeactivateTrailerUI then switches back to ShowAll.
            AddCheat(
                UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableSelectionMenus
                    ? CheatNames.ACTIVATEUIPARTIALLY
                    : CheatNames.DEACTIVATEUIPARTIALLY, DeactivateTrailerUI);
            AddCheat(
                UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableAll
                    ? CheatNames.ACTIVATEUIEVERYTHING
                    : CheatNames.DEACTIVATEUIEVERYTHING, ToggleCombatUI);
            // Shows the deactivate label while the player has infinite turns and the activate
            // label otherwise; the same handler flips the flag either way.
            AddCheat(
                CombatTimeline.Instance.PlayerInfiniteTurns
                    ? CheatNames.DEACTIVATEINFINITETURNS
                    : CheatNames.ACTIVATEINFINITETURNS, SwapInfiniteTurns);
            AddCheat(CheatNames.SETSTATSFORTESTING, TestSetUp);
            AddCheat(CheatNames.GRANTACTION, OpenMonsterTypeMenu, false);
            AddCheat(CheatNames.PERFORMACTION, OpenMonsterTypeMenu, false);
            AddCheat(CheatNames.GRANTTRAIT, OpenMonsterTypeMenu, false);
            AddCheat(CheatNames.GRANTPERK, OpenAffixMenu, false);
            AddCheat(CheatNames.SELECTARTIFACT, OpenConsumableMenu, false);
            AddCheat(CheatNames.ADDBUFFSTOPLAYER, OpenBuffAddMenu, false);
            AddCheat(CheatNames.ADDBUFFSTOENEMIES, OpenBuffAddMenu, false);
            AddCheat(CheatNames.ADDBUFFSTOMONSTER, OpenMonsterMenu, false);
            AddCheat(CheatNames.REMOVEBUFFSFROMPLAYER, RemoveBuffsFromPlayer);
            AddCheat(CheatNames.REMOVEBUFFSFROMENEMIES, RemoveBuffsFromEnemies);
            AddCheat(CheatNames.SETNEXTCOMBATLEVEL, OpenIntValueMenu, false);
            AddCheat(CheatNames.FORCETARGET, OpenMonsterMenuAlliesOnly, false);
            AddCheat(CheatNames.FORCEACTION, OpenMonsterMenuEnemiesOnly, false);
            AddCheat(CheatNames.GETINFINITEBLANKMEMENTO, InfiniteBlankMemento);
            AddCheat(CheatNames.RESTARTCOMBAT, RestartCombat);
            // Registered without closing the menu, because ToggleChernobogTeaser runs Close and
            // Open itself to relabel the entry.
            AddCheat(
                GameController.Instance.ForceCutscene
                    ? CheatNames.DEACTIVATE_CHERNOBOG_TEASER
                    : CheatNames.ACTIVATE_CHERNOBOG_TEASER,
                ToggleChernobogTeaser, false);
        }
        else if (UIController.Instance.MonsterShrineMenu.IsOpen &&
                 GameController.Instance.GameplayType == EGameplayType.CombatPrototype)
        {
            isSelectingMonsters = true;

            // Takes selection away from an open confirm popup so input goes to the cheat menu.
            if (PopupController.Instance.IsOpen == true)
            {
                PopupController.Instance.ConfirmMenu.SetSelecting(false);
            }


            AddCheat(CheatNames.QUICKSTART, QuickStart);
            AddCheat(CheatNames.SELECTMONSTER, ShowMonsters, false);
            AddCheat(CheatNames.SELECTMONSTERMULTIPLE, ShowMonsters, false);
            AddCheat(
                GameController.Instance.UseWholeMonsterList
                    ? CheatNames.DEACTIVATEALLMONSTERS
                    : CheatNames.ACTIVATEALLMONSTERS, ChangeUseAllMonstersVariable);
            AddCheat(CheatNames.SELECTENEMIES, ShowMonsters, false);
            AddCheat(CheatNames.SELECTENEMIESMULTIPLE, ShowMonsters, false);
            AddCheat(CheatNames.SETUPMONSTERRECORDINGSCENE, ShowMonsters, false);
        }
        else if (GameStateManager.Instance.IsExploringOrInterrupted)
        {
            // These entries are offered only in the Start area, before a run has begun.
            if (ExplorationController.Instance.CurrentArea == EArea.Start)
            {
                AddCheat(CheatNames.STARTRUN, StartRun);
                AddCheat(CheatNames.SKIPSTARTRUNMENU, SkipStartRunMenu);
                AddCheat(CheatNames.UNLOCKDIFFICULTIES, UnlockDifficultyOptions);

                AddCheat(CheatNames.INFINITELURKERTEETH, InfiniteLurkerTeeth);
            }

            AddCheat(CheatNames.OPEN_RECORDING_TOOLS, OpenExplorationRecordingTools, false);

            AddCheat(
                UIController.Instance.CurrentExplorationUIState == UIController.CombatUIStates.DisableAll
                    ? CheatNames.ACTIVATEUIEVERYTHING
                    : CheatNames.DEACTIVATEUIEVERYTHING, DeactivateExplorationUI);

            // The label is derived from the player collider: a solid collider (isTrigger false)
            // offers to deactivate it.
            AddCheat(
                PlayerMovementController.Instance.GetComponent<CircleCollider2D>().isTrigger == false
                    ? CheatNames.DEACTIVATEPLAYERCOLLIDER
                    : CheatNames.ACTIVATEPLAYERCOLLIDER, ChangePlayerCollider);
            AddCheat(
                GameController.Instance.PlayerCharacter.DisableWalkAnimation == false
                    ? CheatNames.HIDEEXPLOREUIANDPLAYER
                    : CheatNames.UNHIDEEXPLOREUIANDPLAYER, DisableOverworldUIandPlayer);
            AddCheat(
                GameController.Instance.UseWholeMonsterList
                    ? CheatNames.DEACTIVATEALLMONSTERS
                    : CheatNames.ACTIVATEALLMONSTERS, ChangeUseAllMonstersVariable);
            // Run-only cheats, offered in every exploration area except Start.
            if (ExplorationController.Instance.CurrentArea != EArea.Start)
            {
                AddCheat(CheatNames.GETALLMEMENTOS, GetAllMementos);
                AddCheat(
                    InventoryManager.Instance.disableSummonRestrictions == false
                        ? CheatNames.DISABLESUMMONRESTRICTIONS
                        : CheatNames.ENABLESUMMONRESTRICTIONS, SummonRestrictions);
                AddCheat(CheatNames.INFINITEMONEY, InfiniteMoney);
                AddCheat(CheatNames.INFINITEREROLLS, InfiniteRerolls);
                AddCheat(CheatNames.PROGRESSTORESTSITE, ProgressToRestSite);
                AddCheat(CheatNames.UNCOVERMAP, UncoverMap);
                AddCheat(CheatNames.DEFEATALLENCOUNTERS, DefeatEncounters);
                AddCheat(CheatNames.RESTARTRUN, RestartRun);
                AddCheat(CheatNames.PROGRESSTONEXTBUBBLE, ProgressToNextBubble, false);
                AddCheat(CheatNames.GAINXP, OpenIntValueMenu, false);
                AddCheat(CheatNames.GAINWORTHINESS, OpenIntValueMenu, false);
                AddCheat(CheatNames.GAINEQUIPMENT, GainEquipment);
                AddCheat(CheatNames.GAINSOUL, GainSoul);
                AddCheat(CheatNames.ADDMONSTER, ShowMonsters, false);
                AddCheat(CheatNames.GAINBOON, GainBoon, false);
                AddCheat(CheatNames.GETSPECIFICSOUL, GetSpecificSoul, false);
                AddCheat(CheatNames.GETINFINITEBLANKMEMENTO, InfiniteBlankMemento);
                AddCheat(CheatNames.TELEPORTOTENDOFBUBBLE, TeleportToEndOfBubble);
                AddCheat(CheatNames.SELECTARTIFACT, OpenConsumableMenu, false);
                AddCheat(
                    GameController.Instance.ForceCutscene
                        ? CheatNames.DEACTIVATE_CHERNOBOG_TEASER
                        : CheatNames.ACTIVATE_CHERNOBOG_TEASER,
                    ToggleChernobogTeaser, false);
            }
			
            // Meta-upgrade and crystal cheats are added in every exploration area, Start included.
            AddCheat(CheatNames.GAINMETAUPGRADEPASSIVE, ShowMetaUpgradesOthers, false);
            AddCheat(CheatNames.GAINMETAUPGRADEMONSTER, ShowMetaUpgradesMonsters, false);
            AddCheat(CheatNames.GAINMETAUPGRADEDECORATION, ShowMetaUpgradesDecoration, false);
            AddCheat(CheatNames.GAINAETHERCRYSTALS, OpenIntValueMenu, false);
        }
        else if (MainMenuManager.Instance != null && MainMenuManager.Instance.IsMainMenuOpen())
        {
            AddCheat(CheatNames.OPEN_COMBAT_RECORDER, OpenCombatRecorder);
            AddCheat(CheatNames.RESETDATADISCLAIMERDISPLAYED, ResetDataDisclaimer);
        }
        else if (CombatRecorder.Instance != null)
        {
            // Methods bound directly on the recorder instance; they must match the CheatDelegate
            // signature.
            AddCheat(CheatNames.IMPORT_RECORDING_SETUP, CombatRecorder.Instance.ImportSettings);
            AddCheat(CheatNames.EXPORT_RECORDING_SETUP, CombatRecorder.Instance.ExportSettings);
            AddCheat(CheatNames.OPEN_BACKGROUND_SELECTION, OpenCombatBackgroundSelection, false);
            AddCheat(CheatNames.OPEN_RECORDING_AETHER, OpenCombatRecordingAetherMenu, false);
            AddCheat(CheatNames.OPEN_RECORDING_TEAMS, OpenCombatRecordingTeamsMenu, false);
            AddCheat(CheatNames.OPEN_TURN_ORDER, OpenAdjustTurnOrderMenu, false);
            AddCheat(
                CombatRecorder.Instance.ShowVictoryMessage
                    ? CheatNames.DEACTIVATE_VICTORY_MESSAGES
                    : CheatNames.ACTIVATE_VICTORY_MESSAGES, ToggleVictoryMessages, false);
            AddCheat(
                CombatRecorder.Instance.ShowChernobogTeaser
                    ? CheatNames.DEACTIVATE_CHERNOBOG_TEASER
                    : CheatNames.ACTIVATE_CHERNOBOG_TEASER, ToggleChernobogTeaser, false);
            AddCheat(
                UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableAll
                    ? CheatNames.ACTIVATEUIEVERYTHING
                    : CheatNames.DEACTIVATEUIEVERYTHING, ToggleCombatUI, false);
            AddCheat(CheatNames.CLOSE_COMBAT_RECORDER, CloseCombatRecorder);

            MenuList.Open(true, 0.1f);

            gameObject.SetActive(true);
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu,
                GameStateManagerCallBackFunction, true, false);

            return;
        }
        else
        {
            // Fallback for any other state: it locks the menu underneath and offers only the
            // generic entries.
            if (MenuList.MenuStack.Count > 0)
            {
                MenuList.MenuStack[MenuList.MenuStack.Count - 1].SetLocked(true);
            }

            AddCheat(CheatNames.ADDITEMS, AddItems);
        }

        // Report Bug is appended last in every branch that reaches here.
        AddCheat(CheatNames.REPORTBUG, ReportBug);
        MenuList.Open(true, 0.1f);

        gameObject.SetActive(true);
        // The callback is told whenever this layer gains or loses the top position, so input and
        // selection follow whichever layer is active.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu,
            GameStateManagerCallBackFunction, true, false);
    }

    /// <summary>
    /// When another layer covers this one, both the input actions and list selection switch off;
    /// they come back when this layer is on top again.
    /// </summary>
    private void GameStateManagerCallBackFunction(bool IsActiveLayer)
    {
        if (IsActiveLayer)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }

        MenuList.SetSelecting(IsActiveLayer);
    }

    /// <summary>
    /// The key only opens the menu; closing goes through cancel or a cheat flagged to close it.
    /// </summary>
    private void InputCheats()
    {
        if (isOpen == false)
        {
            Open();
        }
    }

    /// <summary>
    /// The menu item is added before the dictionary entry, so a duplicate name within one Open
    /// leaves an extra item and then throws from Dictionary.Add.
    /// </summary>
    private void AddCheat(string cheatName, CheatDelegate delegateFunction, bool closesMenu = true)
    {
        MenuList.AddTextItem(cheatName, -1);
        cheats.Add(cheatName, delegateFunction);

        if (closesMenu)
        {
            cheatsCloseMenu.Add(cheatName);
        }
    }

    /// <summary>
    /// Reverses Open: removes the state layer, unlocks the menu underneath, and hands selection
    /// back to the combat menu if Open took it.
    /// </summary>
    public void Close()
    {
        MenuList.Close();
        GameStateManager.Instance.RemoveStateLayer(this);
        isOpen = false;
        // Input is enabled here whether or not the layer callback had disabled it, so the cheat
        // key works again straight away.
        Input.Enable();

        ShadeLayer.Instance.Close(gameObject);

        if (MenuList.MenuStack.Count > 0)
        {
            MenuList.MenuStack[MenuList.MenuStack.Count - 1].SetLocked(false);
        }

        if (combatWasOpen)
        {
            CombatMenu.Instance.MenuList.SetSelecting(true);
            combatWasOpen = false;
        }

        // In a recorder scene the combat menu is reopened and both aether amounts re-applied, so
        // values changed in sub-menus are refreshed.
        if (CombatRecorder.Instance != null)
        {
            UIController.Instance.CombatUI.Menu.Close();
            UIController.Instance.CombatUI.Menu.Open();

            CombatRecorder.Instance.SetAether(CombatRecorder.Instance.PlayerAether,
                CombatRecorder.Instance.EnemyAether);
        }
    }

    /// <summary>
    /// Close runs before the action, so a closing cheat such as ReportBug opens its own UI with the
    /// cheat menu already gone. An item text missing from the dictionary throws
    /// KeyNotFoundException.
    /// </summary>
    protected void OnItemSelected(MenuListItem menuItem)
    {
        if (cheatsCloseMenu.Contains(menuItem.Text.text))
        {
            Close();
        }

        cheats[menuItem.Text.text]();
    }

    #endregion

    #region Cheats methods

    #region  Global Cheats

    /// <summary>
    /// Clears both displayed flags so each disclaimer counts as not yet shown.
    /// </summary>
    private void ResetDataDisclaimer()
    {
        GameSettingsController.Instance.SetDataTrackingDisclaimerDisplayed(false);
        GameSettingsController.Instance.SetDemoDisclaimerDisplayed(false);
    }

    private void AddItems()
    {
    }

    #endregion

    #region Exploration Cheats

    /// <summary>
    /// Flips the inventory flag; the Open labels read the same flag to show the opposite action.
    /// </summary>
    private void SummonRestrictions()
    {
        InventoryManager.Instance.disableSummonRestrictions =
            !InventoryManager.Instance.disableSummonRestrictions;
    }

    /// <summary>
    /// For each monster prefab, checks the first two EMonsterShift values (0 and 1) and unlocks
    /// only the mementos not already owned.
    /// </summary>
    private void GetAllMementos()
    {
        foreach (GameObject monster in GameController.Instance.MonsterList)
        {
            for (int i = 0; i < 2; i++)
            {
                if (InventoryManager.Instance.OwnsMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i)
                    == false)
                {
                    PlayerController.Instance.Inventory
                        .UnlockMonsterMemento(monster.GetComponent<Monster>(), (EMonsterShift)i);
                }
            }
        }
    }

    /// <summary>
    /// Locks the main list and hands the choice to the memento sub-menu.
    /// </summary>
    private void GetSpecificSoul()
    {
        MenuList.SetLocked(true);
        CheatMementoMenu.Open();
    }

    private void InfiniteMoney()
    {
        PlayerController.Instance.Inventory.AddGold(1000000); //Just a lot
    }
    
    private void InfiniteLurkerTeeth()
    {
        ProgressManager.Instance.AddLurkerTeeth(1000000); //Just a lot
    }

    private void InfiniteRerolls()
    {
        // Adds 100 skill rerolls per use.
        InventoryManager.Instance.AddSkillReroll(100);
    }

    /// <summary>
    /// Requires a NextAreaInteractable in the scene; the entry is offered only in the Start area.
    /// </summary>
    private void StartRun()
    {
        NextAreaInteractable nextAreaInteractable = FindFirstObjectByType<NextAreaInteractable>();

        nextAreaInteractable.ForceStartInteraction();
    }

    /// <summary>
    /// Only sets a flag on the interactable; nothing is skipped until that interactable is used
    /// later.
    /// </summary>
    public void SkipStartRunMenu()
    {
        NextAreaInteractable nextAreaInteractable = FindFirstObjectByType<NextAreaInteractable>();

        nextAreaInteractable.CHEAT_SKIP_MONSTER_SELECTION = true;
    }

    /// <summary>
    /// Sets the unlocked difficulty level to 3.
    /// </summary>
    private void UnlockDifficultyOptions()
    {
        ProgressManager.Instance.UnlockedDifficulty = 3;
    }

    /// <summary>
    /// Each use flips the collider, spotlight, sprite, and walk-animation flag together, so calling
    /// it twice restores them. The Open label reads DisableWalkAnimation.
    /// </summary>
    private void DisableOverworldUIandPlayer()
    {
        ChangePlayerCollider();
        FreeCameraMode fcm = GameController.Instance.PlayerCharacter.gameObject.GetComponent<FreeCameraMode>();
        fcm.SpotlightGO.SetActive(!fcm.SpotlightGO.activeSelf);
        fcm.SpriteGO.SetActive(!fcm.SpriteGO.activeSelf);
        GameController.Instance.PlayerCharacter.DisableWalkAnimation =
            !GameController.Instance.PlayerCharacter.DisableWalkAnimation;
        UIController.Instance.SetExplorationHUDVisibility(false);
    }
    
    /// <summary>
    /// Starts rest-site audio for the current area, marks the map finished, then loads that area's
    /// rest-site scene.
    /// </summary>
    private void ProgressToRestSite()
    {
        WwiseAudioController.Instance.StartRestSite(ExplorationController.Instance.CurrentArea);
        ExplorationController.Instance.MapFinished();

        SceneLoader.Instance.LoadScenesAsync(
            SceneLoader.Instance.GetRestSiteForArea(ExplorationController.Instance.CurrentArea),
            ESceneType.RestSite);
    }

    #endregion

    #region Combat Cheats

    /// <summary>
    /// Iterates from the end so the loop index stays valid if a killed enemy is removed from
    /// Enemies. Each hit is four times max health, for example 250 max health becomes a 1000 damage
    /// hit.
    /// </summary>
    private void WinCombat()
    {
        for (int cur = CombatController.Instance.Enemies.Count - 1;
             cur >= 0;
             cur--)
        {
            Monster enemy = CombatController.Instance.Enemies[cur];

            CombinedStat source = new CombinedStat();
            source.Add(enemy.Stats.MaxHealth);
            source.MultiplyEverythingOnStack(4f);

            enemy.GetHit(source, false, null, new List<EElement>(), null);

            enemy.State.CheckDeath();
        }

        // Emptying the trigger stack and turn order stops queued actions from running before
        // CheckEndCombat resolves the fight.
        CombatTimeline.Instance.TriggerStack.Clear();
        CombatTimeline.Instance.TurnOrder.Clear();
        CombatUIController.Instance.Menu.Close();

        CombatStateManager.Instance.CheckEndCombat();
    }

    /// <summary>
    /// Captures the count first and always takes index 0, which works through the team when each
    /// dead monster leaves the list.
    /// </summary>
    private void LoseCombat()
    {
        int enemyCount = CombatController.Instance.PlayerMonsters.Count;

        for (int cur = 0;
             cur < enemyCount;
             cur++)
        {
            Monster monster = CombatController.Instance.PlayerMonsters[0];

            if (monster != null)
            {
                CombinedStat source = new CombinedStat();
                source.Add(monster.Stats.MaxHealth);
                source.MultiplyEverythingOnStack(4f);

                monster.GetHit(source, false, null, new List<EElement>(), null);

                monster.State.CheckDeath();
            }
        }

        CombatUIController.Instance.Menu.Close();
        CombatStateManager.Instance.CheckEndCombat();
    }

    /// <summary>
    /// Gives each enemy a shield of a quarter of its max health, credited to the first player
    /// monster; for example, 200 max health gives a 50 shield.
    /// </summary>
    private void ShieldEnemies()
    {
        foreach (Monster enemy in CombatController.Instance.Enemies)
        {
            CombinedStat source = new CombinedStat();
            enemy.AddShield(CombatController.Instance.PlayerMonsters[0], null, new CombinedStat(enemy.Stats.MaxHealth.Value * 0.25f));
        }
    }

    /// <summary>
    /// Hits each player monster for 40% of its max health (150 becomes 60); the combat menu is
    /// closed only if combat has ended.
    /// </summary>
    private void DamageOwnMonsters()
    {
        foreach (Monster player in CombatController.Instance.PlayerMonsters)
        {
            player.GetHit(new CombinedStat(player.MaxHealth * 0.4f), false, null, new List<EElement>(), null);

            player.State.CheckDeath();
        }

        if (CombatStateManager.Instance.CheckEndCombat())
        {
            CombatUIController.Instance.Menu.Close();
        }
    }

    /// <summary>
    /// Adds 99 of each of the five aether kinds to the player and sets every monster's base and
    /// current health to 999.
    /// </summary>
    private void TestSetUp()
    {
        Aether giveAether = new Aether();
        giveAether.Fire += 99;
        giveAether.Water += 99;
        giveAether.Earth += 99;
        giveAether.Wind += 99;
        giveAether.Wild += 99;

        foreach (Monster playerMonster in CombatController.Instance.PlayerMonsters)
        {
            playerMonster.Stats.BaseMaxHealth = 999;
            playerMonster.Stats.CurrentHealth = 999;
            // Calculate recomputes the derived stats from the new base value.
            playerMonster.Stats.Calculate();
        }

        foreach (Monster enemy in CombatController.Instance.Enemies)
        {
            enemy.Stats.BaseMaxHealth = 999;
            enemy.Stats.CurrentHealth = 999;
            enemy.Stats.Calculate();
        }


        CombatController.Instance.PlayerAether.Aether.Add(giveAether);

        // The HUD, combat menu, and health bars are refreshed by hand so the new values appear
        // immediately.
        CombatUIController.Instance.PlayerAetherHUD.FixAetherDisplay();
        UIController.Instance.CombatUI.Menu.Close();
        UIController.Instance.CombatUI.Menu.Open();

        foreach (PlayerMonsterHUD hud in CombatUIController.Instance.PlayerMonsterHUDs)
        {
            hud.HealthBar.UpdateHealthBar();
        }
    }
    
    /// <summary>
    /// Clears the running combat and starts the same encounter again with the current orientation
    /// and center position.
    /// </summary>
    private void RestartCombat()
    {
        CombatStateManager.Instance.ClearCombat();
        CombatController.Instance.StartCombat(CombatController.Instance.CurrentEncounter, -1,
            CombatController.Instance.CombatOrientation,
            CombatController.Instance.CenterPosition, null);
    }

    private void RemoveBuffsFromPlayer()
    {
        RemoveBuffs(CombatController.Instance.PlayerMonsters);
    }

    private void RemoveBuffsFromEnemies()
    {
        RemoveBuffs(CombatController.Instance.Enemies);
    }

    private void RemoveBuffs(List<Monster> monsters)
    {
        foreach (Monster monster in monsters)
        {
            monster.BuffManager.RemoveAllBuffs();
        }
    }

    /// <summary>
    /// ShowAll switches to DisableSelectionMenus only when the state is DisableSelectionMenus; any
    /// other state, DisableAll included, goes to DisableSelectionMenus.
    /// </summary>
    private void DeactivateTrailerUI()
    {
        if (UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableSelectionMenus)
        {
            UIController.Instance.SetCombatUiState(UIController.CombatUIStates.ShowAll);
            return;
        }

        UIController.Instance.SetCombatUiState(UIController.CombatUIStates.DisableSelectionMenus);
    }

    /// <summary>
    /// Switches between DisableAll and ShowAll. Besides the UI state it sets the current monster's
    /// outline (width 2, white at 0.8 alpha) and every HUD, field bar, buff view, and damage-number
    /// flag.
    /// </summary>
    private void ToggleCombatUI()
    {
        if (UIController.Instance.CurrentCombatUIState == UIController.CombatUIStates.DisableAll)
        {
            UIController.Instance.SetCombatUiState(UIController.CombatUIStates.ShowAll);

            SpriteOutline.SetOutline(CombatController.Instance.CurrentMonster.gameObject, 2,
                new Color(1f, 1f, 1f, 0.8f), false);

            foreach (Monster monster in CombatController.Instance.PlayerMonsters)
            {
                monster.Numbers.HideNumbers = false;
                monster.PlayerMonsterHUD.CanShow = true;
                monster.PlayerMonsterFieldHealthBar.CanShow = true;
            }

            foreach (Monster monster in CombatController.Instance.Enemies)
            {
                monster.Numbers.HideNumbers = false;

                monster.EnemyMonsterHUD.CanShow = true;
                monster.EnemyMonsterHUD.EnemyMonsterHealthBar.BuffView.CanShow = true;
            }
        }
        else
        {
            UIController.Instance.SetCombatUiState(UIController.CombatUIStates.DisableAll);

            SpriteOutline.ClearOutline(CombatController.Instance.CurrentMonster.gameObject);

            foreach (Monster monster in CombatController.Instance.PlayerMonsters)
            {
                monster.Numbers.HideNumbers = true;

                monster.PlayerMonsterHUD.CanShow = false;
                monster.PlayerMonsterFieldHealthBar.CanShow = false;
            }

            foreach (Monster monster in CombatController.Instance.Enemies)
            {
                monster.Numbers.HideNumbers = true;

                monster.EnemyMonsterHUD.CanShow = false;
                monster.EnemyMonsterHUD.EnemyMonsterHealthBar.BuffView.CanShow = false;
            }
        }

        // Close followed by Open rebuilds the list so the toggle label matches the new state.
        Close();
        Open();
    }

    private void OpenIntValueMenu()
    {
        MenuList.SetLocked(true);

        ValueMenu.Open(false);
    }

    /// <summary>
    /// Gives each player monster one summon that it both owns and casts.
    /// </summary>
    private void AddSummonsToPlayer()
    {
        foreach (Monster monster in CombatController.Instance.PlayerMonsters)
        {
            AddSummons(true, monster, monster);
        }
    }

    private void AddSummonsToOpponent()
    {
        foreach (Monster monster in CombatController.Instance.PlayerMonsters)
        {
            AddSummons(true, monster, monster);
        }
    }

    /// <summary>
    /// The summon takes the summoner's facing, joins CombatController.AllSummons, and, when
    /// isPlayer is true, also joins MonsterManager.Summons.
    /// </summary>
    private void AddSummons(bool isPlayer, Monster summoner, Monster target)
    {
        Summon summon = Instantiate(SummonToSpawn).GetComponent<Summon>();
        summon.SummonOwner = target;
        summon.SummonCaster = summoner;
        summon.BelongsToPlayer = isPlayer;

        CombatController.Instance.InitMonster(summon, summoner.MonsterDirection);
        CombatController.Instance.AllSummons.Add(summon);

        if (isPlayer)
        {
            MonsterManager.Instance.Summons.Add(summon);
        }
    }


    /// <summary>
    /// Same pattern as the other openers: lock the main list, then open a sub-menu that takes over
    /// input.
    /// </summary>
    private void OpenBuffAddMenu()
    {
        MenuList.SetLocked(true);

        BuffAddMenu.Open();
    }

    private void OpenMonsterStatsMenu()
    {
        MenuList.SetLocked(true);

        MonsterStatsMenu.Open();
    }

    private void OpenMonsterTypeMenu()
    {
        MenuList.SetLocked(true);

        MonsterTypeMenu.Open();
    }

    private void OpenAetherMenu()
    {
        MenuList.SetLocked(true);

        CheatAetherMenu.Open();
    }

    private void OpenMonsterMenu()
    {
        MenuList.SetLocked(true);

        // Opens the monster picker unfiltered; the two variants below restrict it to allies or
        // enemies.
        CheatMonsterMenu.Open(CheatMonsterMenu.MonsterType.All);
    }

    private void OpenMonsterMenuAlliesOnly()
    {
        MenuList.SetLocked(true);

        CheatMonsterMenu.Open(CheatMonsterMenu.MonsterType.Allies);
    }

    private void OpenMonsterMenuEnemiesOnly()
    {
        MenuList.SetLocked(true);

        CheatMonsterMenu.Open(CheatMonsterMenu.MonsterType.Enemies);
    }

    private void OpenCheatSkillWeightMenu()
    {
        MenuList.SetLocked(true);

        SkillWeightMenu.Open();
    }

    /// <summary>
    /// Keeps drawing random accessories of the offered item's rarity until one differs from the
    /// item on offer, then swaps it in and redraws the display.
    /// </summary>
    private void ReRollEquipment()
    {
        EquipmentInstance newInstance = null;

        while (newInstance == null ||
               UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Equipment == newInstance.Equipment)
        {
            newInstance = new EquipmentInstance(
                GameController.Instance.ItemManager.GetRandomEquipment(Equipment.EEquipmentType.Accessory,
                    UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Equipment.EquipmentRarity), null,
                1f, true, GameplaySettings.Instance.LootDropRareAffixChance);
        }

        UIController.Instance.MonsterSelectMenu.NewEquipmentInstance = newInstance;
        UIController.Instance.MonsterSelectMenu.ShowNewEquipment();
    }

    private void OpenEquipmentMenu()
    {
        MenuList.SetLocked(true);

        EquipmentMenu.Open();
    }

    private void OpenConsumableMenu()
    {
        MenuList.SetLocked(true);

        ArtifactMenu.Open();
    }

    private void OpenAffixMenu()
    {
        MenuList.SetLocked(true);

        AffixMenu.Open();
    }

    /// <summary>
    /// Empties the affix list of the offered item and redraws it.
    /// </summary>
    private void RemoveAllAffixes()
    {
        UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.Clear();
        UIController.Instance.MonsterSelectMenu.ShowNewEquipment();
    }

    /// <summary>
    /// Shared exit for sub-menus: gives MenuList selection again and unlocks it.
    /// </summary>
    public void ReturnFromSubMenu()
    {
        MenuList.SetSelecting(true);
        MenuList.SetLocked(false);
    }

    public void SwapInfiniteTurns()
    {
        CombatTimeline.Instance.PlayerInfiniteTurns = !CombatTimeline.Instance.PlayerInfiniteTurns;
    }

    /// <summary>
    /// Offers a random epic accessory through the equipment selection UI, with a rare affix chance
    /// of 0.
    /// </summary>
    public void GainEquipment()
    {
        Equipment newEquipment =
            GameController.Instance.ItemManager.GetRandomEquipment(Equipment.EEquipmentType.Accessory,
                ERarity.Epic);
        UIController.Instance.SetEquipmentSelectionVisibility(true, null,
            new EquipmentInstance(newEquipment, null, 1f, true, 0f));
    }

    public void GainSoul()
    {
        InventoryManager.Instance.AddMonsterSoul(1);
    }

    public void TeleportToEnd()
    {
    }

    public void GainBoon()
    {
        MenuList.SetLocked(true);

        CheatAetherSpringAddMenu.Open();
    }

    /// <summary>
    /// Adds 100 blank mementos; during combat the menu is reopened so the new count shows.
    /// </summary>
    public void InfiniteBlankMemento()
    {
        InventoryManager.Instance.AddBlankMemento(100);

        if (UIController.Instance.CombatUI.IsOpen)
        {
            UIController.Instance.CombatUI.Menu.Close();
            UIController.Instance.CombatUI.Menu.Open();
        }
    }

    /// <summary>
    /// Target is the exit cell times 32 times 25, plus (12,16) times 32. For example, exit (2,1)
    /// gives (1600,800) plus (384,512), which is (1984,1312).
    /// </summary>
    public void TeleportToEndOfBubble()
    {
        PlayerMovementController.Instance.TeleportToPOI(
            LevelGenerator.Instance.Map.ExitArea.position * 32 * 25 + new Vector3Int(12, 16, 0) * 32);
    }

    /// <summary>
    /// Tears down the run in order: close, stop movement, drop the movement layer, reset active
    /// monsters, delete the run save, then load exploration with StartFirstArea as the callback.
    /// </summary>
    public void RestartRun()
    {
        Close();
        PlayerMovementController.Instance.StopMovement();
        GameStateManager.Instance.RemoveStateLayer(PlayerMovementController.Instance);

        foreach (Monster monster in MonsterManager.Instance.Active)
        {
            MonsterManager.Instance.ReinitializeMonster(monster);
        }

        SaveFileManager.instance.DeleteRunDataSaveAndLoad(true);
        SceneLoader.Instance.LoadScenesAsync(SceneLoader.Instance.ExplorationScene, ESceneType.Exploration, false,
            true,
            ELoadingScreenTransitionType.Default,
            ExplorationController.Instance.StartFirstArea);
    }

    /// <summary>
    /// Schedules StartRun 0.5 seconds later through Timer.
    /// </summary>
    public void Test()
    {
        Timer.StartTimer(gameObject, 0.5f, StartRun);
    }

    #endregion

    #endregion

    #region Adjustable Map Encounters

    protected void OnSelectionCancelled()
    {
        Close();
    }

    /// <summary>
    /// Flips the whole-list flag; both the shrine and exploration branches read it for their label.
    /// </summary>
    private void ChangeUseAllMonstersVariable()
    {
        GameController.Instance.UseWholeMonsterList = !GameController.Instance.UseWholeMonsterList;
    }

    /// <summary>
    /// Flips isTrigger; as a trigger the player collider no longer blocks movement physically.
    /// </summary>
    private void ChangePlayerCollider()
    {
        PlayerMovementController.Instance.GetComponent<CircleCollider2D>().isTrigger =
            !PlayerMovementController.Instance.GetComponent<CircleCollider2D>().isTrigger;
    }

    /// <summary>
    /// Fills the team to three from the shrine's displayed monsters, in order from index 0. For
    /// example, with one active it adds displayed 0 and 1. The shrine must show enough monsters.
    /// </summary>
    private void QuickStart()
    {
        isSelectingMonsters = false;

        for (int i = 0; MonsterManager.Instance.Active.Count < 3; i++)
        {
            MonsterManager.Instance.AddActiveMonster(
                UIController.Instance.MonsterShrineMenu.DisplayedMonsters[i].gameObject);
        }

        UIController.Instance.MonsterShrineMenu.Close();
        UIController.Instance.MonsterShrineMenu.CloseShrine();
    }

    /// <summary>
    /// SetSelecting(false) leaves MenuList.CurrentSelected on the entry that launched this, which
    /// SelectMonster uses to decide what to do.
    /// </summary>
    private void ShowMonsters()
    {
        MenuList.SetSelecting(false);
        MonsterSelectMenu.Clear();

        // Entries are created only when the picker list is empty, one per prefab in MonsterList.
        if (MonsterSelectMenu.List.Count == 0)
        {
            for (int cur = 0; cur < GameController.Instance.MonsterList.Count; cur++)
            {
                Monster monster = GameController.Instance.MonsterList[cur].GetComponent<Monster>();
                GameObject newMonsterMenuItem =
                    Instantiate(MonsterMenuItem, MonsterSelectMenu.gameObject.transform);

                newMonsterMenuItem.GetComponent<MonsterDisplay>()
                    .SetMonster(monster, MonsterDisplay.EDisplayType.BaseInfo);

                MonsterSelectMenu.AddMenuItem(newMonsterMenuItem.GetComponent<MenuListItem>());
            }
        }

        MonsterSelectMenu.Open(true, 0f);

        // The shade is opened on the picker, and each exit path in this class closes it again.
        ShadeLayer.Instance.Open(MonsterSelectMenu.gameObject);
    }

    private void ShowMetaUpgradesMonsters()
    {
        MenuList.SetLocked(true);

        CheatMetaUpgradeMenu.Open(CheatMetaUpgradeMenu.ECheatMetaUpgradeType.UnlockMonster);
    }

    private void ShowMetaUpgradesDecoration()
    {
        MenuList.SetLocked(true);

        CheatMetaUpgradeMenu.Open(CheatMetaUpgradeMenu.ECheatMetaUpgradeType.Decoration);
    }

    private void ShowMetaUpgradesOthers()
    {
        MenuList.SetLocked(true);

        CheatMetaUpgradeMenu.Open(CheatMetaUpgradeMenu.ECheatMetaUpgradeType.Others);
    }

    /// <summary>
    /// Matches the chosen entry to prefabs by name, then acts according to the main-list entry that
    /// opened the picker. A continue moves on to the next prefab.
    /// </summary>
    private void SelectMonster(MenuListItem item)
    {
        foreach (GameObject monsterGameObject in GameController.Instance.MonsterList)
        {
            if (monsterGameObject.GetComponent<Monster>().Name.Equals(item.Text.text))
            {
                switch (MenuList.CurrentSelected.Text.text)
                {
                    case CheatNames.ADDMONSTER:
                        // At most three active monsters; a fourth request only logs an error.
                        if (MonsterManager.Instance.Active.Count >= 3)
                        {
                            Debug.LogError("You can only have 3 active monsters at a time!");
                            continue;
                        }

                        MonsterManager.Instance.AddActiveMonster(monsterGameObject);
                        continue;
                    case CheatNames.SELECTMONSTER:
                        MonsterManager.Instance.AddActiveMonster(monsterGameObject);

                        // Nothing happens until the third monster is added; then the shrine is
                        // hidden and the encounter starts.
                        if (MonsterManager.Instance.Active.Count < 3)
                        {
                            continue;
                        }

                        isSelectingMonsters = false;

                        UIController.Instance.SetMonsterShrineVisibility(visible: false);
                        PrototypeScript.StartMonsterSelectionAndEncounter();
                        continue;
                    case CheatNames.SELECTMONSTERMULTIPLE:
                        // Fills every remaining slot with the same monster; for example, with one
                        // active, two copies are added.
                        for (int i = MonsterManager.Instance.Active.Count; i < 3; i++)
                        {
                            MonsterManager.Instance.AddActiveMonster(monsterGameObject);
                        }

                        UIController.Instance.SetMonsterShrineVisibility(visible: false);
                        PrototypeScript.StartMonsterSelectionAndEncounter();
                        continue;
                    case CheatNames.SELECTENEMIES:
                        SetPreselectEnemy(monsterGameObject);
                        continue;
                    case CheatNames.SELECTENEMIESMULTIPLE:
                        for (int i = 0; i < 3; i++)
                        {
                            SetPreselectEnemy(monsterGameObject);
                        }

                        continue;
                    case CheatNames.SETUPMONSTERRECORDINGSCENE:
                        // Destroys and clears the current team so the chosen monster is the only
                        // one, placed at the recording position against a target dummy.
                        foreach (Monster active in MonsterManager.Instance.Active)
                        {
                            Destroy(active.gameObject);
                        }

                        MonsterManager.Instance.Active.Clear();
                        CombatController.Instance.UseRecordingPosition = true;
                        MonsterManager.Instance.AddActiveMonster(monsterGameObject);
                        PrototypeScript.TargetDummyAsEnemy = true;
                        continue;
                    // Reached through the shrine entry of the recording tools, because the main
                    // list still has Open Recording Tools selected. It returns early, which skips
                    // the HUD refresh below.
                    case CheatNames.OPEN_RECORDING_TOOLS:
                        TryRebirthingMonsterAtShrine(monsterGameObject.GetComponent<Monster>());
                        MonsterSelectMenu.Close();
                        ShadeLayer.Instance.Close(MonsterSelectMenu.gameObject);
                        Close();
                        UIController.Instance.SetExplorationHUDVisibility(false);
                        return;
                }
            }
        }

        // Every other path closes the picker, its shade, and the cheat menu, then hides and
        // re-shows the exploration HUD.
        MonsterSelectMenu.Close();
        ShadeLayer.Instance.Close(MonsterSelectMenu.gameObject);
        Close();
        UIController.Instance.SetExplorationHUDVisibility(false);
        UIController.Instance.SetExplorationHUDVisibility(true);
    }

    /// <summary>
    /// Cancelling the picker closes it and its shade and gives control back to the main list.
    /// </summary>
    private void MonsterSelectionCancelled()
    {
        MonsterSelectMenu.Close();
        ShadeLayer.Instance.Close(MonsterSelectMenu.gameObject);

        ReturnFromSubMenu();
    }

    /// <summary>
    /// Keeps at most three preselected enemies by dropping the oldest; for example, [A,B,C] plus D
    /// becomes [B,C,D].
    /// </summary>
    public void SetPreselectEnemy(GameObject monsterPrefab)
    {
        if (PrototypeScript.PreSelectecEnemies.Count >= 3)
        {
            PrototypeScript.PreSelectecEnemies.RemoveAt(0);
        }

        PrototypeScript.PreSelectecEnemies.Add(monsterPrefab);
    }

    private void UncoverMap()
    {
        Minimap.Instance.UncoverMap();
    }

    private void ReportBug()
    {
        UIController.Instance.BugReportMenu.Open();
    }

    private void ProgressToNextBubble()
    {
        MenuList.SetLocked(true);

        CheatNextBubbleMenu.Open();
    }

    private void DefeatEncounters()
    {
        // Calls FinishCombat(false) on the MonsterGroup of every generated encounter.
        LevelGenerator.Instance.PropGenerator.MonsterEncounters.ForEach(x =>
        {
            x.GetComponent<MonsterGroup>().FinishCombat(false);
        });
    }

    /// <summary>
    /// Loads the recorder scene on top of the current scenes, then unloads the main menu scene.
    /// </summary>
    private void OpenCombatRecorder()
    {
        SceneManager.LoadScene("CombatRecorder", LoadSceneMode.Additive);
        SceneManager.UnloadSceneAsync("MainMenuScene");
    }

    /// <summary>
    /// Reverse of OpenCombatRecorder, which also unloads the combat scene the recorder used.
    /// </summary>
    private void CloseCombatRecorder()
    {
        SceneManager.LoadScene("MainMenuScene", LoadSceneMode.Additive);
        SceneManager.UnloadSceneAsync("CombatRecorder");
        SceneManager.UnloadSceneAsync("CombatScene");
    }

    private void OpenCombatBackgroundSelection()
    {
        MenuList.SetLocked(true);

        CombatBackgroundSelection.Open();
    }

    private void OpenCombatRecordingAetherMenu()
    {
        MenuList.SetLocked(true);

        // Passes in the recorder's current values so the sub-menu starts from them.
        RecordingAetherMenu.Open(CombatRecorder.Instance.PlayerAether, CombatRecorder.Instance.EnemyAether);
    }

    private void OpenCombatRecordingTeamsMenu()
    {
        MenuList.SetLocked(true);

        RecordingTeamsMenu.Open(CombatRecorder.Instance.PlayerMonsterData, CombatRecorder.Instance.EnemyMonsterData);
    }

    private void OpenAdjustTurnOrderMenu()
    {
        MenuList.SetLocked(true);

        // The turn-order menu gets both teams and the current first-mover flag.
        AdjustTurnOrderMenu.Open(
            CombatRecorder.Instance.PlayerMonsterData, CombatRecorder.Instance.EnemyMonsterData,
            CombatRecorder.Instance.PlayerGoesFirst);
    }

    /// <summary>
    /// DisableAll becomes ShowAll, and any other state becomes DisableAll.
    /// </summary>
    private void DeactivateExplorationUI()
    {
        UIController.Instance.SetExplorationUiState(
            UIController.Instance.CurrentExplorationUIState == UIController.CombatUIStates.DisableAll
                ? UIController.CombatUIStates.ShowAll
                : UIController.CombatUIStates.DisableAll);
    }

    private void ToggleVictoryMessages()
    {
        CombatRecorder.Instance.ShowVictoryMessage = !CombatRecorder.Instance.ShowVictoryMessage;

        // Reopens the menu so the entry's label flips to match the new flag.
        Close();
        Open();
    }

    /// <summary>
    /// Builds the tools list on each call; the shrine entry is added only when
    /// HasMonsterShrineAvailable reports a usable shrine.
    /// </summary>
    private void OpenExplorationRecordingTools()
    {
        MenuList.SetLocked(true);

        ExplorationRecordingToolsMenu.Clear();
        ExplorationRecordingToolsMenu.AddTextItem(CheatNames.OPEN_MONSTERGROUP_MENU, -1,
            _ => OpenMonsterGroupsMenu());

        if (HasMonsterShrineAvailable())
        {
            ExplorationRecordingToolsMenu.AddTextItem(CheatNames.REBIRTH_AT_SHRINE, -1,
                _ =>
                {
                    // Closing the tools menu unlocks the main list, and the picker then opens with
                    // Open Recording Tools still selected, which leads SelectMonster to its shrine
                    // case.
                    CloseExplorationRecordingTools();
                    ShowMonsters();
                });
        }

        // Unlocked explicitly because CloseMonsterGroupsMenu and AdjustMonsterGroup leave it in
        // other states.
        ExplorationRecordingToolsMenu.SetLocked(false);
        ExplorationRecordingToolsMenu.Open(true, 0f);

        ShadeLayer.Instance.Open(ExplorationRecordingToolsMenu.gameObject);
    }

    private void CloseExplorationRecordingTools()
    {
        ExplorationRecordingToolsMenu.Close();
        ShadeLayer.Instance.Close(ExplorationRecordingToolsMenu.gameObject);

        ReturnFromSubMenu();
    }

    private void OpenMonsterGroupsMenu()
    {
        ExplorationRecordingToolsMenu.Close();
        ShadeLayer.Instance.Close(ExplorationRecordingToolsMenu.gameObject);

        MonsterGroupMenu.Clear();

        for (int i = 0; i < ExplorationController.Instance.EncounterGroups.Count; i++)
        {
            // Copies the loop variable into a local so each callback keeps its own index instead
            // of the value the loop ends with.
            int groupIndex = i;
            // Entries are labelled by index, from 0 to the group count minus one.
            MonsterGroupMenu.AddTextItem(i.ToString(), -1,
                _ => AdjustMonsterGroup(groupIndex));
        }

        MonsterGroupMenu.Open(true, 0f);

        ShadeLayer.Instance.Open(MonsterGroupMenu.gameObject);
    }

    private void CloseMonsterGroupsMenu()
    {
        MonsterGroupMenu.Close();
        ShadeLayer.Instance.Close(MonsterGroupMenu.gameObject);

        // Unlocks the tools list and the main list before handing control back.
        ExplorationRecordingToolsMenu.SetLocked(false);
        ReturnFromSubMenu();
    }

    /// <summary>
    /// The main list stays locked from OpenExplorationRecordingTools while the group editor is
    /// open.
    /// </summary>
    private void AdjustMonsterGroup(int index)
    {
        ExplorationRecordingToolsMenu.Close();
        MonsterGroupMenu.Close();
        ShadeLayer.Instance.Close(MonsterGroupMenu.gameObject);

        MonsterGroup group = ExplorationController.Instance.EncounterGroups[index];

        AdjustGroupMenu.Open(group);
    }

    /// <summary>
    /// Inside the recorder it flips the recorder's teaser flag; otherwise it flips the game's
    /// forced-cutscene flag. Reopening relabels the entry.
    /// </summary>
    private void ToggleChernobogTeaser()
    {
        if (CombatRecorder.Instance != null)
        {
            CombatRecorder.Instance.ShowChernobogTeaser = !CombatRecorder.Instance.ShowChernobogTeaser;
        }
        else
        {
            GameController.Instance.ForceCutscene = !GameController.Instance.ForceCutscene;
        }

        Close();
        Open();
    }

    /// <summary>
    /// Checks only the first shrine from the prop generator; any null along the way, or an empty
    /// list, counts as unavailable.
    /// </summary>
    private bool HasMonsterShrineAvailable()
    {
        if (LevelGenerator.Instance == null || LevelGenerator.Instance.PropGenerator == null ||
            LevelGenerator.Instance.PropGenerator.GetMonsterShrine.Count == 0)
        {
            return false;
        }

        GameObject shrineObject = LevelGenerator.Instance.PropGenerator.GetMonsterShrine[0];

        if (shrineObject == null)
        {
            return false;
        }

        MonsterShrineTrigger shrine = shrineObject.GetComponent<MonsterShrineTrigger>();

        if (shrine == null)
        {
            return false;
        }

        return shrine.CanBeInteracted();
    }

    /// <summary>
    /// Does nothing without a usable shrine. Otherwise it adds the monster to the team and passes
    /// the result to the shrine's StartWithoutInterruption.
    /// </summary>
    private void TryRebirthingMonsterAtShrine(Monster monster)
    {
        if (HasMonsterShrineAvailable() == false)
        {
            return;
        }

        ShadeLayer.Instance.Close(ExplorationRecordingToolsMenu.gameObject);
        LevelGenerator.Instance.PropGenerator.GetMonsterShrine[0].GetComponent<MonsterShrineTrigger>()
            .StartWithoutInterruption(MonsterManager.Instance.AddActiveMonster(monster.gameObject));
    }

    #endregion
}
