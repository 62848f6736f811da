/*
 * Strengthens damage ticks from DotDebuff on the target by one per full DamageBonusPerStacks
 * stacks of DamageBonusDebuff. Whenever any bonus-debuff stacks are present, the tick's element
 * becomes Wild.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveFearToxin : PassiveEffect
{
    public int DamageBonusPerStacks = 3;
    public GameObject DotDebuff;
    public GameObject DamageBonusDebuff;
    
    public override void OnDotDamageHit(PassiveInstance instance, Buff buff, CombinedStat damage, Monster triggerMonster, List<EElement> elements)
    {
        if (buff.gameObject == DotDebuff)
        {
            var damageBonusDebuffStacks = instance.Target.BuffManager.GetBuffStacks(DamageBonusDebuff.GetComponent<Buff>());
            if (damageBonusDebuffStacks >= DamageBonusPerStacks)
            {
                // Integer division: 7 stacks at 3 per bonus add 2, and fewer than 3 stacks add
                // nothing.
                damage.Add(instance, damageBonusDebuffStacks / DamageBonusPerStacks, CombinedStat.EModifyType.Add, EVariableResetType.Never);
            }

            // Even 1 or 2 stacks convert the element while adding no damage.
            if (damageBonusDebuffStacks > 0)
            {
                elements.Clear();
                elements.Add(EElement.Wild);
            }
        }
    }
}
