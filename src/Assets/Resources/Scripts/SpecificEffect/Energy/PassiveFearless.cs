/*
 * Grants one dodge and a retaliation counterattack while the target holds at least
 * ForceStacksNeededForDodge stacks of ForceBuff. A per-instance "dodged" combat variable blocks
 * further dodges until the queued retaliate attack runs and resets it. The retaliation is queued
 * as a timeline trigger. If the owner dies while that trigger is pending, a new trigger is queued
 * for the same target at pre-death priority.
 */
using UnityEngine;

public class PassiveFearless : PassiveEffect
{
    public BaseAction RetaliateAttack;
    public Buff ForceBuff;
    public int ForceStacksNeededForDodge = 2;
    
    public override bool OnTryDodging(PassiveInstance instance, BaseAction action, CombinedStat damage)
    {
        // A nonzero value means a dodge was already granted and no retaliate attack has run since.
        var variable = CombatVariablesManager.Instance.GetVariable(instance, "dodged");
     
        if (variable > 0)
            return false;

        if (instance.Target.BuffManager.GetBuffStacks(ForceBuff) >= ForceStacksNeededForDodge)
        {
            CombatVariablesManager.Instance.SetVariable(instance, "dodged", 1);
            return true;
        }
            
        return false;
    }
    
    public override void OnRetaliate(PassiveInstance instance, BaseAction action, Monster attacker)
    {
        if (IsPreview())
            return;

        // Attacks cast by summons never provoke a retaliation.
        if (action != null && action.Caster.IsSummon)
            return;
        
        if (instance.Target.BuffManager.GetBuffStacks(ForceBuff) < ForceStacksNeededForDodge)
            return;
        
        // Only one retaliate trigger per instance may be pending at a time.
        if (CombatTimeline.Instance.HasRetaliateTrigger(instance, ExecuteRetaliateAttack))
            return;
        
        // A hit that comes from a retaliate action is not answered, so two monsters cannot keep
        // retaliating against each other.
        if(action != null && action.Caster.State.IsRetaliateAction)
            return;
        
        TriggerRetaliate(instance, attacker);
    }

    public override void OnAllyDeath(PassiveInstance instance, Monster ally)
    {
        // Reacts only to the owner's own death.
        if (instance.Owner != ally)
            return;

        var retaliateTrigger = CombatTimeline.Instance.GetRetaliateTrigger(instance, ExecuteRetaliateAttack);
        if (retaliateTrigger == null)
            return;
        
        // The pending trigger's target is reused as the monster to strike.
        TriggerRetaliate(instance, retaliateTrigger.Target as Monster, true);
    }

    private void TriggerRetaliate(PassiveInstance instance, Monster attacker, bool doOnDeath = false)
    {
        var retaliateTrigger = QueueTrigger(ExecuteRetaliateAttack, instance, attacker, 
            doOnDeath ? TriggerPrioPreDeath : TriggerPrioRetaliate, 0);
        StartRetaliateVFX(instance, retaliateTrigger);
    }
    
    private void ExecuteRetaliateAttack(Monster target, PassiveInstance instance, int param)
    {
        // Starts the retaliate action outside the normal turn order and adds a wait-finish trigger
        // for it. The dodge flag is reset whether or not the action started.
        var action = instance.Owner.State.StartIrregularAction(instance, RetaliateAttack.GetComponent<BaseAction>(), target);
        CombatVariablesManager.Instance.SetVariable(instance, "dodged", 0);
        if (action != null)
        {
            instance.Owner.State.IsRetaliateAction = true;
            CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(instance.Owner));
            global::VFX.Play(Prefabs.Instance.VFXRetaliate, instance.Owner);
        }
    }
}
