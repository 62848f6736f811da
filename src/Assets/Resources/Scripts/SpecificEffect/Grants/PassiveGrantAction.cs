/*
 * Runs as a triggered effect at extra-action priority: it makes the target start the configured
 * Action as an irregular action, then adds a trigger that waits for that action to finish. The
 * action's target is derived from the action's target type and the owner.
 */
using UnityEngine;

public class PassiveGrantAction : PassiveTriggeredEffect
{
    public BaseAction Action;
    protected override float TriggerPriority => TriggerPrioExtraAction;
    

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        // Skipped if the owner is dead or was staggered this turn.
        return !instance.Owner.IsDead && !instance.Owner.Turn.WasStaggered;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        target.State.StartIrregularAction(instance, Action, GetActionTarget(instance));
        CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(target));
    }

    protected ITargetable GetActionTarget(PassiveInstance instance)
    {
        // When the owner is a summon, self-targeting actions are redirected to the monster that
        // summoned it.
        if (Action.TargetType == ETargetType.SelfOrOwner)
        {
            if (!instance.Owner.IsSummon)
            {
                return instance.Owner;
            }
            else
            {
                return ((Summon) instance.Owner).SummonOwner;
            }
        }

        if (Action.TargetType == ETargetType.AllAllies)
        {
            return CombatController.Instance.GetAlliedMonsterList(instance.Owner);
        }

        if (Action.TargetType == ETargetType.AllMonsters)
        {
            return CombatController.Instance.TargetAllMonsters;
        }

        if (Action.TargetType == ETargetType.AllEnemies)
        {
            return CombatController.Instance.GetOppositeMonsterList(instance.Owner);
        }

        // Any other target type, such as single-enemy, yields null here.
        return null;
    }
}
