/*
 * Raises damage-over-time ticks from the configured Buff by DamageIncrease, and ticks from other
 * buffs are left unchanged. The buff is matched by comparing Buff component references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveDotDamageIncrease : PassiveEffect
{
    public int DamageIncrease;
    public GameObject Buff;


    public override void OnDotDamage(PassiveInstance instance, Buff buff, CombinedStat damage, Monster triggeringMonster, List<EElement> elements)
    {
        if (this.Buff.GetComponent<Buff>() == buff)
        {
            damage.Add(instance.Owner, instance.Source, DamageIncrease);
        }
    }
}
