/*
 * A triggered passive that generates AetherAmount aether of any element for each target that is
 * not an aethermancer, crediting the owner. The skill multiplier scales the trigger chance unless
 * MultiplyAetherAmountWithMultiplier is set, and GetParameterMultiplier reports the multiplier on
 * parameter index 2 or 1 to match.
 */
using UnityEngine;

public class PassiveTriggerAetherGeneration : PassiveTriggeredEffect
{
    public bool MultiplyAetherAmountWithMultiplier = false;

    public float Chance = 1f;
    public int AetherAmount = 1;

    protected override float GetTriggerChance(SkillInstance instance)
    {
        // Uncertain chances return zero during preview, so a preview only counts guaranteed
        // triggers.
        if (Chance < 1f && CombatStateManager.Instance.IsPreview)
            return 0f;

        if (!MultiplyAetherAmountWithMultiplier)
        {
            // For example, a Chance of 0.5 with multiplier 2 returns 1.0.
            return Chance * instance.Multiplier;
        }
        else
        {
            return Chance;
        }
    }

    protected override float TriggerPriority { get { return TriggerPrioAether; } }
    protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param)
    {
        return !target.IsAethermancer;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {

        // The amount is not multiplied here, whatever the flag.
        CombatController.Instance.GetAether(target).GenerateAether(target, new Aether(EElement.Any, AetherAmount), 0f, instance.Owner);

    }

    public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
    {
        if (parameterIndex == 2 && !MultiplyAetherAmountWithMultiplier)
        {
            return instance.Multiplier;
        }
        else if (parameterIndex == 1 && MultiplyAetherAmountWithMultiplier)
        {
            return instance.Multiplier;
        }

        return 1;
    }
}
