/*
 * An additional hit that costs aether. Matching actions report ConsumedAetherAmount of AetherType
 * as extra cost, and each applied hit consumes that amount from the owner's pool before dealing
 * damage.
 */
using UnityEngine;

public class PassiveGrantAdditionalHitForAether : PassiveGrantAdditionalHit
{
    public EElement AetherType = EElement.Any;
    public int ConsumedAetherAmount = 1;
    public override Aether AdditionalAetherCosts(BaseAction action)
    {
        // Non-matching actions add no cost, which is signalled by null.
        if (action.IsActionType(ActionType, ActionSubType, ElementType, DedicationType))
        {
            Aether aether = new Aether();
            aether.Modify(AetherType, ConsumedAetherAmount);
            return aether;
        }

        return null;
    }
    
    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        var action = CombatStateManager.Instance.CurrentAction;
        // Consumption happens before the base hit, and it repeats for every applied hit.
        Aether aetherToConsume = instance.Owner.SkillManager.GetAetherToConsume(new Aether(AetherType, ConsumedAetherAmount));
        CombatController.Instance.GetAether(instance.Owner).ConsumeAether(aetherToConsume, instance.Owner);
        base.ApplyEffect(target, instance, param);
    }
}
