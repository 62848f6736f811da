/*
 * Runs target choice for a combat action, or for browsing enemy info. StartSelection or
 * StartEnemyInfo sets the candidate list and a starting target. Navigation, hover and clicks then
 * move CurrentTarget and refresh the action preview. Confirm goes through TrySelectTarget, which
 * needs the tutorial manager and the combat menu to accept, then fires OnTargetSelected and ends
 * selection. Cancel reopens the combat menu, fires OnSelectionCancelled and ends selection. During
 * an action selection a menu state layer is pushed, and its callback turns input on or off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class TargetSelector : MonoBehaviour
{
    protected const int SELECTION_ARROW_COUNT = 2;

    private ETargetType targetType;
    /// <summary>
    /// Candidates for navigation and for single-target hover and click; set by the Start methods
    /// and left in place by EndSelection.
    /// </summary>
    private List<Monster> targets;

    public UnityEvent OnTargetSelected = new UnityEvent();
    public UnityEvent OnSelectionCancelled = new UnityEvent();

    public Monster CurrentTarget { get; private set; }
    public InputActions Input { get; private set; }
    /// <summary>
    /// Null in enemy-info mode.
    /// </summary>
    public SkillInstance Action { get; protected set; }
    /// <summary>
    /// Gates navigation and confirm; cleared by EndSelection.
    /// </summary>
    public bool IsSelecting { get; private set; }

    /// <summary>
    /// In enemy-info mode no action preview is shown or cleared when the target changes, and cancel
    /// does not reopen the combat menu.
    /// </summary>
    public bool IsEnemyInfo { get; private set; }

    /// <summary>
    /// Blocks navigation and confirm even while selecting; cancel still works.
    /// </summary>
    public bool IsLocked { get; set; }

    private void Awake()
    {
        // Actions are bound once here, but input stays off until StartSelection or the state-layer
        // callback enables it.
        Input = new InputActions();
        Input.Main.Navigate.started += context => InputNavigate(context.ReadValue<Vector2>());
        Input.Main.Confirm.started += context => InputConfirm();
        Input.Main.Cancel.started += context => InputCancel();

        Input.Main.Interact.started += context => OpenCombatInspector();
    }

    /// <summary>
    /// Enemy-info mode targets the enemies with no action. It neither enables input nor pushes a
    /// state layer.
    /// </summary>
    public void StartEnemyInfo()
    {
        targets = CombatController.Instance.Enemies;
        targetType = ETargetType.SingleEnemy;
        IsSelecting = true;
        IsEnemyInfo = true;
        Action = null;

        SelectTarget(GetDefaultTarget(), false);
    }

    public void StartSelection(SkillInstance action)
    {
        this.Action = action;
        targetType = action.Action.TargetType;
        IsSelecting = true;
        IsEnemyInfo = false;
        Input.Enable();

        CombatUIController.Instance.PlayerMonsterHUDsSetActive(false);
        // Pushes a menu layer owned by this selector; EndSelection removes it, and the callback
        // follows whether it is the active layer.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, false, false);

        CombatController.Instance.Aethermancer.Animator.Play(MonsterAnimator.EAnim.CombatSelectTransition);

        // Single-target types pick a starting target and preview it through SelectTarget. Group
        // types preview the whole group at once and show every member's target visuals without
        // setting CurrentTarget.
        if (targetType == ETargetType.SingleEnemy)
        {
            targets = CombatController.Instance.Enemies;
            SelectTarget(GetDefaultTarget(), false);
        }
        else if (targetType == ETargetType.SelfOrOwner)
        {
            targets = CombatController.Instance.PlayerMonsters;
            SelectTarget(CombatController.Instance.CurrentMonster, false);
        }
        else if (targetType == ETargetType.SingleAlly)
        {
            targets = CombatController.Instance.PlayerMonsters;
            // When the Aethermancer is acting, the first player monster is offered; otherwise the
            // acting monster starts selected.
            if (CombatController.Instance.CurrentMonster.IsAethermancer)
            {
                SelectTarget(CombatController.Instance.PlayerMonsters[0], false);
            }
            else
            {
                SelectTarget(CombatController.Instance.CurrentMonster, false);
            }
        }
        else if (targetType == ETargetType.AllEnemies)
        {
            // When the object is inactive, the preview and visuals are skipped, but the selection
            // state and input stay on.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            CombatController.Instance.CurrentMonster.PreviewAction(action, CombatController.Instance.TargetEnemies, true, false);
            foreach (Monster monster in CombatController.Instance.Enemies)
            {
                if (monster != null)
                {
                    monster.TargetVisuals.Show();
                }
            }
        }
        else if (targetType == ETargetType.AllAllies)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            CombatController.Instance.CurrentMonster.PreviewAction(action, CombatController.Instance.TargetPlayerMonsters, true, false);
            foreach (Monster monster in CombatController.Instance.PlayerMonsters)
            {
                if (monster != null)
                {
                    monster.TargetVisuals.Show();
                }
            }
        }
        else if (targetType == ETargetType.AllMonsters)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            CombatController.Instance.CurrentMonster.PreviewAction(action, CombatController.Instance.TargetAllMonsters, true, false);
            foreach (Monster monster in CombatController.Instance.AllMonsters)
            {
                if (monster != null)
                {
                    monster.TargetVisuals.Show();
                }
            }
        }
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        // Input follows the layer: it is enabled only while this selector's layer is the active
        // one.
        if (isActiveLayer)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    /// <summary>
    /// Picks the living non-summon target nearest the centroid of the non-summon targets, so the
    /// middle of the line-up comes first. Dead monsters still count toward the centroid. Example:
    /// non-summons at x 0, 2 and 4 give a centroid of 2, so the one at 2 wins if alive. If it is
    /// dead, both others are 2 away, and the earlier one in the list wins because a tie does not
    /// replace it.
    /// </summary>
    public Monster GetDefaultTarget()
    {
        Vector3 average = Vector3.zero;
        int count = 0;

        foreach (Monster monster in targets)
        {
            if (monster.IsSummon) { continue; }
            count++;
            average += monster.transform.position;
        }
        average = average / count;

        Monster nearestMonster = null;
        float nearestDistance = 0;
        foreach (Monster monster in targets)
        {
            if (monster.IsSummon || monster.IsDead) { continue; }
            float distance = Vector3.Distance(average, monster.transform.position);
            if (nearestMonster == null || distance < nearestDistance)
            {
                nearestMonster = monster;
                nearestDistance = distance;
            }
        }
        return nearestMonster;
    }

    public void EndSelection()
    {
        // Does not clear previews; callers do that before calling this.
        CombatUIController.Instance.PlayerMonsterHUDsSetActive(true);
        IsSelecting = false;
        CurrentTarget = null;
        Input.Disable();
        GameStateManager.Instance.RemoveStateLayer(this);
    }

    public void ClearPreviews()
    {
        // Resets HUD previews and hides target visuals on every monster on both sides, plus both
        // aether HUDs.
        foreach (Monster monster in CombatController.Instance.Enemies)
        {
            if (monster != null)
            {
                monster.EnemyMonsterHUD.ClearPreview();
                monster.TargetVisuals.Hide();
            }
        }

        foreach (Monster monster in CombatController.Instance.PlayerMonsters)
        {
            if (monster != null)
            {
                monster.PlayerMonsterHUD.ClearPreview(true);
                monster.PlayerMonsterFieldHealthBar.ClearPreview(true);
                monster.TargetVisuals.Hide();
            }
        }

        CombatUIController.Instance.EnemyAetherHUD.ClearPreview();
        CombatUIController.Instance.PlayerAetherHUD.ClearPreview();
    }

    public void OnMouseHoveredMonster(Monster monster)
    {
        // Ignored whenever input is off, as it stays in enemy-info mode, where StartEnemyInfo does
        // not enable it.
        if (!Input.Main.enabled)
        {
            return;
        }
        // Hovering only moves the target in single enemy or ally modes, and only onto a candidate.
        if (targetType == ETargetType.SingleEnemy || targetType == ETargetType.SingleAlly)
        {
            if (targets.Contains(monster))
            {
                WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate_mouse");
                SelectTarget(monster, false);
            }
        }
    }

    public void OnMouseClickedMonster(Monster monster)
    {
        if (!Input.Main.enabled)
        {
            return;
        }
        // In group modes, clicking any member of the group confirms; in SelfOrOwner only the
        // current target does.
        if (targetType == ETargetType.SingleEnemy || targetType == ETargetType.SingleAlly)
        {
            if (targets.Contains(monster))
            {
                InputConfirm();
            }
        }
        else if (targetType == ETargetType.SelfOrOwner)
        {
            if (monster == CurrentTarget)
            {
                InputConfirm();
            }
        }
        else if (targetType == ETargetType.AllEnemies)
        {
            if (CombatController.Instance.Enemies.Contains(monster))
            {
                InputConfirm();
            }
        }
        else if (targetType == ETargetType.AllAllies)
        {
            if (CombatController.Instance.PlayerMonsters.Contains(monster))
            {
                InputConfirm();
            }
        }
        else if (targetType == ETargetType.AllMonsters)
        {
            if (CombatController.Instance.AllMonsters.Contains(monster))
            {
                InputConfirm();
            }
        }
        // Marks the click consumed even when it did not confirm, so other mouse handlers skip it
        // this frame.
        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
    }

    public void SelectTarget(Monster newTarget, bool animate = true)
    {
        if (newTarget == null)
        {
            return;
        }

        // In enemy-info mode there is no preview to clear, so the previous target keeps its
        // visuals.
        if (!IsEnemyInfo)
        {
            if (CurrentTarget != null)
            {
                ClearPreviews();
            }
        }

        CurrentTarget = newTarget;

        // CurrentTarget is updated even when inactive, but the visuals and the preview are
        // skipped.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        newTarget.TargetVisuals.Show();
        // EnemyMonsterHUD can be null, in which case the call is skipped.
        newTarget.EnemyMonsterHUD?.SetHealthBarVisibility(true);

        if (!IsEnemyInfo)
        {
            CombatController.Instance.CurrentMonster.PreviewAction(Action, newTarget, true, false);
        }
    }

    private void InputNavigate(Vector2 input)
    {
        if (!IsSelecting || IsLocked)
        {
            return;
        }

        // Only single-target modes can move; other modes play the disabled sound.
        if (targetType == ETargetType.SingleAlly || targetType == ETargetType.SingleEnemy)
        {
            SelectTarget(GetNearestMonster(input));
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
        }
        else
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_disabled");
        }
    }

    private void InputConfirm()
    {
        if (!IsSelecting || IsLocked)
        {
            return;
        }

        TrySelectTarget(CurrentTarget);
    }

    private void InputCancel()
    {
        CombatController.Instance.Aethermancer.Animator.Play(MonsterAnimator.EAnim.CombatSelectCancel);

        ClearPreviews();

        if (!IsEnemyInfo)
        {
            if (CombatMenu.Instance.IsSubmenu)
            {
                CombatMenu.Instance.ReOpenSubmenu();
            }
            else
            {
                CombatMenu.Instance.ReOpen();
            }
        }

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");

        OnSelectionCancelled.Invoke();
        EndSelection();
    }

    public void CancelInput()
    {
        if (IsSelecting)
        {
            InputCancel();
        }
    }

    /// <summary>
    /// Projects positions onto the pressed axis and returns the closest living candidate on the
    /// pressed side. If none lies that way, it wraps to the farthest candidate on the other side;
    /// if there are no other candidates, the current target stays.
    /// </summary>
    private Monster GetNearestMonster(Vector2 direction)
    {
        Monster nearestMonster = null;
        float nearestDistance = 0;
        Monster wrapMonster = null;
        float wrapDistance = 0;

        foreach (Monster monster in targets)
        {
            if (monster == CurrentTarget)
            {
                continue;
            }
            if (monster.IsDead)
            {
                continue;
            }

            // Input with any x component counts as horizontal. The other coordinate is added at
            // one thousandth weight to break ties between monsters level on the main axis.
            float targetDir = direction.x != 0 ? direction.x : direction.y;
            float monsterPosition = direction.x != 0 ? monster.transform.position.x + monster.transform.position.y * 0.001f : monster.transform.position.y + monster.transform.position.x * 0.001f;
            float selectedPosition = direction.x != 0 ? CurrentTarget.transform.position.x + CurrentTarget.transform.position.y * 0.001f : CurrentTarget.transform.position.y + CurrentTarget.transform.position.x * 0.001f;

            float dirSign = monsterPosition - selectedPosition;
            // Mathf.Sign returns 1 for 0, so a candidate at the same projected spot counts as
            // lying in the positive direction. Example: from x 1 with others at 3 and -2, right
            // picks 3. Pressing right again from 3 finds nothing further right and wraps to -2,
            // the farthest on the left.
            if (Mathf.Sign(dirSign) == Mathf.Sign(targetDir))
            {
                if (nearestMonster == null || Mathf.Abs(dirSign) < nearestDistance)
                {
                    nearestMonster = monster;
                    nearestDistance = Mathf.Abs(dirSign);
                }
            }
            else
            {
                if (wrapMonster == null || Mathf.Abs(dirSign) > wrapDistance)
                {
                    wrapMonster = monster;
                    wrapDistance = Mathf.Abs(dirSign);
                }
            }
        }

        if (nearestMonster != null)
        {
            return nearestMonster;
        }
        if (wrapMonster != null)
        {
            return wrapMonster;
        }
        return CurrentTarget;
    }

    private void TrySelectTarget(Monster monster)
    {
        // A tutorial veto stops here silently, without a sound.
        if (!DynamicTutorialManager.Instance.TrySelectingAction(Action))
        {
            return;
        }

        // If the menu rejects the target, a popup shows the action's reason when there is one, and
        // selection stays open.
        if (!CombatUIController.Instance.Menu.SelectTarget(CurrentTarget))
        {
            string failReason = Action.Action.GetCantBeUsedFeedback(CombatController.Instance.CurrentMonster, CurrentTarget);
            if (failReason != string.Empty)
            {
                PopupController.Instance.Open(Loca.TEXT("Can't use on target"), failReason, null, null, true);
            }
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_disabled");
            return;
        }

        // A set CurrentTarget takes precedence; only when it is null does every member of the
        // group for the target type flash.
        if (CurrentTarget != null)
        {
            CurrentTarget.State.TurnFlash();
            CurrentTarget.TargetVisuals.Hide();
        }
        else if (targetType == ETargetType.AllAllies)
        {
            foreach (Monster target in CombatController.Instance.PlayerMonsters)
            {
                if (target != null)
                {
                    target.State.TurnFlash();
                    target.TargetVisuals.Hide();
                }
            }
        }
        else if (targetType == ETargetType.AllEnemies)
        {
            foreach (Monster target in CombatController.Instance.Enemies)
            {
                if (target != null)
                {
                    target.State.TurnFlash();
                    target.TargetVisuals.Hide();
                }
            }
        }
        else if (targetType == ETargetType.AllMonsters)
        {
            foreach (Monster target in CombatController.Instance.AllMonsters)
            {
                if (target != null)
                {
                    target.State.TurnFlash();
                    target.TargetVisuals.Hide();
                }
            }
        }

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");

        // Listeners run before the previews are cleared and selection ends. Both events then lose
        // all their listeners, so callers have to subscribe again for each selection.
        OnTargetSelected.Invoke();
        ClearPreviews();
        EndSelection();
        CombatUIController.Instance.Menu.SetUnactive();

        OnTargetSelected.RemoveAllListeners();
        OnSelectionCancelled.RemoveAllListeners();
    }

    private void OpenCombatInspector()
    {
        // The info menu gets player monsters first and enemies after, and index picks the entry it
        // opens on.
        List<Monster> allMonsters = new List<Monster>();
        allMonsters.AddRange(CombatController.Instance.PlayerMonsters);
        allMonsters.AddRange(CombatController.Instance.Enemies);

        int index = 0;
        // Reads the action's own target type rather than the selector's field. Types with no case
        // leave index at 0.
        switch (Action.Action.TargetType)
        {
            case ETargetType.SingleEnemy:
            case ETargetType.SelfOrOwner:
            case ETargetType.SingleAlly:
                index = allMonsters.IndexOf(CurrentTarget);
                break;
            case ETargetType.AllEnemies:
            case ETargetType.AllOtherEnemies:
                index = allMonsters.IndexOf(CombatController.Instance.Enemies.First());
                break;
            case ETargetType.AllAllies:
            case ETargetType.AllOtherAllies:
                index = allMonsters.IndexOf(CombatController.Instance.PlayerMonsters.First());
                break;
            case ETargetType.AllMonsters:
            case ETargetType.RandomEnemyAndAlly:
                index = 0;
                break;
            case ETargetType.EnemyAndCaster:
            case ETargetType.AllEnemiesAndCaster:
                index = allMonsters.IndexOf(Action.Action.Caster);
                break;
        }

        // IndexOf gives -1 for a monster not in the list, so this falls back to the first entry.
        if (index < 0)
        {
            index = 0;
        }

        UIController.Instance.SetMonsterInfoVisibility(true, allMonsters, ExplorationMonsterInfoMenu.EMonsterInfoState.LimitedMonsterInfo, index);
    }
}
