/*
 * Adds corruption to targets that are not Aethermancers when the triggered effect fires. The
 * instance multiplier scales either the amount or the chance, chosen by
 * MultiplyAmountWithMultiplier, and GetParameterMultiplier reports that same choice for parameter
 * indexes 1 and 2.
 */
using UnityEngine;

public class PassiveApplyCorruption : PassiveTriggeredEffect
{
    public bool MultiplyAmountWithMultiplier;
    
    public int CorruptionAmount = 1;
    public float CorruptionChance = 1;

    protected override float TriggerPriority => TriggerPrioSlowEffect;

    protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param)
    {
        return !target.IsAethermancer;
    }

    protected override float GetTriggerChance(SkillInstance instance)
    {
        // In preview an uncertain chance counts as zero, so previews show only certain corruption.
        if (CorruptionChance < 1 && CombatStateManager.Instance.IsPreview)
        {
            return 0;
        }
        
        return MultiplyAmountWithMultiplier ? CorruptionChance : CorruptionChance * instance.Multiplier;
    }

    public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
    {
        if (parameterIndex == 2 && !MultiplyAmountWithMultiplier)
        {
            return instance.Multiplier;
        }
        if (parameterIndex == 1 && MultiplyAmountWithMultiplier)
        {
            return instance.Multiplier;
        }
        return 1;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        // Amount 2 with multiplier 1.5 gives 3 after rounding.
        var corruption = MultiplyAmountWithMultiplier ? Mathf.RoundToInt(CorruptionAmount * instance.Multiplier) : CorruptionAmount;
        target.ModifyCorruption(corruption);
    }
}
