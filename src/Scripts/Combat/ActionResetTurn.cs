/*
 * Gives a monster its turn back. Targeting is refused while the monster is still in the timeline's
 * turn order or cannot reactivate. Outside previews, the queued entry reactivates the monster,
 * then sets whether the main turn and the free action become available again.
 */
using UnityEngine;

public class ActionResetTurn : ActionModifier
{
    public bool  ResetTurn;
    public bool  ResetFreeAction;

    [Space]
    public float ApplyDelay = 0;
    
    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;

    /// <summary>
    /// Both conditions must pass; a target still in TurnOrder has not finished its turn yet.
    /// </summary>
    public override bool CanUseActionOnTarget(Monster caster, Monster target)
    {
        if (CombatController.Instance.Timeline.TurnOrder.Contains(target)
            || !target.State.CanReactivateTurn)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Checks in the same order as CanUseActionOnTarget, so the turn-order message wins when both
    /// checks fail.
    /// </summary>
    public override string GetCantUseFeedback(Monster caster, Monster target)
    {
        if (CombatController.Instance.Timeline.TurnOrder.Contains(target))
        {
            return Loca.TEXT("Target Monster didn't finish the turn yet.");
        }

        return Loca.TEXT("Every Monster can only get one extra turn per round");
    }

    public override void StartAction()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddResetTurnToQueue, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddResetTurnToQueue, action.Target, ApplyDelay);
    }

    public void AddResetTurnToQueue(Monster target, float delay)
    {
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ResetMonsterTurn), target, actionQueueTime);
    }

    void ResetMonsterTurn(BaseAction action, Monster target)
    {        
        // A preview simulation must not change turn state.
        if (CombatStateManager.Instance.IsPreview)
        {
            return;
        }
        
        target.State.ReactivateTurn();

        // These are set after ReactivateTurn so they decide the final flags. For example,
        // ResetTurn true and ResetFreeAction false leave FinishedTurn false and UsedFreeAction
        // true, which gives back only the main turn.
        target.Turn.FinishedTurn = !ResetTurn;
        target.State.UsedFreeAction = !ResetFreeAction;
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        return string.Empty;
    }
}
