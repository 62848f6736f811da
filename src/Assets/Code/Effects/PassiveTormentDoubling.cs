/*
 * Doubles the stacks of each debuff an action applies to a monster on the other side from this
 * passive's target. The first time a debuff name is seen within an action, the undoubled stacks
 * are also added to the passive's target.
 */
using UnityEngine;

public class PassiveTormentDoubling : PassiveEffect
{
    public override void OnApplyBuffEarly(PassiveInstance instance, Monster target, Buff buff, ref int stacks, Referenceable source)
    {
        if(buff.BuffType==EBuffType.Debuff && target.BelongsToPlayer!=instance.Target.BelongsToPlayer &&
			source is BaseAction)
        {
            if (CombatVariablesManager.Instance.GetVariable(instance, buff.GetName()) == 0)
            {
                // The flag resets at action end. For example, 3 stacks give the passive's target 3
                // once per action, and the enemy 6.
                CombatVariablesManager.Instance.SetVariable(instance, buff.GetName(), 1).ResetType = EVariableResetType.OnActionEnd;
                instance.Target.BuffManager.AddBuff(buff, instance.Owner, instance.Source, stacks);
            }
            stacks = stacks * 2;
        }
    }
}
