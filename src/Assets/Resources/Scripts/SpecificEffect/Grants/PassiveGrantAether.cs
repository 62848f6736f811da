/*
 * Generates aether for the target, or for the owner when OverrideTargetToOwner is set. The
 * instance multiplier scales either the amount or the trigger chance, depending on
 * MultiplyAetherAmountWithMultiplier. Each point is of Aethertype, of the element passed as
 * parameter, or Wild once the pool already holds the threshold amount of Aethertype.
 */
using UnityEngine;

public class PassiveGrantAether : PassiveTriggeredEffect
{
    public int AetherAmount = 1;
    
    public float Chance = 1f;

    public bool ElementByParameter;
    [DrawIf("ElementByParameter", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public EElement Aethertype;
    [DrawIf("ElementByParameter", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public bool IncludeWildAether;

    public int GenerateWildAetherAfterThreshold;
    public bool OverrideTargetToOwner;
    public bool MultiplyAetherAmountWithMultiplier;

    protected override float GetTriggerChance(SkillInstance instance)
    {
        // Chance-based triggers are suppressed in previews, so a preview never shows a random
        // gain.
        if (Chance < 1.0f && CombatStateManager.Instance.IsPreview)
        {
            return 0.0f;
        }
        // Example: Chance 0.5 with multiplier 1.5 triggers at 0.75 when the amount is not
        // multiplied.
        return MultiplyAetherAmountWithMultiplier == false ? Chance * instance.Multiplier : Chance;
    }

    protected override float TriggerPriority => TriggerPrioAether;

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        var aether = new Aether();

        if(OverrideTargetToOwner)
        {
            target = instance.Owner;
        }

        int amount = AetherAmount;

        if (MultiplyAetherAmountWithMultiplier && instance.Multiplier != 1)
        {
            // Example: 3 aether at multiplier 1.5 gives 4.5, which becomes 4 because
            // Mathf.RoundToInt rounds halves to even.
            amount = Mathf.RoundToInt(AetherAmount * instance.Multiplier);
        }
        
        for (int i = 0; i < amount; i++)
        {
            // The threshold is checked against the pool before this aether is added, so all points
            // of one trigger resolve the same way. The check uses Aethertype even when the element
            // comes from the parameter.
            if (GenerateWildAetherAfterThreshold > 0 && CombatController.Instance.GetAether(target).Aether.Get(Aethertype) >= GenerateWildAetherAfterThreshold)
            {
                aether.Modify(EElement.Wild, 1);
            }
            else if (ElementByParameter)
            {
                aether.Modify((EElement)param, 1);
            }
            else
            {
                aether.Modify(Aethertype, 1);
            }
        }

        CombatController.Instance.GetAether(target).GenerateAether(target, aether);
    }

    /// <summary>
    /// Reports which description parameter the multiplier scales, matching the choice made in
    /// GetTriggerChance: index 2 when the chance is scaled, index 1 when the amount is.
    /// </summary>
    public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
    {
        if (parameterIndex == 2 && !MultiplyAetherAmountWithMultiplier)
        {
            return instance.Multiplier;
        }

        if (parameterIndex == 1 && MultiplyAetherAmountWithMultiplier)
        {
            return instance.Multiplier;
        }

        return 1;
    }
}
