/*
 * Raises a stat on the passive's target while it carries Buff, applied whenever stats are
 * calculated. With GetsIncreasedPerStackOfBuff the bonus scales with stacks, so 3 stacks and
 * StatIncrease 2 add 6; otherwise a flat StatIncrease is added, credited to the owner and source.
 */
using UnityEngine;

public class PassiveAddAdditionalEffectToBuff : PassiveEffect
{
    public Buff Buff;
    
    [Header("Increase Stat")]
    public bool IncreaseStat = false;
    [DrawIf("IncreaseStat", true, DrawIfAttribute.DisablingType.DontDraw)]
    public EStat StatToIncrease;
    [DrawIf("IncreaseStat", true, DrawIfAttribute.DisablingType.DontDraw)]
    public int StatIncrease = 1;
    [DrawIf("IncreaseStat", true, DrawIfAttribute.DisablingType.DontDraw)]
    public bool GetsIncreasedPerStackOfBuff = true;
    
    public override void OnCalculateStats(PassiveInstance instance)
    {
        if (IncreaseStat)
        {
            // No stacks of Buff means no bonus in either mode.
            if (instance.Target.BuffManager.GetBuffStacks(Buff) > 0)
            {
                if (GetsIncreasedPerStackOfBuff)
                {
                    instance.Target.Stats.GetStat(StatToIncrease).Add(instance, instance.Target.BuffManager.GetBuffStacks(Buff) * StatIncrease, CombinedStat.EModifyType.Add, EVariableResetType.Never);
                }
                else
                {
                    instance.Target.Stats.GetStat(StatToIncrease).Add(instance.Owner, instance.Source, StatIncrease, CombinedStat.EModifyType.Add, EVariableResetType.Never);
                }
            }
        }
    }
}
