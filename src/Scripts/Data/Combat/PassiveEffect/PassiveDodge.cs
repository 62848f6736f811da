/*
 * Lets the target dodge alternate hits of an enemy damaging action, then removes one stack of its
 * buff. When an enemy damaging action that targets it starts, the instance variable is set to 1
 * with an action-end reset. While the variable is 1, OnTryDodging dodges hits where the target's
 * hit counter is odd. When that action finishes, one stack of the buff is removed. All of this is
 * skipped while the target's Haste variable is above zero.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveDodge : PassiveEffect
{
    public override void OnEnemyActionStarted(PassiveInstance instance, BaseAction action)
    {
        if (CombatVariablesManager.Instance.GetVariable(instance.Target, "Haste") > 0)
        {
            return;
        }

        if (action.GetComponent<ActionDamage>() != null && action.IsTargetingMonster(instance.Target))
        {
            CombatVariablesManager.Instance.SetVariable(instance, 1).ResetType = EVariableResetType.OnActionEnd;
        }
    }

    public override bool OnTryDodging(PassiveInstance instance, BaseAction action, CombinedStat damage)
    {
        if (CombatVariablesManager.Instance.GetVariable(instance.Target, "Haste") > 0)
        {
            return false;
        }

        if (CombatVariablesManager.Instance.GetVariable(instance) == 0)
        {
            return false;
        }

        // An odd counter means every second hit is dodged: counters 1 and 3 dodge, while 0 and 2
        // do not.
        if (instance.Target.GetHitCounter % 2 == 1)
        {
            (instance as BuffInstance).GetMainSource().Worthiness.DamagePrevented += damage.Value;
            // The miss sound plays only outside previews, while the credit above is recorded in
            // both cases.
            if(!CombatStateManager.Instance.IsPreview)
            {
                AkSoundEngine.PostEvent("Play_sfx_cmbt_fb_miss", instance.Target.gameObject);
            }
            return true;
        }

        return false;
    }

    public override void OnEnemyActionFinished(PassiveInstance instance, BaseAction action)
    {
        if (CombatVariablesManager.Instance.GetVariable(instance.Target, "Haste") > 0)
        {
            return;
        }

        // The variable check limits stack removal to actions that set it when they started.
        if (action.GetComponent<ActionDamage>() != null && action.IsTargetingMonster(instance.Target) && CombatVariablesManager.Instance.GetVariable(instance) == 1)
        {
            instance.Target.BuffManager.RemoveBuff(instance.Buff, 1, true);
        }
    }
}
