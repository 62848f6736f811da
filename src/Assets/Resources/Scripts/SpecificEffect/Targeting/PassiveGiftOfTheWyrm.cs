/*
 * Moves Buff between the action caster and its allies after an action's effects complete. A
 * non-damaging action gives the caster one stack, counted as temporary. A damaging action removes
 * the caster's stacks and gives that count, plus the caster's temporary count, to every ally other
 * than the caster. Both paths run as queued triggers aimed at the caster and read the current
 * action again when they resolve.
 */
using UnityEngine;

public class PassiveGiftOfTheWyrm : PassiveEffect
{
    public override GameObject AppliedBuff => Buff.gameObject;

    public Buff Buff;
    
    public override void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
    {
        if (action.IsActionSubType(EActionSubType.NonDamagingAction, instance.Owner))
        {
            QueueTrigger(TriggerEffectNonDamageAction, instance, action.Caster, TriggerPrioBuff);
        } 
        
        if (action.IsActionSubType(EActionSubType.DamagingAction, instance.Owner))
        {
            // The parameter 1 marks the damaging path, so CanApplyEffect can require the caster to
            // hold stacks.
            QueueTrigger(TriggerEffectDamageAction, instance, action.Caster, TriggerPrioBuff, 1);
        } 
        
    }

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        // Non-damaging triggers always apply, while damaging ones need at least one stack on the
        // caster.
        return param != 1 || CombatStateManager.Instance.CurrentAction.Caster.BuffManager.GetBuffStacks(Buff) > 0;
    }

    private void TriggerEffectDamageAction(Monster target, PassiveInstance instance, int parameter)
    {
        var action = CombatStateManager.Instance.CurrentAction;
        // Both counts are read before the caster's stacks are removed, because they are needed
        // afterwards.
        var buffStacks = action.Caster.BuffManager.GetBuffStacks(Buff);
        var temporaryStacks = action.Caster.BuffManager.GetBuff(Buff).TemporaryStacks;
        
        action.Caster.BuffManager.RemoveBuff(Buff, -1, true);
        
        foreach (var ally in CombatController.Instance.GetAlliedMonsters(action.Caster))
        {
            if (ally != action.Caster)
            {
                // Each ally receives the full count; for example, 4 stacks on the caster with two
                // other allies gives each of them 4.
                ally.BuffManager.AddBuff(Buff, action.Caster, instance.Source, buffStacks);
                var buffInstance = ally.BuffManager.GetBuff(Buff);
                if (buffInstance != null)
                {
                    buffInstance.TemporaryStacks += temporaryStacks;
                }
            }
        }
    }
    
    private void TriggerEffectNonDamageAction(Monster target, PassiveInstance instance, int parameter)
    {
        var action = CombatStateManager.Instance.CurrentAction;
        // The trigger's target is the caster, so the buff instance read below is the one that was
        // just added to.
        action.Caster.BuffManager.AddBuff(Buff, action.Caster, instance.Source);
        
        var buffInstance = target.BuffManager.GetBuff(Buff);
        buffInstance.TemporaryStacks += 1;
    }
}
