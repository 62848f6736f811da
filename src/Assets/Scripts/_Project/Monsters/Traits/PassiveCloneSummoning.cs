/*
 * When a summon happens whose target is not the owner, at most once per round, the summoned
 * monster's essence is halved, rounded up. The owner's CloneAction is then pointed at the same
 * summon with that essence, and a trigger is queued to cast it on the owner. The cast runs as an
 * irregular action that does not count as the owner's action.
 */
using UnityEngine;

public class PassiveCloneSummoning : PassiveEffect
{
    public BaseAction CloneAction;

    public override void OnCombatStart(PassiveInstance instance)
    {
        // The counter resets on every round start, which limits cloning to once per round.
        CombatVariablesManager.Instance.InitVariable(instance, resetType: EVariableResetType.OnRoundStart);
    }

    public override void OnSummon(PassiveInstance instance, Monster target, Monster summon)
    {
        if (target == instance.Owner) return;

        if(CombatVariablesManager.Instance.GetVariable(instance) < 1 && CloneAction.GetComponent<ActionSummon>().CanUseAction(instance.Owner) &&
            CloneAction.GetComponent<ActionSummon>().CanUseActionOnTarget(instance.Owner, instance.Owner))
        {
            CloneAction.GetComponent<ActionSummon>().Summon = WorldData.Instance.GetReferenceable(summon.ID).gameObject;

            Summon s = (Summon)summon;
            // Halving rounds up: 7 essence becomes 4, and the clone receives the same 4.
            s.CurrentEssence = Mathf.CeilToInt(s.CurrentEssence / 2f);
            s.UpdateEssenceDisplay();
            CloneAction.GetComponent<ActionSummon>().overwriteEssenceAmount = s.CurrentEssence;
            QueueTrigger(SummonAttack, instance, instance.Owner, TriggerPrioExtraAction);
            CombatVariablesManager.Instance.IncreaseVariable(instance, 1);
        }
    }

    private void SummonAttack(Monster target, PassiveInstance instance, int param)
    {
        // The checks are repeated because the owner may have died, or the action may have become
        // unusable, between queuing and running.
        if (!instance.Owner.IsDead && CloneAction.GetComponent<ActionSummon>().CanUseAction(instance.Owner) &&
            CloneAction.GetComponent<ActionSummon>().CanUseActionOnTarget(instance.Owner, instance.Owner))
        {
            if(instance.Owner.State.StartIrregularAction(instance, CloneAction, instance.Owner) != null)
            {
                // This is set only when the irregular action actually started, and it marks the
                // clone cast as not counting as an action.
                instance.Owner.State.DoesntCountsAsAction = true;
                CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(instance.Owner));
            }
        }
    }
}
