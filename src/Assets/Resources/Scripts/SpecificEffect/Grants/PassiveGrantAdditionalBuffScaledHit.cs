/*
 * An additional hit whose damage is the stack count of each listed buff times Damage, summed over
 * the buffs. Stacks are read either on the hit target or on every ally of the owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveGrantAdditionalBuffScaledHit : PassiveGrantAdditionalHit
{
    [Header("Grant Additional Buff Scaled Hit")]
    public bool CheckOnEveryPartyMember;
    public List<GameObject> Buffs;
    protected override float TriggerPriority => TriggerPrioBuffScaledDamage;

    protected override float GetFinalDamage(PassiveInstance instance, Monster target)
    {
        var finalDamage = 0f;
        foreach (var buff in Buffs)
        {
            if (!CheckOnEveryPartyMember)
            {
                // Example: Damage 2 with 3 and 1 stacks of two listed buffs gives 8.
                finalDamage += target.BuffManager.GetBuffStacks(buff.GetComponent<Buff>()) * Damage;
            }
            else
            {
                foreach (var ally in CombatController.Instance.GetAlliedMonsters(instance.Owner))
                {
                    finalDamage += ally.BuffManager.GetBuffStacks(buff.GetComponent<Buff>()) * Damage;
                }
            }
        }
        // The sum is truncated toward zero, so Damage 0.5 with 3 stacks yields 1.
        return (int)finalDamage;
    }
}
