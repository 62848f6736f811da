/*
 * Shows an info page for one monster from the list given through SetMonsters, and lets the player
 * page left and right through that list with wrap-around. Open picks the monster, pushes a menu
 * layer on GameStateManager and rebuilds every child display. Paging and renaming call Open again
 * with the current state. The selectable list is built from trait rows, then action rows, then the
 * equipment display. Each selection refreshes the details panel, the keyword tooltips and the
 * input reminder. Close removes the layer and every confirm and cancel listener.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

public class ExplorationMonsterInfoMenu : MonoBehaviour
{
    #region Inspector
    [Header("References - Self")]
    public GameObject UiParent;
    public ExplorationMonsterOverviewMonsterDisplay MonsterDisplay;
    public ExplorationMonsterOverviewHealthBar HealthBar;
    public ExplorationMonsterXpBar XpBar;
    public ExplorationMonsterInfoStatsDisplay StatsDisplay;
    public ExplorationMonsterInfoWorthinessBar WorthinessBar;
    public ExplorationMonsterInfoEquipmentDisplay EquipmentDisplay;
    public ExplorationMonsterInfoActionList ActionList;
    public ExplorationMonsterInfoTraitList TraitList;
    public MenuList SelectableItemsList;
    public SkillTooltip DetailsDisplay;
    public TextMeshPro TitleText;
    public MenuInputReminder InputReminder;
    public MaskedMonsterUISprite LeftPagingMonster;
    public MaskedMonsterUISprite RightPagingMonster;
    public SpriteRenderer Background;
    public KeywordTooltipList TooltipList;
    public Transform TooltipListPositionLeft;
    public Transform TooltipListPositionRight;
    public GameObject ShiftUpArrow;
    public GameObject ShiftDownArrow;

    [Header("Settings")]
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxyMonsterInfo;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxyRebirthPreview;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxyMonsterInfoTooltips;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxyRebirthPreviewTooltips;
    public ButtonViewSettings RenameButtonView;


    [Header("Events")]
    public UnityEvent<int> OnConfirm;
    public UnityEvent<int> OnCancel;

    /// <summary>
    /// Chooses which extra inputs are honoured: renaming works only in ExplorationMonsterInfo,
    /// while confirming and the shift reset on paging work only in RebirthMonsterInfo.
    /// </summary>
    public enum EMonsterInfoState
    {
        ExplorationMonsterInfo,
        LimitedMonsterInfo,
        RebirthMonsterInfo
    }
    #endregion


    #region Members
    InputActions Input;

    EMonsterInfoState currentState;

    /// <summary>
    /// Position of displayedMonster in displayedMonsters, kept between 0 and Count - 1 by Open.
    /// </summary>
    int monsterIndex;

    Monster displayedMonster;
    Monster leftMonster;
    Monster rightMonster;

    bool animateBackground;
    bool tooltipsEnabled;
    #endregion


    #region Properties
    public bool IsOpen { get { return UiParent.activeInHierarchy; } }
    public bool TooltipsEnabled { get; set; }
    public bool CurrentMonsterHasShifts { get; set; }
    /// <summary>
    /// Source list for paging; SetMonsters must give a non-empty list before Open, because Open
    /// takes the index modulo its count.
    /// </summary>
    List<Monster> displayedMonsters;
    #endregion

    #region Runtime
    void Awake()
    {
        Input = new InputActions();
        Input.Main.LeftMonster.started += value => OnGoLeft();
        Input.Main.RightMonster.started += value => OnGoRight();
        Input.Main.Confirm.started += value => OnConfirmClicked();
        Input.Main.Cancel.started += value => OnCancelClicked();
        Input.Main.ShowTooltips.started += context => OnShowTooltipsInput();
        Input.Main.Interact.started += context => RenameMonster();
        // Input starts disabled and is enabled only by Open or by the state layer callback, so the
        // handlers above fire only while the menu is shown.
        Input.Disable();

        Utils.AssignInputToMouseEventHandlers(Input, gameObject);

        UiParent.SetActive(false);
    }

    public void SetMonsters(List<Monster> monsters) { displayedMonsters = monsters; }

    /// <summary>
    /// Also used for paging and refreshing. Calling it again with null callbacks keeps the
    /// listeners already added, because only Close removes them.
    /// </summary>
    public void Open(int index, EMonsterInfoState state, UnityAction<int> confirmCallback = null, UnityAction<int> cancelCallback = null, bool animateBackground = false, bool freezeTime = true)
    {
        this.animateBackground = animateBackground;
        tooltipsEnabled = false;

        currentState = state;

        if (cancelCallback != null)
            OnCancel.AddListener(cancelCallback);
        if(confirmCallback != null)
            OnConfirm.AddListener(confirmCallback);
            

        // C# % keeps the sign of the left operand, so a negative index needs the correction below.
        // For example, index -1 with 5 monsters gives -1, then 4, which wraps to the last monster.
        monsterIndex = index % displayedMonsters.Count;
        if (monsterIndex < 0)
            monsterIndex += displayedMonsters.Count;
        displayedMonster = displayedMonsters[monsterIndex];
    
        UiParent.SetActive(true);
        // Registers this menu as a state layer; the callback below locks the list and disables
        // input whenever this layer is not the active one.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, true, freezeTime);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);

        UpdateDisplays();
        UpdateShiftArrows();

        // Close triggers the matching CloseBackground tween with the same flag.
        Utils.TriggerTweens(gameObject, ETweenTrigger.OpenBackground, !animateBackground);

        // Input is enabled last, after every display has been rebuilt for the chosen monster.
        Input.Enable();
    }

    /// <summary>
    /// Resets CurrentMonsterHasShifts to false and hides both arrows each time Open runs.
    /// </summary>
    public void UpdateShiftArrows()
    {
        CurrentMonsterHasShifts = false;
        ShiftDownArrow.SetActive(CurrentMonsterHasShifts);
        ShiftUpArrow.SetActive(CurrentMonsterHasShifts);
    }

    /// <summary>
    /// When isActiveLayer is false, the list is locked and input is disabled, so nothing in this
    /// menu reacts while another layer is active.
    /// </summary>
    void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (isActiveLayer)
        {
            SelectableItemsList.SetLocked(false);
            Input.Enable();
        }
        else
        {
            SelectableItemsList.SetLocked(true);
            Input.Disable();
        }
    }

    public void Close()
    {
        UiParent.SetActive(false);
        Input.Disable();
        GameStateManager.Instance.RemoveStateLayer(this);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");

        // Listeners are removed here so the callbacks passed to the next Open do not pile up on
        // top of old ones.
        OnConfirm.RemoveAllListeners();
        OnCancel.RemoveAllListeners();

        SelectableItemsList.Close(true);

        tooltipsEnabled = false;

        Utils.TriggerTweens(gameObject, ETweenTrigger.CloseBackground, !animateBackground);
}

    /// <summary>
    /// Rebuilds every child display for displayedMonster. The trait and action lists must be
    /// initialised before their items are gathered into the selectable list.
    /// </summary>
    void UpdateDisplays()
    {
        MonsterDisplay.Init(displayedMonster);
        HealthBar.Init(displayedMonster);
        XpBar.Init(displayedMonster);
        StatsDisplay.Init(displayedMonster);
        WorthinessBar.Init(displayedMonster);

        EquipmentDisplay.SetEquipment(displayedMonster.Equipment.Equipment);
        ActionList.Init(displayedMonster);
        TraitList.Init(displayedMonster);

        // Init details
        SelectableItemsList.Clear();
        List<MenuListItem> selectableItems = new List<MenuListItem>();
        foreach (ExplorationMonsterInfoTraitDescription trait in TraitList.GetItems())
            selectableItems.Add(trait);
        foreach (ExplorationMonsterInfoActionDescription ability in ActionList.GetItems())
            selectableItems.Add(ability);
        selectableItems.Add(EquipmentDisplay);

        foreach (MenuListItem item in selectableItems)
            SelectableItemsList.AddMenuItem(item, null, UpdateDetailsDisplay);
        SelectableItemsList.Open(true);
        // The list is never empty because the equipment display is always added, so First cannot
        // fail; it selects the first trait row.
        SelectableItemsList.SelectMenuItem(selectableItems.First(), false);

        // Neighbours wrap around. With 3 monsters and monsterIndex 0, the left sprite shows index
        // 2 and the right one shows index 1; with a single monster, both show that monster.
        int index = monsterIndex > 0 ? monsterIndex - 1 : displayedMonsters.Count - 1;
        LeftPagingMonster.SetMonser(displayedMonsters[index]);
        index = monsterIndex < displayedMonsters.Count - 1 ? monsterIndex + 1 : 0;
        RightPagingMonster.SetMonser(displayedMonsters[index]);

        UpdateTexts();
    }

    void UpdateTexts()
    {
        TitleText.text = displayedMonster.GetName();
    }

    /// <summary>
    /// Selection callback from SelectableItemsList. It opens the details panel for the item's type
    /// and reads DetailsDisplay.Keywords only afterwards, so the tooltip list and the prompts
    /// follow the item just shown.
    /// </summary>
    void UpdateDetailsDisplay(MenuListItem item)
    {
        if (item is ExplorationMonsterInfoTraitDescription)
            DetailsDisplay.Open((item as ExplorationMonsterInfoTraitDescription).DisplayedTrait);

        else if (item is ExplorationMonsterInfoActionDescription)
            DetailsDisplay.Open((item as ExplorationMonsterInfoActionDescription).DisplayedSkill);

        else if (item is ExplorationMonsterInfoEquipmentDisplay)
            DetailsDisplay.Open((item as ExplorationMonsterInfoEquipmentDisplay).DisplayedEquipment);

        if (TooltipsEnabled)
            OpenTooltipList(item);

        if (DetailsDisplay.Keywords.Count > 0)
            UIController.Instance.PostCombatMenu.ShowSelectSkillWithTooltipsInputs();
        else
            UIController.Instance.PostCombatMenu.ShowSelectSkillInputs();

        UpdateInputReminder();
    }

    /// <summary>
    /// Picks one of four proxies, by state and by whether the shown item has keywords; the rename
    /// button is added only in ExplorationMonsterInfo.
    /// </summary>
    void UpdateInputReminder()
    {
        MenuListItem inputReminderContent = null;
        if(DetailsDisplay.Keywords.Count > 0)
        {
            inputReminderContent = currentState == EMonsterInfoState.RebirthMonsterInfo ?
                InputProxyRebirthPreviewTooltips : InputProxyMonsterInfoTooltips;
        }
        else
        {
            inputReminderContent = currentState == EMonsterInfoState.RebirthMonsterInfo ?
                InputProxyRebirthPreview : InputProxyMonsterInfo;
        }
        InputReminder.Show(inputReminderContent);
        if (currentState == EMonsterInfoState.ExplorationMonsterInfo)
            InputReminder.AddButtonView(RenameButtonView);
    }

    void OpenTooltipList(MenuListItem item)
    {
        // Action rows put the tooltip list at the left position, while traits and equipment put it
        // at the right one.
        bool isLeftListItem = item is ExplorationMonsterInfoActionDescription;
        TooltipList.transform.localPosition = isLeftListItem ? TooltipListPositionLeft.localPosition : TooltipListPositionRight.localPosition;
        TooltipList.Open(DetailsDisplay.Keywords);
    }

    public void EnableInput()
    {
        Input.Enable();
    }

    public void DisableInput()
    {
        Input.Disable();
    }
    
    /// <summary>
    /// Reports whether the Main action map is enabled. The stats display hands
    /// MonsterInfo.CanProcessInput to its hover triggers as their gate.
    /// </summary>
    public bool CanProcessInput()
    {
        return Input.Main.enabled;
    }

    /// <summary>
    /// Marking the click as consumed keeps the same mouse click from being handled again elsewhere
    /// in this frame.
    /// </summary>
    void UpdateCurrentMonsterShift()
    {
        UpdateDisplays();
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
    }
    #endregion


    #region Interaction
    public void OnGoLeft()
    {
        // In the rebirth state, a monster with a non-Normal shift is set back to Normal before
        // paging away from it.
        if(currentState == EMonsterInfoState.RebirthMonsterInfo)
        {
            if (displayedMonster.Shift != EMonsterShift.Normal)
                displayedMonster.SetShift(EMonsterShift.Normal);
        }

        // Re-enters Open with the same state; Open's wrap-around turns index -1 into the last
        // monster.
        Open(monsterIndex - 1, currentState);
    }

    public void OnGoRight()
    {
        if (currentState == EMonsterInfoState.RebirthMonsterInfo)
        {
            if (displayedMonster.Shift != EMonsterShift.Normal)
                displayedMonster.SetShift(EMonsterShift.Normal);
        }

        // An index one past the end wraps to 0 inside Open.
        Open(monsterIndex + 1, currentState);
    }

    /// <summary>
    /// Confirm is ignored outside the rebirth state and whenever the shrine menu refuses a rebirth
    /// for this index. Otherwise, listeners receive the index before the menu is hidden through
    /// UIController.
    /// </summary>
    void OnConfirmClicked()
    {
        if (currentState != EMonsterInfoState.RebirthMonsterInfo)
            return;

        if (!UIController.Instance.MonsterShrineMenu.CanRebirthMonster(monsterIndex))
            return;

        OnConfirm?.Invoke(monsterIndex);
        UIController.Instance.SetMonsterInfoVisibility(false, displayedMonsters, currentState);
    }

    public void OnCancelClicked()
    {
        // Cancel works in every state and passes the current index to its listeners.
        OnCancel?.Invoke(monsterIndex);
        UIController.Instance.SetMonsterInfoVisibility(false, displayedMonsters, currentState);
    }

    public void RenameMonster()
    {
        if (currentState != EMonsterInfoState.ExplorationMonsterInfo)
            return;
        // When renaming finishes, the menu is reopened at the same index so the title and every
        // display show the new name.
        NicknameMenu.Instance.Open(displayedMonster, delegate ()
            {
                Open(monsterIndex, currentState);
            });
    }

    public void OnShowTooltipsInput()
    {
        // The toggle works only when the current details have keywords; otherwise the input is
        // ignored and no sound plays.
        if (DetailsDisplay.Keywords.Count > 0)
        {
            TooltipsEnabled = !TooltipsEnabled;
            if (TooltipsEnabled)
                OpenTooltipList(SelectableItemsList.CurrentSelected);
            else
                TooltipList.Close();
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
        }
    }
    #endregion
}
