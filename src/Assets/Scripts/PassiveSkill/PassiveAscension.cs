/*
 * Forces critical hits while the target holds at least BuffCount divided by the multiplier buffs,
 * rounded; with 3 and multiplier 1.5, two buffs suffice. Also reports itself as a crit enabler.
 */
using UnityEngine;

public class PassiveAscension : PassiveEffect
{
    public float BuffCount = 3f;
    public float ForceCriticalIncrease = 1f;

    public override void OnCalculateStats(PassiveInstance instance)
    {
        base.OnCalculateStats(instance);
        
        if (instance.Target.BuffManager.TotalBuffCount >= Mathf.RoundToInt(BuffCount / instance.Multiplier))
        {
            instance.Target.Stats.ForceCritical.Add(instance, 1);
        }
    }

    public override bool IsCritEnabler()
    {
        return true;
    }
}
