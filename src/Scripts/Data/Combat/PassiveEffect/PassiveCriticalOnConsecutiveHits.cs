/*
 * Makes every Nth hit critical, where N is OnHitCountMassAction for mass actions and OnHitCount
 * otherwise. Damage uses the target's hit counter. Heals use the heal action's counter and also
 * need the caster's HasCriticalHeals flag.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveCriticalOnConsecutiveHits : PassiveEffect
{
    public int OnHitCount = 3;
    public int OnHitCountMassAction = 2;


    public override bool IsHitCritical(PassiveInstance instance, BaseAction action, Monster target, Referenceable source)
    {
        if (action == null)
        {
            return false;
        }

        ActionDamage actionDamage = action.GetComponent<ActionDamage>();
        ActionHeal actionHeal = action.GetComponent<ActionHeal>();
        int onHitCount = action.IsMassAction ? OnHitCountMassAction : OnHitCount;
        if (actionDamage != null)
        {
            // The +1 counts the hit being resolved. With N = 3, counters of 2, 5 and 8 give crits.
            return ((target.GetHitCounter + 1) % onHitCount) == 0;
        }
        else if(actionHeal != null)
        {
            return action.Caster.Stats.HasCriticalHeals && ((actionHeal.HealCounter + 1) % onHitCount) == 0;
        }

        return false;
    }

    public override bool IsCritEnabler()
    {
        return true;
    }
}
