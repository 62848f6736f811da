/*
 * Banks the healing the owner receives and, at the end of a turn whose target is the owner, turns
 * every full HealDamageRatio of it into one point of damage dealt to each opposing monster. The
 * bank is then cleared. Any remainder below the ratio is lost.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveBloodPact : PassiveEffect
{
    public int HealDamageRatio = 6;
    public List<EElement> Elements;

    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariablesManager.Instance.InitVariable(instance);
    }

    public override void OnGetHealed(PassiveInstance instance, CombinedStat healAmount)
    {
        CombatVariablesManager.Instance.IncreaseVariable(instance, healAmount.ValueInt);
    }

    public override void OnTurnEnd(PassiveInstance instance)
    {
        if (instance.Target == instance.Owner)
        {
            int stat = CombatVariablesManager.Instance.GetVariable(instance);

            if (stat >= HealDamageRatio)
            {
                // Each hit's damage is the bank divided by the ratio using integer division. With
                // a bank of 14 and a ratio of 6, each enemy takes 2 damage and the leftover 2 is
                // discarded when the bank is zeroed below.
                QueueTrigger(DamageHit, instance, CombatController.Instance.GetOppositeMonsterList(instance.Owner),
                    TriggerPrioSlowEffect, stat / HealDamageRatio);
            }
            CombatVariablesManager.Instance.SetVariable(instance, 0);
        }
    }

    private void DamageHit(Monster target, PassiveInstance instance, int param)
    {
        CombinedStat damage = new CombinedStat();
        damage.Add(instance, param);

        instance.Owner.HitEnemy(target, null, damage, Elements, GetComponent<Trait>(), instance);
    }
}
