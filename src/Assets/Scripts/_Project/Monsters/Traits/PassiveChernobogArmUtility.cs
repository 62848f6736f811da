/*
 * The owner is kept from dying while any of its stagger defines still has poise above zero. Buff,
 * debuff, healing or shielding, and summon actions are reported as blocked.
 */
using System.Linq;
using UnityEngine;

public class PassiveChernobogArmUtility : PassiveEffect
{
    public override bool PreventDeath(PassiveInstance instance)
    {
        if (instance.Owner.SkillManager.StaggerDefines.Any(stagger => stagger.CurrentPoise > 0))
        {
            return true;
        }
        return false;
    }

    public override bool BlocksActionEffect(PassiveInstance instance, BaseAction action)
    {
        return action.IsActionSubType(EActionSubType.BuffAction) || action.IsActionSubType(EActionSubType.DebuffAction)
        || action.IsActionSubType(EActionSubType.HealingOrShieldingAction) || action.IsActionSubType(EActionSubType.SummonAction);
    }
}
