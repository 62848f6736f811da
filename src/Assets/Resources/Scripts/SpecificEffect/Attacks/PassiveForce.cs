/*
 * Turns stacks of the holding buff into critical hits. When an action starts, the current stack
 * count is copied into the "ForceStacks" combat variable. Each critical check during that action
 * then spends one point from the variable and removes one real buff stack.
 */
using UnityEngine;

public class PassiveForce : PassiveEffect
{
    public override void OnActionStarted(PassiveInstance instance, BaseAction action)
    {
        CombatVariablesManager.Instance.SetVariable(instance.Target, "ForceStacks", ((BuffInstance)instance).Stacks);
    }

    public override bool IsHitCritical(PassiveInstance instance, BaseAction action, Monster target, Referenceable source)
    {
        // With perfect edge, this effect can make a target's hit critical only while that target's
        // hit counter is still 0.
        if (instance.Target.Stats.HasPerfectEdge && target.GetHitCounter > 0)
            return false;

        // With no action, the ForceStacks budget is skipped and only the buff's own stacks are
        // checked.
        if (action != null)
        {
            var forceStacks = CombatVariablesManager.Instance.GetVariable(instance.Target, "ForceStacks");
            if (forceStacks > 0)
            {
                CombatVariablesManager.Instance.SetVariable(instance.Target, "ForceStacks", forceStacks - 1);
            }
            else
            {
                return false;
            }
        }
        
        // A stack is removed and the skill manager is notified only when the crit is granted.
        if (instance.Stacks > 0)
        {
            instance.Target.BuffManager.RemoveBuff(((BuffInstance)instance).Buff, 1, true);
            instance.Target.SkillManager.OnTriggerForce(action, target);
            return true;
        }
        return false;
    }
    
    public override bool IsCritEnabler()
    {
        return true;
    }
}
