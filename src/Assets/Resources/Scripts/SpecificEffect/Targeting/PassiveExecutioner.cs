/*
 * Makes a hit critical when the target's health percent is below HealthThreshold times the
 * instance multiplier. This applies to damage actions, and to heal actions when the caster has
 * critical heals.
 */
using UnityEngine;

public class PassiveExecutioner : PassiveEffect
{
    public float HealthThreshold = 0.3f;
    
    public override bool IsHitCritical(PassiveInstance instance, BaseAction action, Monster target, Referenceable source)
    {
        if (action == null)
            return false;
        
        // Example: a threshold of 0.3 with multiplier 1.5 makes hits critical below 45% health.
        return (action.GetComponent<ActionDamage>() || (action.Caster.Stats.HasCriticalHeals && action.GetComponent<ActionHeal>())) && target.Stats.HealthPercent < HealthThreshold * instance.Multiplier;
    }

    public override bool IsCritEnabler()
    {
        return true;
    }
}
