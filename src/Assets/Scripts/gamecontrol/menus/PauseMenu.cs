/*
 * Runs the in-game pause menu. Start fills the MenuList with text options and pairs each one with
 * an action in clickActions. It then appends one item per monster overview panel, and these are
 * told apart by list membership rather than by a stored action. OnOptionSelected either runs the
 * stored action or opens monster info at the panel's index. Open refreshes the title, which
 * options are disabled, the panels and the boon display, and pushes an InMenu state layer. Close
 * removes that layer and clears leftover hover tint.
 */
using System;
using System.Collections.Generic;
using Codecks;
using Cinemachine;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;
using AK.Wwise;
using UnityEngine.Events;
using System.Linq;

public class PauseMenu : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject PauseMenuParent;
    public MenuList MenuOptions;
    public ExplorationMonsterOverview[] MonsterOverviews;
    public PauseMenuBoonDisplay BoonDisplay;
    public TextMeshPro TitleText;
    public TextMeshPro DifficultyDebugText;
    public MenuInputReminder InputReminder;

    private MenuListItem mapMenuItem;
    private MenuListItem monstersMenuItem;
    private MenuListItem forfeitRunMenuItem;
    private MenuListItem saveAndQuitMenuItem;

    /// <summary>
    /// A null action marks an option with nothing to run, and AddOption also disables such an
    /// option. Overview items are never keys here.
    /// </summary>
    private Dictionary<MenuListItem, Action> clickActions = new Dictionary<MenuListItem, Action>();
    /// <summary>
    /// Kept in the same order as MonsterOverviews, so an item's index here is the monster slot
    /// passed to OpenMonsterInfo.
    /// </summary>
    private List<MenuListItem> monsterOverviewMenuItems = new List<MenuListItem>();

    public static PauseMenu Instance { get; private set; }
    /// <summary>
    /// Derived from the parent object's active state rather than from a stored flag, so it stays
    /// true to the hierarchy.
    /// </summary>
    public bool IsOpen { get { return PauseMenuParent.activeInHierarchy; } }

    private void Awake()
    {
        // A second instance destroys its own game object and leaves Instance pointing at the first
        // one.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        MenuOptions.OnItemSelected = OnOptionSelected;
        MenuOptions.OnItemHovered = OnOptionHovered;

        // Both cancelling and the open-menu input hide the menu through UIController instead of
        // calling Close directly.
        MenuOptions.OnSelectionCancelled = () => { UIController.Instance.SetPauseMenuVisibility(false); };
        MenuOptions.Input.Main.OpenMenu.started += (InputAction.CallbackContext context) => { UIController.Instance.SetPauseMenuVisibility(false); };

        // The text options are added first, so the overview items come after them in the list.
        PopuplateMenu();

        foreach (var overview in MonsterOverviews)
        {
            MenuListItem overviewMenuItem = overview.GetComponent<MenuListItem>();
            MenuOptions.AddMenuItem(overviewMenuItem);
            monsterOverviewMenuItems.Add(overviewMenuItem);
        }

        // The menu starts hidden, without a tween or sound.
        Close(false);
    }

    public void PopuplateMenu()
    {
        MenuOptions.Clear(false);

        AddOption(Loca.TEXT("Resume"), Loca.TEXT("Close the menu and resume the game"), () => { UIController.Instance.SetPauseMenuVisibility(false); });
        // This is only the initial state. Open re-evaluates it through CanOpenMap each time the
        // menu is shown.
        mapMenuItem = AddOption(Loca.TEXT("Map"), Loca.TEXT("Take a look at your path"), () => { OpenMap(false); }, LevelGenerator.Instance == null || LevelGenerator.Instance.Map == null);
        monstersMenuItem = AddOption(Loca.TEXT("Monsters"), Loca.TEXT("Get more information about the monsters on your team"), () => { OpenMonsterInfo(0); }, MonsterManager.Instance.Active.Count == 0);
        // Because its action is null, AddOption disables this option permanently.
        AddOption(Loca.TEXT("Journal"), Loca.TEXT("Open up your Journal (Not in Demo)"), null);
        AddOption(Loca.TEXT("Inventory"), Loca.TEXT("Check all the items in your inventory"), () => { OpenInventory(); });
        AddOption(Loca.TEXT("Settings"), Loca.TEXT("Adjust the game's settings"), () => { OpenSettings(); });
        // Goes through a confirmation popup: confirming runs ForfeitRun and cancelling runs
        // CancelForfeit.
        forfeitRunMenuItem = AddOption(Loca.TEXT("Forfeit Run"), Loca.TEXT("Return to Pilgrim's Rest"), () => { PopupController.Instance.Open(Loca.TEXT("Forfeit"), Loca.TEXT("Are you sure you want to forfeit your run? This cannot be undone."),  new PopupController.PopupDelegate(ForfeitRun), new PopupController.PopupDelegate(CancelForfeit)); }, SceneLoader.Instance.CurrentSceneType == ESceneType.PilgrimsRest);
        saveAndQuitMenuItem = AddOption(Loca.TEXT("Save & Quit"), Loca.TEXT("Save the game and go back to the main menu"), () => { OnSaveAndQuit(); });
    }

    public void Open(bool playSoundAndAnim = false)
    {
        PauseMenuParent.SetActive(true);

        TitleText.text = ExplorationController.GetCurrentArea(ExplorationController.Instance.CurrentArea, ExplorationController.Instance.IsInRestSite);
        // Exploration areas get a 1-based zone counter appended, so CurrentZone 0 with ZoneCount 3
        // reads "1/3".
        if (ExplorationController.Instance.IsExplorationArea)
            TitleText.text += Loca.Space + (ExplorationController.Instance.CurrentZone + 1).ToString() + "/" + ExplorationController.Instance.ZoneCount.ToString();

        MenuOptions.Open(true);

        // Disabled states are recomputed on every open, because scene, team and player lock can
        // change after PopuplateMenu.
        mapMenuItem.SetDisabled(!ExplorationMapUIMenu.Instance.CanOpenMap());
        monstersMenuItem.SetDisabled(MonsterManager.Instance.Active.Count == 0);
        // Forfeit is disabled in Pilgrim's Rest, while the player is locked outside combat, or in
        // combat outside the combat loop.
        forfeitRunMenuItem.SetDisabled(SceneLoader.Instance.CurrentSceneType == ESceneType.PilgrimsRest || (PlayerMovementController.Instance != null && PlayerMovementController.Instance.PlayerLocked && SceneLoader.Instance.CurrentSceneType != ESceneType.Combat) || (SceneLoader.Instance.CurrentSceneType == ESceneType.Combat && !CombatController.Instance.State.IsCombatLoop));
        // Save & Quit needs the InExploration base state and is blocked while the player is locked
        // outside combat.
        saveAndQuitMenuItem.SetDisabled(GameStateManager.Instance.BaseState != GameStateManager.EGameState.InExploration || (PlayerMovementController.Instance != null && PlayerMovementController.Instance.PlayerLocked && SceneLoader.Instance.CurrentSceneType != ESceneType.Combat));

        for (int i = 0; i < MonsterOverviews.Length; ++i)
        {
            // With 4 panels and 2 active monsters, panels 0 and 1 are shown and panels 2 and 3 are
            // hidden. A null slot is hidden too.
            if (i < MonsterManager.Instance.Active.Count && MonsterManager.Instance.Active[i] != null)
            {
                MonsterOverviews[i].Show(MonsterManager.Instance.Active[i]);
            }
            else
            {
                MonsterOverviews[i].Hide();
            }
        }

        if (SceneLoader.Instance.CurrentSceneType != ESceneType.PilgrimsRest)
        {
            DifficultyDebugText.text = Loca.GetDifficultyName(ExplorationController.Instance.Difficulty);
        }
        else 
        {
            DifficultyDebugText.text = "";
        }

        BoonDisplay.Init();

        InputReminder.Show(MenuOptions);

        // The callback turns list selection on or off as this layer becomes active or inactive.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);

        if (playSoundAndAnim)
        {
            Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        }

        // The UI state is set whether or not sound and animation play.
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
    }

    /// <summary>
    /// Unlike Open, this plays the animation and sound by default.
    /// </summary>
    public void Close(bool playSoundAndAnim = true)
    {
        MenuOptions.Close(true);
        PauseMenuParent.SetActive(false);

        GameStateManager.Instance.RemoveStateLayer(this);

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);

        if (playSoundAndAnim)
        {
            Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");
        }

        // Sets every sub-element of the panels' OnHoverEnd color tweens to a fully transparent
        // overlay, clearing any hover tint left behind.
        foreach (var overview in MonsterOverviews)
        {
            foreach (var colorTween in overview.GetComponents<ColorTween>())
            {
                if (colorTween.Trigger == ETweenTrigger.OnHoverEnd)
                {
                    foreach (GameObject subelement in colorTween.ApplyToSubelements)
                    {
                        Utils.SetOverlayColor(subelement, new Color(0f, 0f, 0f, 0f));
                    }
                }
            }
        }
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        MenuOptions.SetSelecting(isActiveLayer);
    }

    public void OpenMap(bool instantClose)
    {
        UIController.Instance.SetMapVisibility(true, instantClose);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }

    /// <summary>
    /// Outside combat, shows the active monsters in full info mode. In combat, shows player
    /// monsters followed by enemies in limited mode. Both close callbacks bring the pause menu
    /// back.
    /// </summary>
    private void OpenMonsterInfo(int selectedMonster = 0)
    {
        var combatMonster = new List<Monster>();
        combatMonster.AddRange(CombatController.Instance.PlayerMonsters);
        combatMonster.AddRange(CombatController.Instance.Enemies);

        UIController.Instance.SetMonsterInfoVisibility(true, GameStateManager.Instance.BaseState != GameStateManager.EGameState.InCombat ? MonsterManager.Instance.Active : combatMonster, (GameStateManager.Instance.BaseState != GameStateManager.EGameState.InCombat) ? ExplorationMonsterInfoMenu.EMonsterInfoState.ExplorationMonsterInfo : ExplorationMonsterInfoMenu.EMonsterInfoState.LimitedMonsterInfo, selectedMonster, _ => { OnClosingMonsterInfo(); }, _ => { OnClosingMonsterInfo(); });
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    private void OnClosingMonsterInfo()
    {
        UIController.Instance.SetPauseMenuVisibility(true);

    }

    private void OpenSettings()
    {
        // Open is passed as the return callback, so the pause menu reopens without tween or sound.
        UIController.Instance.SetSettingsMenuVisibility(true, () => { Open(); });
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    private void OpenInventory()
    {
        UIController.Instance.SetInventoryUIVisibility(true, () => { Open(); });
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }

    /// <summary>
    /// Closes silently and sets the InTransition base state. In combat it closes the combat UI and
    /// calls LoseCombat. Otherwise it records a loss and shows the end-of-run menu, which then runs
    /// FinishForfeitRun.
    /// </summary>
    private void ForfeitRun()
    {
        Close(false);
        WwiseAudioController.Instance.SetWwiseMusicState(E_WwiseMusicState.CombatVictory);
        WwiseAudioController.Instance.EndCombatWwise();
        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);

        if (SceneLoader.Instance.CurrentSceneType == ESceneType.Combat)
        {
            UIController.Instance.CombatUI.Menu.Close();
            UIController.Instance.CombatUI.ActionTitle.Hide();
            CombatStateManager.Instance.LoseCombat();
        }
        else
        {
            SaveFileManager.instance.Data.DidWin = false;
            UIController.Instance.OpenEndOfRunMenu(SaveFileManager.instance.Data, FinishForfeitRun);
        }
    }

    private void FinishForfeitRun()
    {
        // Each active monster is reinitialized before the list is cleared, then the player returns
        // to Pilgrim's Rest locked.
        DataTracker.Instance.OnRunFinished(false, true);

        foreach (Monster monster in MonsterManager.Instance.Active)
        {
            MonsterManager.Instance.ReinitializeMonster(monster);
        }
        MonsterManager.Instance.Active.Clear();
        GameController.Instance.ReturnToPilgrimsRest();
        PlayerMovementController.Instance.LockPlayer(true);
    }

    private void CancelForfeit()
    {
        // Reselects the option at the current index after the popup is dismissed.
        MenuOptions.SelectByIndex(MenuOptions.CurrentIndex);
    }

    /// <summary>
    /// Localizes both strings. Returns the item so that Open can update its disabled state later.
    /// </summary>
    private MenuListItem AddOption(string buttonName, string actionDescription, System.Action clickAction, bool isDisabled = false)
    {
        MenuListItem newMenuListItem = MenuOptions.AddTextItem(Loca.Localize(buttonName));
        newMenuListItem.SetDisabled((clickAction == null) || isDisabled);
        newMenuListItem.ItemDescription = Loca.Localize(actionDescription);
        clickActions.Add(newMenuListItem, clickAction);
        return newMenuListItem;
    }

    private void OnOptionSelected(MenuListItem selectedOption)
    {
        // The dictionary is checked first, and a null action does nothing. Any other item is
        // looked up as an overview panel.
        if (clickActions.ContainsKey(selectedOption))
        {
            clickActions[selectedOption]?.Invoke();
        }
        else if (monsterOverviewMenuItems.Contains(selectedOption))
        {
            OpenMonsterInfo(monsterOverviewMenuItems.IndexOf(selectedOption));
        }
    }

    private void OnOptionHovered(MenuListItem hoveredOption)
    {
    }

    private void OnSaveAndQuit()
    {
        // Closes silently, turns off both button prompts, and saves before returning to the main
        // menu.
        Close(false);

        UIController.Instance.PlayerButtonPrompt.SetVoidBlitzAvailable(false);
        UIController.Instance.PlayerButtonPrompt.SetAetherParryAvailable(false);

        GameStateManager.Instance.SetBaseState(GameStateManager.EGameState.InTransition);
        SaveFileManager.instance.SaveGame(false);
        GameController.Instance.ReturnToMenu();

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
    }
}
