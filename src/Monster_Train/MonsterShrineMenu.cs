/*
 * Runs the monster shrine panel, where the player picks a monster for the active party, either as
 * a first pick or by rebirth from a shrine's mementos. Open chooses the candidate list by
 * EShrineState and returns early behind a popup when nothing can be picked; otherwise it fills the
 * selection carousel, enables input and registers an InMenu state layer. Confirming leads through
 * CanRebirthMonster and a confirmation popup to ConfirmSelection, which may ask for a nickname or
 * open the replace menu before AddNewMonster records the pick and closes the shrine. Callbacks
 * passed to Open collect on OnRevive and OnClose, and are fired and cleared by CloseShrine and
 * OnCancel respectively.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Controls the monster shrine
/// </summary>
public class MonsterShrineMenu : MonoBehaviour
{
    [Header("References - Self")]

    public GameObject UiParent;

    public MonsterShrineMenuMonsterSelection MonsterSelection;

    public MonsterShrineMenuStatsDisplay StatsDisplay;

    public MonsterShrineMenuActionDisplay ActionsDisplay;

    public MenuInputReminder InputReminder;

    public TextMeshPro PageHeader;

    public KeywordTooltipList TooltipList;

    [Header("Settings")]

    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;

    /// <summary>
    /// Used as the mouse-click event of the reroll button view that Open adds to the input
    /// reminder.
    /// </summary>
    public UnityEvent RerollMonstersInput;

    /// <summary>
    /// Both events are replaced with new instances in Awake, so listeners set in the inspector do
    /// not survive; only listeners added by Open or later remain.
    /// </summary>
    [Header("Events")]

    public UnityEvent OnRevive;
    public UnityEvent OnClose;

    /// <summary>
    /// Cached from PlayerController in Open; ShrineHasMonster and CanRebirthMonster read it, so
    /// they rely on Open having run first.
    /// </summary>
    private InventoryManager inventory;


    /// <summary>
    /// Returns true if the panel is visible
    /// </summary>
    public bool IsOpen => UiParent.activeInHierarchy;

    /// <summary>
    /// Set on every Open; it decides the candidate source, the header, whether a soul is spent and
    /// whether cancelling is allowed.
    /// </summary>
    public EShrineState ShrineSelectionState { get; private set; }
    public List<Monster> DisplayedMonsters { get; private set; }
    /// <summary>
    /// Cleared by CloseShrine and OnCancel; a null argument to Open keeps whatever value is already
    /// stored.
    /// </summary>
    public MonsterShrineTrigger MonsterShrineTrigger { get; private set; }

    public InputActions Input { get; private set; }

    /// <summary>
    /// Reset to null by Open and set only when AddNewMonster actually adds the monster to the
    /// active party; CloseShrine hands this value, possibly null, to the player controller.
    /// </summary>
    public Monster RebirthedMonster { get; private set; }

    /// <summary>
    /// Initialization
    /// </summary>
    private void Awake()
    {
        //Set up the events
        OnRevive = new UnityEvent();
        OnClose = new UnityEvent();

        //Set up the input
        Input = new InputActions();
        Input.Main.Navigate.started += ctx => OnNavigate(ctx.ReadValue<Vector2>()); ;
        Input.Main.LeftMonster.started += ctx => OnGoLeft();
        Input.Main.RightMonster.started += ctx => OnGoRight();
        Input.Main.Interact.started += ctx => GoToMonsterInfo();
        // The ShowTooltips binding drives rerolling, matching the ToggleTooltips input shown on
        // the reroll button in Open.
        Input.Main.ShowTooltips.started += ctx => RerollMonsters();
        Input.Main.Confirm.started += ctx => OnConfirm();
        Input.Main.Cancel.started += ctx => OnCancel();
        // Input starts off; Open enables it and GameStateManagerCallBackFunction toggles it
        // afterwards.
        Input.Disable();

        Utils.AssignInputToMouseEventHandlers(Input, gameObject);

        //Make sure the panel is closed at the begining
        UiParent.SetActive(false);
    }

    /// <summary>
    /// Opens the monster shrine to offer player the choice of a monster to rebirth
    /// </summary>
    public void Open(int index, EShrineState shrineSelectionState, UnityAction reviveCallback, UnityAction cancelCallback, MonsterShrineTrigger monsterShrineTrigger)
    {
        ShrineSelectionState = shrineSelectionState;
        RebirthedMonster = null;

        // A null trigger does not clear the stored one, so a reopen without a trigger keeps the
        // earlier shrine.
        if (monsterShrineTrigger != null)
		{
            MonsterShrineTrigger = monsterShrineTrigger;
		}

        inventory = PlayerController.Instance.Inventory;

        //Activate ui
        UiParent.SetActive(true);
        
        // Listeners accumulate across Open calls until CloseShrine or OnCancel clears them.
        if (reviveCallback != null)
        {
            OnRevive.AddListener(reviveCallback);
        }
        if (cancelCallback != null)
        {
            OnClose.AddListener(cancelCallback);
        }

        // There is no default branch, so any other state leaves DisplayedMonsters as it was from
        // the previous Open.
        switch (ShrineSelectionState)
        {
            case EShrineState.RunStartSelection:
                DisplayedMonsters = GetUnlockedMonsters();
                break;
            case EShrineState.StarterSelection:
                DisplayedMonsters = GetStarterMonsters();
                break;
            case EShrineState.NormalShrineSelection:
                DisplayedMonsters = GetMonstersFromMementos();
                break;
        }

        // This check runs after the UI is shown and the listeners are added but before
        // Input.Enable, so the panel stays visible with input off until the popup's OnCancel
        // closes it.
        if (ShrineSelectionState == EShrineState.NormalShrineSelection && InventoryManager.Instance.MonsterSouls <= 0)
        {
            PopupController.Instance.Open(Loca.TEXT("Oh no!"), Loca.TEXT("You have no mementos and can't rebirth any monsters"),
                    delegate() { OnCancel(); }, null, true, false, true, null, null, false, true);
            return;
		}


        // With nothing to offer, the selection is cleared and the message depends on party size:
        // below 3 active monsters it suggests returning for a third. OnCancel only proceeds at a
        // normal shrine, or in run-start selection in area 0.
        if (DisplayedMonsters.Count <= 0)
        {
            MonsterSelection.ClearMonsterSelection();

            if (MonsterManager.Instance.Active.Count < 3)
            {
                PopupController.Instance.Open(Loca.TEXT("Oh no!"), Loca.TEXT("You have no additional Mementos and can't rebirth any monsters.\n"
                    + " Try to capture an additional Memento and come back here to rebirth a 3rd monster."),
                    delegate() { OnCancel(); }, null, true, false, true, null, null, false, true);
            }
            else
            {
                PopupController.Instance.Open(Loca.TEXT("Oh no!"), Loca.TEXT("You have no additional Mementos and can't rebirth any monsters."),
                    delegate() { OnCancel(); }, null, true, false, true, null, null, false, true);

            }

            return;
        }

        // The index picks the initially selected entry; UpdateDisplays reads that selection, so
        // Populate must come first.
        MonsterSelection.Populate(DisplayedMonsters, index, ShrineSelectionState == EShrineState.NormalShrineSelection);
        UpdateDisplays();

        InputReminder.Show(InputProxy);
        // The reroll button appears only at a normal shrine with rerolls left, and its label
        // carries the count, e.g. "Reroll Monsters (x2)".
        if (InventoryManager.Instance.ShrineRerolls > 0 && ShrineSelectionState == EShrineState.NormalShrineSelection)
        {
            ButtonViewSettings rerollsSettings = new ButtonViewSettings(EInputType.ToggleTooltips, EInputDisplayOverride.None,
                Loca.TEXT_FORMAT("Reroll Monsters (x{0})", InventoryManager.Instance.ShrineRerolls));
            rerollsSettings.OnMouseClicked = RerollMonstersInput;
            InputReminder.AddButtonView(rerollsSettings);
        }

        //Get ready to take in input
        Input.Enable();

        // Once registered, the state manager calls GameStateManagerCallBackFunction as other
        // layers cover or uncover this panel.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, false);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);

        if (ShrineSelectionState == EShrineState.NormalShrineSelection)
		{
            // Exactly one active monster shows the first shrine tutorial; any other count shows
            // the second.
            if (MonsterManager.Instance.Active.Count == 1)
            {
                DynamicTutorialManager.Instance.ShowTutorial(ETutorial.MonsterShrineIntroduction);
            }
            else
            {
                DynamicTutorialManager.Instance.ShowTutorial(ETutorial.MonsterShrineIntroduction2);
            }
        }
    }



    /// <summary>
    /// Closes the monster shrine
    /// </summary>
    public void Close()
    {
        //Disable the interface
        UiParent.SetActive(false);

        //Stop taking in input
        Input.Disable();

        // Close only hides the panel and stops input; unlike CloseShrine and OnCancel, it neither
        // removes the state layer nor fires or clears the events.
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
    }

    /// <summary>
    /// Used to generate a list of starter monsters to display
    /// </summary>
    private List<Monster> GetStarterMonsters()
	{
        List<Monster> starterMonster = new List<Monster>();

        //Add starter monster
        foreach (MetaUpgrade monster in ProgressManager.Instance.StarterSoulbondedMonster)
        {
            // Only UnlockMonster upgrades add candidates, and monsters already in the active party
            // are skipped.
            if (monster.UpgradeType == EMetaUpgradeType.UnlockMonster)
            {
                // The prefab's ID is resolved to MonsterManager's instance, which is the object
                // compared against Active and later added.
                int monsterId = monster.UnlockedMonster.GetComponent<Monster>().ID;
                Monster caughtMonster = MonsterManager.Instance.GetMonster(monsterId);
                if (MonsterManager.Instance.Active.Contains(caughtMonster))
                    continue;
                starterMonster.Add(caughtMonster);
            }

        }

        return starterMonster;
	}

    /// <summary>
    /// Used to generate a list of unlocked monsters to display
    /// </summary>
    private List<Monster> GetUnlockedMonsters()
    {
        List<Monster> traits = new List<Monster>();

        //Add monster
        foreach (MetaUpgradeInstance monster in ProgressManager.Instance.UnlockedMetaUpgrades)
        {
            if (monster.MetaUpgrade.UpgradeType == EMetaUpgradeType.UnlockMonster)
            {
                int monsterId = monster.MetaUpgrade.UnlockedMonster.GetComponent<Monster>().ID;
                Monster caughtMonster = MonsterManager.Instance.GetMonster(monsterId);
                if (MonsterManager.Instance.Active.Contains(caughtMonster))
                    continue;
                // Monsters with MonID 4444 or above are left out of this list; CanRebirthMonster
                // treats the same threshold specially.
                if (caughtMonster.MonID < 4444)
                    traits.Add(caughtMonster);
            }
           
        }

        return traits;
    }

    /// <summary>
    /// Used to generate a list of monsters from the mementos of this shrine to display
    /// </summary>
    private List<Monster> GetMonstersFromMementos()
    {
        List<Monster> monstersFromMemory = new List<Monster>();

        //Add monsters from memory
        int amountOfMementos = 0;
        foreach (MonsterMemento memento in MonsterShrineTrigger.ShrineSpecificSouls)
        {
            // Candidates are capped at the player's soul count: 3 mementos at this shrine and 2
            // souls offer only the first 2.
            if (amountOfMementos >= InventoryManager.Instance.MonsterSouls)
                break;

            monstersFromMemory.Add(MonsterManager.Instance.GetMonster(memento.Monster.ID));
            amountOfMementos++;
        }

        return monstersFromMemory;
    }

    public bool ShrineHasMonster(Monster monster, bool checkSoul = false, bool checkMaxActive = false, bool checkCurrentlyActive = false)
	{
        // Without a trigger, which CloseShrine and OnCancel clear, no monster matches.
        if (MonsterShrineTrigger == null || MonsterShrineTrigger.ShrineSpecificSouls == null)
        {
            return false;
        }

        // A memento matches on ID and must also pass the inventory's rebirth check with the given
        // flags; one passing memento is enough.
        return MonsterShrineTrigger.ShrineSpecificSouls.Any
            (memento => memento.Monster.ID == monster.ID && inventory.CanRebirthMonster(memento.Monster.gameObject, checkSoul, checkMaxActive, checkCurrentlyActive));
    }

    /// <summary>
    /// Called by the state manager when the game state changes
    /// </summary>
    /// <param name="isActiveLayer">Returns true if this panel is the state on top of the state stack</param>
    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        // Both conditions are needed, so being the top layer does not re-enable input while the
        // panel is hidden.
        if (isActiveLayer && IsOpen)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    /// <summary>
    /// Updates all elements on the monster shrine panel
    /// </summary>
    public void UpdateDisplays()
    {
        // Every state other than a normal shrine counts as a first-pick screen.
        PageHeader.text = (ShrineSelectionState != EShrineState.NormalShrineSelection) ? Loca.TEXT("Select Your First Monster") :  Loca.TEXT("Monster Shrine");

        Monster monster = MonsterSelection.GetSelectedMonster();
        // Both displays are rebuilt for the selected monster at the carousel's current shift;
        // ActionsDisplay.Init recreates all its entries on each call.
        StatsDisplay.SetMonster(monster, MonsterSelection.CurrentShift);
        ActionsDisplay.Init(monster, MonsterSelection.CurrentShift);
    }

    private List<Monster> GetMonsterSelection()
	{
        // Copies DisplayedMonsters into a new list for the monster info menu.
        List<Monster> monsterSelection = new List<Monster>();

        foreach (Monster visibleMonster in DisplayedMonsters)
		{
            monsterSelection.Add(visibleMonster);
		}

        return monsterSelection;
	}


    public bool CanProcessInput()
	{
        // This reflects the enable and disable calls made by Open, Close, AddNewMonster and the
        // state-layer callback.
        return Input.Main.enabled;
	}

    /// <summary>
    /// Called when player is trying to look left, right, up or down
    /// </summary>
    private void OnNavigate(Vector2 direction)
    {
        // The horizontal axis wins: a diagonal such as (-1, 1) rotates left without changing
        // shift, and vertical input counts only when x is exactly 0.
        if (direction.x < 0)
        {
            OnGoLeft();
        }
        else if (direction.x > 0)
        {
            OnGoRight();
        }
        else if (direction.y > 0)
        {
            OnGoUp();
        }
        else if (direction.y < 0)
        {
            OnGoDown();
        }
    }

    /// <summary>
    /// Called when player is trying to look left
    /// </summary>
    private void OnGoLeft()
    {
        MonsterSelection.RotateLeft();
    }

    /// <summary>
    /// Called when player is trying to look right
    /// </summary>
    private void OnGoRight()
    {
        MonsterSelection.RotateRight();
    }

    /// <summary>
    /// Called when player is trying to look up
    /// </summary>
    private void OnGoUp()
    {
        MonsterSelection.ChangeShiftUp();
    }

    /// <summary>
    /// Called when player is trying to look down
    /// </summary>
    private void OnGoDown()
    {
        MonsterSelection.ChangeShiftDown();
    }

    public void GoToMonsterInfo()
	{
        // The shrine is hidden before the info menu opens. The menu's confirm callback syncs the
        // carousel to the chosen index and reuses the confirmation popup; its back callback shows
        // the shrine again at that index.
        UIController.Instance.SetMonsterShrineVisibility(false, EShrineState.NormalShrineSelection);
        UIController.Instance.SetMonsterInfoVisibility(true, GetMonsterSelection(),
            ExplorationMonsterInfoMenu.EMonsterInfoState.RebirthMonsterInfo, MonsterSelection.GetSelectedMonsterIndex(),
            (int index) => 
            {
                MonsterSelection.SetSelectedIndex(index);
                ShowConfirmationPopup();
            },
            (int index) =>
            {
                UIController.Instance.SetMonsterShrineVisibility(true, ShrineSelectionState, index);
            }, true, true);
    }

    public void RerollMonsters()
    {
        // This guard also covers the mouse path through RerollMonstersInput: nothing happens while
        // input is off, outside a normal shrine, or with no rerolls left.
        if (Input.Main.enabled && ShrineSelectionState == EShrineState.NormalShrineSelection && InventoryManager.Instance.ShrineRerolls > 0)
		{
            PopupController.Instance.Open(Loca.TEXT("Reroll Monsters"), Loca.TEXT_FORMAT("Reroll Monsters at this Monster Shrine?\n (x{0} remaining uses)", InventoryManager.Instance.ShrineRerolls),
                ConfirmRerollMonsters, CancelRerollMonsters, true, isPriorityLayer: false, true, null, null, false, true);
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        }
    }

    private void ConfirmRerollMonsters()
	{ 
        // Spends one reroll and regenerates this shrine's mementos, then asks UIController to show
        // the shrine again so the candidates are rebuilt.
        InventoryManager.Instance.RemoveShrineReroll(1);
        MonsterShrineTrigger.GenerateMementosForShrine(true, true);
        UIController.Instance.SetMonsterShrineVisibility(true, ShrineSelectionState);
	}

    /// <summary>
    /// Declining the reroll changes nothing.
    /// </summary>
    private void CancelRerollMonsters()
	{
    }


    /// <summary>
    /// Called when confirm input is mapped to
    /// </summary>
    public void OnConfirm()
    {
        // An invalid pick only plays the cancel sound and logs a message.
        if (CanRebirthMonster(MonsterSelection.GetSelectedMonster()))
        {
            ShowConfirmationPopup();
		}
        else
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
            Debug.Log("Trying to rebirth a monster, but you can't");
        }  
    }

    private bool CanRebirthMonster(Monster monster)
    {
        // In run-start or starter selection, a monster below MonID 4444 is allowed outright.
        // Otherwise the inventory check with the soul and currently-active flags runs first, and
        // passing it allows the monster. If it fails, or always in starter selection, this
        // shrine's mementos decide, checking only that the monster is not already active.
        if (ShrineSelectionState == EShrineState.NormalShrineSelection || monster.MonID >= 4444)
        {
            if (ShrineSelectionState == EShrineState.StarterSelection || inventory.CanRebirthMonster(monster.gameObject, true, false, true) == false)
            {
                return ShrineHasMonster(monster, checkCurrentlyActive: true);
            }
        }

        return true;
    }

    public bool CanRebirthMonster(int index)
    {
        // This overload moves the carousel's selection to index as a side effect before checking.
        MonsterSelection.SetSelectedIndex(index);
        return CanRebirthMonster(MonsterSelection.GetSelectedMonster());
    }

    private void ShowConfirmationPopup()
	{
        string headerText;

        // First picks ask about a starter, while a normal shrine asks about a rebirth.
        if (ShrineSelectionState != EShrineState.NormalShrineSelection)
        {
            headerText = Loca.TEXT_FORMAT("Select {0} as Starter?", Loca.TEXT(MonsterSelection.GetSelectedMonster().GetName()));
        }
        else
        {
            headerText = Loca.TEXT_FORMAT("Rebirth {0}?", Loca.TEXT(MonsterSelection.GetSelectedMonster().GetName()));
        }

        List<PopUpButtonItem> buttons = new List<PopUpButtonItem>();
        buttons.Add(new PopUpButtonItem(PopupController.Instance.BaseConfirmText, () => ConfirmSelection()));
        buttons.Add(new PopUpButtonItem(PopupController.Instance.BaseCancelText, () => CancelConfirmation()));

        // selectIndex 0 preselects the Confirm button.
        PopupController.Instance.Open(headerText, "", buttons, true, isPriorityLayer: false, true, null, false, true, selectIndex: 0);
    }

    private void ConfirmSelection()
	{
        // In a first pick outside the CombatPrototype gameplay type, a monster without a nickname
        // goes through the nickname popup first. ConfirmSelection is passed back as its
        // continuation, so this check runs again afterwards.
        if (!MonsterSelection.GetSelectedMonster().HasNicknameSet && ShrineSelectionState != EShrineState.NormalShrineSelection && GameController.Instance.GameplayType != EGameplayType.CombatPrototype)
        {
            NicknameMenu.Instance.NicknamePopUp(MonsterSelection.GetSelectedMonster(), ConfirmSelection);
            return;
		}

        UIController.Instance.SetMonsterShrineVisibility(false, EShrineState.NormalShrineSelection);

        // With 3 or more active monsters, the replace menu decides instead, calling AddNewMonster
        // on confirm and OnCancel on cancel.
        if (MonsterManager.Instance.Active.Count >= 3)
		{
            UIController.Instance.MonsterSelectMenu.Open(AddNewMonster, OnCancel, MonsterSelectMenu.ESelectType.ShrineMonsterToReplace, MonsterSelection.GetSelectedMonster());
            return;
        }

        AddNewMonster();
	}

    private void CancelConfirmation()
	{
        // Reopens only when the panel is hidden, as after GoToMonsterInfo, and restores the
        // carousel at BaseIndex.
        if (!IsOpen)
        {
            UIController.Instance.SetMonsterShrineVisibility(true, ShrineSelectionState, MonsterSelection.BaseIndex);
        }
    }



    private void AddNewMonster(){

        Monster monster = MonsterSelection.GetSelectedMonster();

        switch (ShrineSelectionState)
        {
            case EShrineState.NormalShrineSelection:
                // Marks the shrine as used. Every displayed monster that still passes
                // CanRebirthMonster is reported, flagged true only for the chosen one.
                MonsterShrineTrigger.WasUsedUp = true;

                foreach (var pickedMonster in DisplayedMonsters)
                {
                    if (CanRebirthMonster(pickedMonster))
                    {
                        DataTracker.Instance.OnMonsterPicked(pickedMonster, pickedMonster == monster);
                    }
                    
                }

                break;
            case EShrineState.RunStartSelection:

                foreach (var pickedMonster in DisplayedMonsters)
                {
                    if (CanRebirthMonster(pickedMonster))
                    {
                        DataTracker.Instance.OnMonsterPicked(pickedMonster, pickedMonster == monster);
                    }

                }

                break;

            case EShrineState.StarterSelection:
                // The carousel index is used directly on StarterSoulbondedMonster, so it relies on
                // the displayed list lining up entry for entry with that list.
                ProgressManager.Instance.UnlockMetaUpgrade(ProgressManager.Instance.StarterSoulbondedMonster[MonsterSelection.GetSelectedMonsterIndex()]);
                InventoryManager.Instance.UnlockMonsterMemento(monster, monster.Shift);

                foreach (var pickedMonster in DisplayedMonsters)
                {
                    DataTracker.Instance.OnStarterMonsterPicked(pickedMonster, pickedMonster == monster);
                }

                ProgressManager.Instance.UnlockDefaultDecorInPilgrimsRest();

                break;
        }


        // The monster joins the active party in run-start selection, or for any pick made outside
        // PilgrimsRest; otherwise RebirthedMonster stays null.
        if (ShrineSelectionState == EShrineState.RunStartSelection || SceneLoader.Instance.CurrentSceneType != ESceneType.PilgrimsRest)
        {
            RebirthedMonster = MonsterManager.Instance.AddActiveMonster(monster.gameObject);
            MonsterManager.Instance.AddMonsterEvent(new MonsterHistoryEvent(MonsterHistoryEventType.Rebirth, monster.ID, monster.Shift));
        }

        // Input is turned off before any follow-up menu opens, so the shrine ignores presses
        // meanwhile.
        Input.Disable();

        ConsumeSoul();

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");

        ExplorationController.Instance.ActivateBoonEffectsForRebirthedMonster();

        int xpForNewMonsterAmount = MonsterManager.Instance.GetXpForNewMonster();
        // Above 1 XP, the post-combat menu opens for RebirthedMonster and calls CloseShrine when
        // done; otherwise the shrine closes at once.
        if (xpForNewMonsterAmount > 1)
        {
            UIController.Instance.PostCombatMenu.Open(RebirthedMonster, xpForNewMonsterAmount,0, CloseShrine);
        }
        else
        {
            CloseShrine();
        }
    }

    private void ConsumeSoul()
    {
        // Only a normal shrine spends a soul, so first picks are free.
        if (ShrineSelectionState == EShrineState.NormalShrineSelection)
        {
            InventoryManager.Instance.UseMonsterSoul();
        }
    }

    /// <summary>
    /// Close the shrine
    /// </summary>
    public void CloseShrine()
    {
        //Remove this panel from the state stack 
        GameStateManager.Instance.RemoveStateLayer(this);

        //If there are any subscribers to our events trigger the appropriate event
        OnRevive?.Invoke();
        // OnRevive is fired and then cleared, so each callback runs once; OnClose listeners are
        // left untouched here.
        OnRevive?.RemoveAllListeners();

        //Make sure the interaction with the shrine has end
        if (PlayerInteractionController.Instance != null)
        {
            // Ends the interaction of the focused interactable only if it is a
            // MonsterShrineTrigger.
            var shrine = PlayerInteractionController.Instance.GetFocusedInteractable as MonsterShrineTrigger;
            shrine?.EndInteraction();
        }

        MonsterShrineTrigger = null;

        // First-pick states restore the exploration HUD, while a normal shrine reports
        // RebirthedMonster, possibly null, to the player controller.
        if (ShrineSelectionState != EShrineState.NormalShrineSelection)
        {
            UIController.Instance.SetExplorationHUDVisibility(true);
        }
        else
		{ 
            PlayerController.Instance.OnMonsterShrineSelection(RebirthedMonster);
		}
    }

    /// <summary>
    /// Called when cancel button is pressed
    /// </summary>
    private void OnCancel()
    {
        //hacky way of making sure the cancel button can only be used at a shrine or in the run start selection of the first area
        if (ShrineSelectionState != EShrineState.NormalShrineSelection)
		{
            // Cancelling is allowed at a normal shrine, or in run-start selection while
            // CurrentArea is 0; every other case returns without closing.
            if (ShrineSelectionState != EShrineState.RunStartSelection || ExplorationController.Instance.CurrentArea != 0)
            {
                return;
            }
		}
        

        MonsterShrineTrigger = null;
        //Set the ui to disable
        UIController.Instance.SetMonsterShrineVisibility(false, EShrineState.NormalShrineSelection);

        //Remove this panel from the state manager                       
        GameStateManager.Instance.RemoveStateLayer(this);

        if (PlayerController.Instance.CurrentMonsterShrine != null)
		{
            // The player controller is told that no monster was chosen, but only if it has a
            // current shrine.
            PlayerController.Instance.OnMonsterShrineSelection(null);
        }

        //Invoke cancel button callback
        OnClose?.Invoke();
        // OnClose listeners run once and are then removed.
        OnClose?.RemoveAllListeners();


        WwiseAudioController.Instance.PostWwiseEventGlobal(("Play_SFX_menu_close"));

        
    }
}
