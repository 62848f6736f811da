/*
 * Adds a flat DamageBonus to outgoing damage against a target that carries at least one of the
 * listed buffs. HasBuff stops at the first buff it finds, so a target with several listed buffs
 * still gets the bonus only once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveConditionalDamageBonus : PassiveEffect
{
    public int DamageBonus = 1;

    public List<GameObject> Buffs;


    public override void GetDamageBonusForTarget(BaseAction action, CombinedStat damage, PassiveInstance instance, Monster target, Referenceable source, List<EElement> elements)
    {
        if (HasBuff(target))
        {
            damage.Add(instance.Owner, instance.Source, DamageBonus, CombinedStat.EModifyType.Add);

        }
    }

    protected bool HasBuff(Monster target)
    {
        foreach (GameObject obj in Buffs)
        {
            if (target.BuffManager.GetBuff(obj.GetComponent<Buff>()) != null)
            {
                return true;
            }
        }

        return false;
    }

}
