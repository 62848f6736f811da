/*
 * Central singleton that opens and closes the game's menus and HUDs and handles the side effects
 * each one needs. These include closing the pause menu when a submenu opens, hiding the
 * exploration HUD while a menu is shown and restoring it afterwards, adding and removing
 * game-state layers, and switching the audio UI state. The HUD visibility that callers ask for is
 * kept separate from the recording state, so SetExplorationUiState can hide the HUD or bring it
 * back without losing the request. The merchant and difficulty menus are built here from data.
 * Their selection events come back through handlers wired in Awake, with the current merchant or
 * result callback held in fields until the menu closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hub of the game's UI: holds the menus and HUDs and opens and closes them, so callers don't need to know
/// which other UI has to be hidden or restored with them.
/// </summary>
public class UIController : MonoBehaviour
{
    /// <summary>
    /// Recording modes: ShowAll shows everything, DisableSelectionMenus hides only the selection
    /// menus, and DisableAll hides the whole UI group. The exploration UI uses the same values.
    /// </summary>
    public enum CombatUIStates
    {
        ShowAll,
        DisableAll,
        DisableSelectionMenus
    }

    #region Inspector
    [Header("References - HUDs")]
    public CombatUIController CombatUI;
    public ExplorationHUD ExplorationHUD;
    public PlayerButtonPrompt PlayerButtonPrompt;
    public HoverTooltip HoverTooltip;
    public BigTextBanner BigTextBanner;
    public GameObject BlackScreen;

    [Header("References - Menus")]
    public PauseMenu PauseMenu;
    public SettingsMenu SettingsMenu;
    public InventoryMenu InventoryMenu;
    public ExplorationMapUIMenu ExplorationMap;
    public ExplorationMonsterInfoMenu MonsterInfo;
    public MonsterShrineMenu MonsterShrineMenu;
    public MonsterSelectMenu MonsterSelectMenu;
    public PostCombatMenu PostCombatMenu;
    public AetherSpringMenu AetherSpringMenu;
    public MetaUpgradeMenu MetaUpgradeMenu;
    public EndOfRunMenu EndOfRunMenu;
    public MenuList MerchantMenu;
    public MenuList DifficultySelectMenu;
    public DialogueDisplay DialogueDisplay;
    public IngameBugReportMenu BugReportMenu;
    public CheatMenu Cheats;

    [Header("References - Popups")]
    public PopupController PopupController;
    public TutorialPopupController TutorialPopupController;
    public MonsterMementoPopup MonsterMementoPopup;
    #endregion

    #region Properties
    /// <summary>
    /// Set by the first instance that wakes; other code reaches the UI through it.
    /// </summary>
    public static UIController Instance { get; private set; }

    public CombatUIStates CurrentCombatUIState { get; private set; } = CombatUIStates.ShowAll;
    /// <summary>
    /// Exploration counterpart of CurrentCombatUIState, using the same enum.
    /// </summary>
    public CombatUIStates CurrentExplorationUIState { get; private set; } = CombatUIStates.ShowAll;

    /// <summary>
    /// True while a menu that was opened from the pause menu is shown.
    /// </summary>
    public bool IsInSubmenu => MonsterInfo.IsOpen || SettingsMenu.IsOpen || InventoryMenu.IsOpen || ExplorationMap.IsOpen;

    /// <summary>
    /// True while any menu is shown.
    /// </summary>
    public bool IsInMenu => IsInSubmenu
        || PauseMenu.IsOpen
        || MonsterShrineMenu.IsOpen
        || MonsterSelectMenu.IsOpen
        || PostCombatMenu.IsOpen
        || AetherSpringMenu.IsOpen
        || MetaUpgradeMenu.IsOpen
        || EndOfRunMenu.IsOpen
        || MerchantMenu.IsOpen
        || DifficultySelectMenu.IsOpen
        || PopupController.IsOpen
        || BugReportMenu.IsOpen;
    #endregion

    #region Members
    /// <summary>
    /// The last visibility asked of the exploration HUD. It is kept even while the recording state
    /// forces the HUD hidden, so SetExplorationUiState can bring it back.
    /// </summary>
    private bool explorationHUDRequested;
    /// <summary>
    /// Stored when the monster info opens and read when it closes, to decide whether the HUD comes
    /// back.
    /// </summary>
    private bool monsterInfoHasQueueAttachment;
    /// <summary>
    /// Merchant whose stock fills the merchant menu; PopulateMerchantMenu and the selection handler
    /// both index into its StockedItems.
    /// </summary>
    private MerchantInteractable displayedMerchant;
    /// <summary>
    /// Result handler for the open difficulty menu, kept until a difficulty is chosen or the choice
    /// is cancelled.
    /// </summary>
    private UnityAction<EDifficulty> difficultySelectedCallback;
    #endregion

    #region Runtime
    private void Awake()
    {
        // A second controller, for example one from a scene loaded later, destroys itself and
        // returns before touching the menus, so the callbacks stay bound to the surviving
        // instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Survives scene loads, so the same menus and fields serve every scene.
        DontDestroyOnLoad(gameObject);

        // The merchant and difficulty menus are generic lists; their selection and cancel events
        // are routed to the handlers below, once, here.
        MerchantMenu.OnItemSelected = OnMerchantItemSelected;
        MerchantMenu.OnSelectionCancelled = OnMerchantMenuCancelled;
        DifficultySelectMenu.OnSelectionCancelled = OnDifficultySelectionCancelled;
    }
    #endregion

    #region Scene Defaults
    /// <summary>
    /// Shows the HUD that belongs to the scene type and hides the other one.
    /// </summary>
    public void ShowDefaultUiForScene(ESceneType sceneType)
    {
        // Combat scenes show the combat UI and hide the exploration HUD instantly.
        // Exploration-like scenes do the opposite, and every other scene type hides both.
        switch (sceneType)
        {
            case ESceneType.Combat:
                SetExplorationHUDVisibility(false, true);
                SetCombatUIVisibility(true);
                break;

            case ESceneType.Exploration:
            case ESceneType.PilgrimsRest:
            case ESceneType.RestSite:
            case ESceneType.Tutorial:
                SetCombatUIVisibility(false);
                // The HUD is shown unless an exploration controller exists and its current area is
                // the Void; with no controller it is shown. It appears instantly and refreshes the
                // monster displays.
                SetExplorationHUDVisibility(ExplorationController.Instance == null || ExplorationController.Instance.CurrentArea != EArea.Void, true, true);
                break;

            default:
                SetCombatUIVisibility(false);
                SetExplorationHUDVisibility(false, true);
                break;
        }
    }

    public void SetBlackScreenVisibility(bool visible)
    {
        BlackScreen.SetActive(visible);
    }
    #endregion

    #region HUDs
    /// <param name="instant">Shows or hides the HUD without its animation</param>
    /// <param name="updateMonsterDisplays">Refreshes the displays of the active monsters</param>
    public void SetExplorationHUDVisibility(bool visible, bool instant = false, bool updateMonsterDisplays = false)
    {
        // Recorded before the state check so the request outlives a recording state that hides the
        // HUD.
        explorationHUDRequested = visible;

        // Example: visible true with state DisableSelectionMenus gives show false. A later
        // SetExplorationUiState(ShowAll) then shows the HUD, because the request was kept.
        bool show = visible && CurrentExplorationUIState == CombatUIStates.ShowAll;
        ExplorationHUD.SetVisible(show, instant);

        // Monster displays are refreshed only when the HUD actually ends up shown.
        if (show && updateMonsterDisplays)
        {
            ExplorationHUD.UpdateMonsterDisplays();
        }
    }

    public void SetCombatUIVisibility(bool visible)
    {
        CombatUI.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Hides parts of the combat UI, e.g. for recordings.
    /// </summary>
    public void SetCombatUiState(CombatUIStates state)
    {
        CurrentCombatUIState = state;

        // ShowAll enables both the combat UI and its menu; DisableSelectionMenus keeps the combat
        // UI but hides the menu; DisableAll hides both.
        CombatUI.CanShow = state != CombatUIStates.DisableAll;
        CombatUI.Menu.CanShow = state == CombatUIStates.ShowAll;
    }

    /// <summary>
    /// Hides the exploration UI, e.g. for recordings.
    /// </summary>
    public void SetExplorationUiState(CombatUIStates state)
    {
        CurrentExplorationUIState = state;

        // The button prompt stays up under DisableSelectionMenus and is hidden only by DisableAll.
        // The HUD needs both ShowAll and a pending request, and it changes instantly.
        PlayerButtonPrompt.CanShow = state != CombatUIStates.DisableAll;
        ExplorationHUD.SetVisible(explorationHUDRequested && state == CombatUIStates.ShowAll, true);
    }

    public void SetMapTextures(Texture2D mapTexture, Texture2D minimapTexture, Texture2D exploredTexture, int width, int height)
    {
        ExplorationMap.SetMap(mapTexture, minimapTexture, exploredTexture, width, height);
    }
    #endregion

    #region Pause Menu
    public void SetPauseMenuVisibility(bool visible)
    {
        // Opening and closing are each skipped when the pause menu is already in that state, so
        // repeated calls change nothing.
        if (visible)
        {
            if (!PauseMenu.IsOpen)
            {
                PauseMenu.Open(true);
            }

            return;
        }

        if (PauseMenu.IsOpen)
        {
            PauseMenu.Close(true);
        }
    }

    /// <param name="instantClose">Closing the map also closes the pause menu (map opened directly from the game)</param>
    public void SetMapVisibility(bool visible, bool instantClose)
    {
        if (visible)
        {
            ExplorationMap.Open(instantClose);
            return;
        }

        if (ExplorationMap.IsOpen)
        {
            ExplorationMap.Close();
        }

        // With instantClose the pause menu is closed as well, whether or not the map was open.
        if (instantClose)
        {
            SetPauseMenuVisibility(false);
        }
    }

    public void SetMonsterInfoVisibility(bool visible, List<Monster> monsters, ExplorationMonsterInfoMenu.EMonsterInfoState state, int index = 0,
        UnityAction<int> confirmCallback = null, UnityAction<int> cancelCallback = null, bool animateBackground = false, bool hasQueueAttachment = false)
    {
        if (visible)
        {
            // Remembered until the info closes, where it decides whether the HUD returns.
            monsterInfoHasQueueAttachment = hasQueueAttachment;

            // The info replaces the pause menu instead of stacking on top of it, and the HUD is
            // hidden with its normal animation.
            if (PauseMenu.IsOpen)
            {
                PauseMenu.Close(false);
            }

            SetExplorationHUDVisibility(false);

            MonsterInfo.SetMonsters(monsters);
            MonsterInfo.Open(index, state, confirmCallback, cancelCallback, animateBackground);
            return;
        }

        // Closing checks IsOpen first, so closing an info that was never opened still reaches the
        // HUD check below.
        if (MonsterInfo.IsOpen)
        {
            MonsterInfo.Close();
        }

        // Without a menu waiting behind the info, the game continues directly
        if (!monsterInfoHasQueueAttachment && !IsInMenu && GameStateManager.Instance.BaseState == GameStateManager.EGameState.InExploration)
        {
            // IsInMenu is read after the close, so the info itself no longer counts, but any other
            // open menu keeps the HUD hidden.
            SetExplorationHUDVisibility(true);
        }
    }

    public void SetSettingsMenuVisibility(bool visible, UnityAction closeCallback = null)
    {
        if (visible)
        {
            // Like the monster info and the inventory, the settings menu replaces the pause menu
            // instead of opening over it.
            if (PauseMenu.IsOpen)
            {
                PauseMenu.Close(false);
            }

            SettingsMenu.Open(closeCallback);
            return;
        }

        if (SettingsMenu.IsOpen)
        {
            SettingsMenu.Close();
        }
    }

    public void SetInventoryUIVisibility(bool visible, UnityAction closeCallback = null)
    {
        if (visible)
        {
            if (PauseMenu.IsOpen)
            {
                PauseMenu.Close(false);
            }

            // The inventory object is activated before Open, so the menu can open even when its
            // object was left inactive.
            InventoryMenu.gameObject.SetActive(true);
            InventoryMenu.Open(closeCallback);
            return;
        }

        InventoryMenu.Close();
    }
    #endregion

    #region Exploration Menus
    public void SetMonsterShrineVisibility(bool visible, EShrineState state = EShrineState.NormalShrineSelection, int index = 0,
        UnityAction reviveCallback = null, UnityAction cancelCallback = null, MonsterShrineTrigger monsterShrineTrigger = null)
    {
        if (visible)
        {
            // Exploration menus hide the HUD with its animation before they open.
            SetExplorationHUDVisibility(false);
            MonsterShrineMenu.Open(index, state, reviveCallback, cancelCallback, monsterShrineTrigger);
            return;
        }

        if (MonsterShrineMenu.IsOpen)
        {
            MonsterShrineMenu.Close();
            // The game-state layer keyed by the shrine menu is removed right after the menu
            // closes; the HUD is not restored here.
            GameStateManager.Instance.RemoveStateLayer(MonsterShrineMenu);
        }
    }

    /// <summary>
    /// Lets the player choose the monster that gets the equipment.
    /// </summary>
    /// <param name="closeCallback">Called once the equipment was given or scrapped</param>
    public void SetEquipmentSelectionVisibility(bool visible, UnityAction closeCallback = null, EquipmentInstance equipment = null)
    {
        if (visible)
        {
            SetExplorationHUDVisibility(false);
            MonsterSelectMenu.gameObject.SetActive(true);
            // The lambda wraps the optional callback, so MonsterSelectMenu gets a non-null action
            // even when closeCallback is null.
            MonsterSelectMenu.Open(() => closeCallback?.Invoke(), MonsterSelectMenu.ESelectType.EquipmentSelect, equipment);
            return;
        }

        MonsterSelectMenu.Close();
    }

    public void SetAetherSpringMenuVisibility(bool visible, AetherSpringInteractable aetherSpring = null)
    {
        if (visible)
        {
            SetExplorationHUDVisibility(false);
            AetherSpringMenu.Open(aetherSpring, null);
            return;
        }

        if (AetherSpringMenu.IsOpen)
        {
            AetherSpringMenu.Close();
        }

        // The HUD is requested again even when the spring menu was not open.
        SetExplorationHUDVisibility(true);
    }

    public void SetMetaUpgradeMenuVisibility(bool visible, MetaUpgradeDialogueEventManager dialogue = null, UnityAction closeCallback = null)
    {
        if (visible)
        {
            SetExplorationHUDVisibility(false);
            MetaUpgradeMenu.Open(dialogue, closeCallback);
            return;
        }

        if (MetaUpgradeMenu.IsOpen)
        {
            MetaUpgradeMenu.Close();
        }

        // As with the spring menu, closing always requests the HUD.
        SetExplorationHUDVisibility(true);
    }

    public void SetDialogueVisibility(bool visible, DialogueInteractable dialogue = null, UnityAction closeCallback = null)
    {
        if (visible)
        {
            SetExplorationHUDVisibility(false);
            DialogueDisplay.Open(dialogue, () =>
            {
                // Runs before the exploring check, so whatever the callback starts is taken into
                // account.
                closeCallback?.Invoke();

                // A node event may have opened a menu or a fight instead
                if (GameStateManager.Instance.IsExploring)
                {
                    SetExplorationHUDVisibility(true);
                }
            });
            return;
        }

        DialogueDisplay.Close();
    }

    public void OpenEndOfRunMenu(GameData data, UnityAction closeCallback)
    {
        // The HUD is hidden instantly, without the hide animation used by the other menus.
        SetExplorationHUDVisibility(false, true);
        EndOfRunMenu.Open(data, closeCallback);
    }
    #endregion

    #region Merchant Menu
    /// <summary>
    /// Shows the stock of the merchant. Selecting an item buys it.
    /// </summary>
    public void SetMerchantMenuVisibility(bool visible, MerchantInteractable merchant = null)
    {
        if (visible)
        {
            // Set first because PopulateMerchantMenu reads this merchant's stock.
            displayedMerchant = merchant;
            PopulateMerchantMenu();
            MerchantMenu.Open();
            // Registered with the menu object as key and its SetSelecting as handler; the close
            // branch removes the layer with the same key.
            GameStateManager.Instance.AddStateLayer(MerchantMenu, GameStateManager.EGameState.InMenu, MerchantMenu.SetSelecting);
            WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
            return;
        }

        // Closing a menu that isn't open returns early, so the layer removal and the UiClosed
        // audio state happen once per opening.
        if (!MerchantMenu.IsOpen)
        {
            return;
        }

        MerchantMenu.Close();
        GameStateManager.Instance.RemoveStateLayer(MerchantMenu);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
    }

    private void PopulateMerchantMenu()
    {
        // Old entries are cleared so each rebuild has one entry per stocked item, in stock order.
        // OnMerchantItemSelected relies on this to map an entry's index back to its ShopItem.
        MerchantMenu.Clear(false);

        foreach (ShopItem shopItem in displayedMerchant.StockedItems)
        {
            MenuListItem item = MerchantMenu.AddTextItem(Loca.TEXT_FORMAT("{0} - {1} Gold", shopItem.GetName(), shopItem.Price));
            item.ItemDescription = shopItem.GetDescription();
            // Items the merchant can't sell stay listed but disabled, which keeps the indexes
            // aligned.
            item.SetDisabled(!displayedMerchant.CanBuyItem(shopItem));
        }
    }

    private void OnMerchantItemSelected(MenuListItem menuItem)
    {
        ShopItem shopItem = displayedMerchant.StockedItems[MerchantMenu.List.IndexOf(menuItem)];

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        // Buys a single unit per selection.
        displayedMerchant.BuyItem(shopItem, 1);

        // Buying equipment or experience continues in another menu
        if (MerchantMenu.IsOpen)
        {
            // The cursor index is saved before the rebuild and clamped to the new list. For
            // example, index 3 in a list that shrank to 3 entries becomes 2.
            int index = MerchantMenu.CurrentIndex;
            PopulateMerchantMenu();
            MerchantMenu.Open(false, 0f);
            MerchantMenu.SelectByIndex(Mathf.Clamp(index, 0, MerchantMenu.List.Count - 1), false);
        }
    }

    private void OnMerchantMenuCancelled()
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");

        // The merchant is copied out before the field is cleared, so its interaction can still be
        // ended afterwards.
        MerchantInteractable merchant = displayedMerchant;
        SetMerchantMenuVisibility(false);
        displayedMerchant = null;

        // The HUD comes back before the merchant ends its interaction.
        SetExplorationHUDVisibility(true);
        merchant.EndInteraction();
    }
    #endregion

    #region Difficulty Select
    /// <summary>
    /// Lets the player choose one of the unlocked difficulties. Cancelling passes a difficulty below <see cref="EDifficulty.Novice"/>.
    /// </summary>
    public void SetDifficultySelectVisibility(bool visible, UnityAction<EDifficulty> difficultySelectedCallback = null)
    {
        if (visible)
        {
            // Stored for OnDifficultySelected and OnDifficultySelectionCancelled, which are its
            // only readers.
            this.difficultySelectedCallback = difficultySelectedCallback;

            DifficultySelectMenu.Clear(false);
            // Every enum value from Novice up to the unlocked level, compared by integer value,
            // gets an entry; values below Novice are never offered.
            foreach (EDifficulty difficulty in Enum.GetValues(typeof(EDifficulty)))
            {
                if (difficulty >= EDifficulty.Novice && (int)difficulty <= ProgressManager.Instance.UnlockedDifficulty)
                {
                    // Each item's lambda captures this copy, so every entry reports its own
                    // difficulty.
                    EDifficulty selectedDifficulty = difficulty;
                    DifficultySelectMenu.AddTextItem(Loca.GetDifficultyName(difficulty), -1, item => OnDifficultySelected(selectedDifficulty));
                }
            }

            SetExplorationHUDVisibility(false);
            DifficultySelectMenu.Open();
            GameStateManager.Instance.AddStateLayer(DifficultySelectMenu, GameStateManager.EGameState.InMenu, DifficultySelectMenu.SetSelecting);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
            return;
        }

        // Returns early when the menu is already closed, so the layer is not removed twice and the
        // HUD is not requested again.
        if (!DifficultySelectMenu.IsOpen)
        {
            return;
        }

        DifficultySelectMenu.Close();
        GameStateManager.Instance.RemoveStateLayer(DifficultySelectMenu);
        SetExplorationHUDVisibility(true);
    }

    private void OnDifficultySelected(EDifficulty difficulty)
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        // The callback is read first and run after the menu has closed and its layer is gone, so
        // the receiver can open this menu again without the close undoing it.
        UnityAction<EDifficulty> callback = difficultySelectedCallback;
        SetDifficultySelectVisibility(false);
        callback?.Invoke(difficulty);
    }

    private void OnDifficultySelectionCancelled()
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
        UnityAction<EDifficulty> callback = difficultySelectedCallback;
        SetDifficultySelectVisibility(false);
        // Novice minus one lies below every offered entry, so receivers can tell a cancel from any
        // real choice.
        callback?.Invoke((EDifficulty)((int)EDifficulty.Novice - 1));
    }
    #endregion
}
