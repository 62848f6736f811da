using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's action menu. It opens when a player monster's turn starts and lists the monster's actions and,
/// below them, the consumables. A chosen action goes to the TargetSelector; once a target is confirmed the
/// monster starts the action. Actions with an ActionSubselection open a submenu of their sub-actions first.
/// </summary>
public class CombatMenu : UIDisableBaseClass
{
    public static CombatMenu Instance { get; private set; }

    public MenuList MenuList;
    public TargetSelector TargetSelector;

    public bool IsSubmenu { get; private set; }

    public Monster Monster { get; private set; }

    private SkillInstance selectedAction;
    private SkillInstance submenuAction;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        // The monster can be gone while its menu is open (the combat recorder replaces the monsters): its actions are not offered
        if (MenuList.IsOpen && Monster == null)
        {
            Close();
        }
    }

    private void OnDisable()
    {
        // The combat UI is hidden when the fight is left: the menu's layer goes with it
        if (GameController.Instance != null)
        {
            GameStateManager.Instance.RemoveStateLayer(this);
        }
    }

    #region Open / Close

    /// <summary>
    /// Opens the menu for the monster whose turn it is (or the given monster).
    /// </summary>
    public void Open(Monster monster = null)
    {
        if (monster == null)
        {
            List<Monster> turnOrder = CombatTimeline.Instance.TurnOrder;
            monster = turnOrder.Count > 0 && turnOrder[0].BelongsToPlayer ? turnOrder[0] : CombatController.Instance.CurrentMonster;
        }

        if (monster == null)
        {
            return;
        }

        Monster = monster;
        CombatController.Instance.CurrentMonster = monster;
        IsSubmenu = false;
        submenuAction = null;
        selectedAction = null;

        gameObject.SetActive(true);
        MenuList.OnSelectionCancelled = OnMenuCancelled;
        MenuList.Clear(false);

        foreach (SkillInstance action in monster.SkillManager.Actions)
        {
            MenuList.AddDisplayable(action, -1, OnActionSelected);
        }

        foreach (ConsumableInstance consumable in PlayerController.Instance.Inventory.Consumables)
        {
            MenuListItem item = MenuList.AddDisplayable(consumable, -1, OnActionSelected);
            if (consumable.Charges <= 0)
            {
                item.SetDisabled(true);
            }
        }

        // The menu takes input only while its layer is the active one (a popup or a menu over the combat takes it)
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCombat, GameStateManagerCallBackFunction, forceOpen: false, affectsGameplay: false);
        MenuList.Open(true);
        if (GameStateManager.Instance.IsPriorityLayerOpen)
        {
            MenuList.SetSelecting(false);
        }
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        MenuList.SetSelecting(isActiveLayer && MenuList.IsOpen);
    }

    /// <summary>
    /// The menu item of the capture consumable (the tutorial highlights it).
    /// </summary>
    public MenuListItem GetCaptureAction()
    {
        return MenuList.List.Find(x => x.Displayable is ConsumableInstance consumable && consumable.Consumable is ConsumableCaptureAction);
    }

    /// <summary>
    /// Shows the menu again after a target selection was cancelled, with the same action selected.
    /// </summary>
    public void ReOpen()
    {
        IsSubmenu = false;
        submenuAction = null;
        gameObject.SetActive(true);
        MenuList.Open(false);
    }

    /// <summary>
    /// Shows the submenu again after a target selection for one of its sub-actions was cancelled.
    /// </summary>
    public void ReOpenSubmenu()
    {
        IsSubmenu = true;
        gameObject.SetActive(true);
        MenuList.Open(false);
    }

    /// <summary>
    /// The menu stops taking input while the chosen action plays or the enemies act.
    /// </summary>
    public void SetUnactive()
    {
        MenuList.Close(false);
        IsSubmenu = false;
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    public void Close()
    {
        TargetSelector.CancelInput();
        MenuList.Close(false);
        MenuList.Clear(false);
        IsSubmenu = false;
        submenuAction = null;
        selectedAction = null;
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    #endregion

    #region Selection

    private void OnActionSelected(MenuListItem item)
    {
        // A menu over the combat (cheat menu, bug report, pause menu) takes the input; a gone monster doesn't act
        if (GameStateManager.Instance.IsMenu || Monster == null)
        {
            return;
        }

        SkillInstance action = item.Displayable as SkillInstance;
        if (action == null || !DynamicTutorialManager.Instance.TrySelectingAction(action))
        {
            return;
        }

        if (!IsSubmenu && !(action is ConsumableInstance) && !action.Action.CanUseAction(action))
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_disabled");
            return;
        }

        ActionSubselection subselection = IsSubmenu ? null : action.Action.GetComponent<ActionSubselection>();
        if (subselection != null)
        {
            OpenSubmenu(action, subselection);
            return;
        }

        selectedAction = action;
        MenuList.SetSelecting(false);
        TargetSelector.StartSelection(action);
    }

    private void OpenSubmenu(SkillInstance action, ActionSubselection subselection)
    {
        IsSubmenu = true;
        submenuAction = action;
        MenuList.Clear(false);

        foreach (SkillInstance subAction in subselection.GetSubSkills(Monster))
        {
            MenuListItem item = MenuList.AddDisplayable(subAction, -1, OnActionSelected);
            if (!subselection.CanActionBeUsed(subAction))
            {
                item.SetDisabled(true);
            }
        }

        MenuList.Open(true);
    }

    private void OnMenuCancelled()
    {
        if (IsSubmenu)
        {
            Open(Monster);
        }
    }

    /// <summary>
    /// Called by the TargetSelector when the player confirms a target (null for actions on a whole side).
    /// Starts the selected action and returns true, or returns false if it can't be used on that target.
    /// </summary>
    public bool SelectTarget(Monster target)
    {
        SkillInstance action = selectedAction;
        if (action == null)
        {
            return false;
        }

        if (target != null && !action.Action.CanUseActionOnTarget(Monster, target))
        {
            return false;
        }

        ITargetable actionTarget;
        switch (action.Action.TargetType)
        {
            case ETargetType.AllEnemies:
            case ETargetType.AllEnemiesAndCaster:
                actionTarget = CombatController.Instance.TargetEnemies;
                break;
            case ETargetType.AllAllies:
                actionTarget = CombatController.Instance.TargetPlayerMonsters;
                break;
            case ETargetType.AllMonsters:
                actionTarget = CombatController.Instance.TargetAllMonsters;
                break;
            case ETargetType.SingleEnemy:
                actionTarget = target.SkillManager.TryToTarget(Monster, action.Action);
                break;
            default:
                actionTarget = target;
                break;
        }

        if (IsSubmenu && submenuAction != null)
        {
            submenuAction.Action.GetComponent<ActionSubselection>().SubActionStarted(action);
        }

        selectedAction = null;
        Monster.State.StartAction(action, actionTarget, target);
        return true;
    }

    /// <summary>
    /// Tooltips of combat elements (e.g. buffs) react to the mouse while the combat UI is shown.
    /// </summary>
    public bool CanProcessHoverInput()
    {
        return CanShow;
    }

    #endregion
}
