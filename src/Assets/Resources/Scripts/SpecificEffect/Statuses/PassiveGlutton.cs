/*
 * After a damaging action by the owner or its summon, if the owner holds RegenerationBuff, two
 * triggers are queued. The first runs the regeneration buff's effect to heal the owner; the second
 * hits the action's target for the healed amount. The value is passed through per-instance combat
 * variables: ApplyHealEffect sets a flag, OnGetHealed stores the next heal while the flag is set
 * and then clears it, and GluttonHit reads the stored value. The hit therefore uses whatever value
 * was last stored, so it depends on the heal trigger resolving first.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveGlutton : PassiveEffect
{
    public GameObject RegenerationBuff;
    public float GluttonHealtPercent;
    public List<EElement> DamageElements;

    private const string healTriggerIdentifier = "TRIGGEREDHEAL";
    private const string healValueIdentifier = "VALUEHEAL";

    public override void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
    {
        if (action.IsActionSubType(EActionSubType.DamagingAction))
        {
            TriggerTrait(instance, action);
        }
    }

    public override void OnSummonActionEffectsCompleted(PassiveInstance instance, Monster summon, BaseAction action)
    {
        if (action.IsActionSubType(EActionSubType.DamagingAction))
        {
            TriggerTrait(instance, action);
        }
    }

    private void TriggerTrait(PassiveInstance instance, BaseAction action)
    {
        // Without the regeneration buff, nothing is queued.
        if (instance.Owner.BuffManager.GetBuff(RegenerationBuff.GetComponent<Buff>()) == null)
        {
            return;
        }
        
        QueueTrigger(ApplyHealEffect, instance, instance.Owner, TriggerPrioDamageGluttonHeal);
        QueueTrigger(GluttonHit, instance, action.GetTargetMonster(true), TriggerPrioDamageGluttonDamage);
    }

    private void ApplyHealEffect(Monster target, PassiveInstance instance, int param)
    {
        CombatVariablesManager.Instance.SetVariable(instance, healTriggerIdentifier, 1);
        instance.Owner.SkillManager.TriggerBuffEffect(RegenerationBuff, instance);
    }
    
    public override void OnGetHealed(PassiveInstance instance, CombinedStat healAmount)
    {
        // The ID check limits the capture to this trait, and the flag limits it to the heal
        // triggered here rather than to any other heal.
        if (instance.Trait.ID == gameObject.GetComponent<Trait>().ID &&
            CombatVariablesManager.Instance.GetVariable(instance, healTriggerIdentifier) > 0)
        { 
            CombatVariablesManager.Instance.SetVariable(instance, healTriggerIdentifier, 0);
            CombatVariablesManager.Instance.SetVariable(instance, healValueIdentifier, healAmount.ValueInt);
        }
    }

    private void GluttonHit(Monster target, PassiveInstance instance, int param)
    {
        var healValue = CombatVariablesManager.Instance.GetVariable(instance, healValueIdentifier);
        // Deals the stored heal as DamageElements damage with no action attached; for example, a
        // heal of 12 becomes a 12-damage hit.
        instance.Owner.HitEnemy(target, null, new CombinedStat(instance, healValue), DamageElements, instance.Source, null);
    }
}
