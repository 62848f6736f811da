/*
 * Counts debuffs that are cleansed or consumed and turns that count into damage at turn end. The
 * counter lives in CombatVariablesManager and is created at combat start, and each cleansed or
 * consumed Debuff-type buff adds one. At turn end, only an instance whose Target is its Owner
 * reads the counter. It queues one hit per opposing monster worth count divided by
 * DebuffDamageRatio, then zeroes the counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveConversionPact : PassiveEffect
{
    public int DebuffDamageRatio = 1;
    public List<EElement> Elements;


    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariablesManager.Instance.InitVariable(instance, EVariableResetType.OnCombatEnd);
    }

    public override void OnCleanseBuff(PassiveInstance instance, Buff buff)
    {
        if (buff.BuffType == EBuffType.Debuff)
        {
            CombatVariablesManager.Instance.IncreaseVariable(instance, 1);
        }
    }

    public override void OnConsumeBuff(PassiveInstance instance, Buff buff, int stacks)
    {
        if (buff.BuffType == EBuffType.Debuff)
        {
            CombatVariablesManager.Instance.IncreaseVariable(instance, 1);
        }
    }

    public override void OnTurnEnd(PassiveInstance instance)
    {
        if (instance.Target == instance.Owner)
        {
            int count = CombatVariablesManager.Instance.GetVariable(instance);
            if (count >= DebuffDamageRatio)
            {
                // Integer division drops the remainder. With a ratio of 2 and a count of 5, each
                // enemy takes 2, and the leftover debuff is lost because the counter is zeroed
                // next.
                QueueTrigger(DamageHit, instance, CombatController.Instance.GetOppositeMonsterList(instance.Owner), TriggerPrioSlowEffect, count / DebuffDamageRatio, 1, false, true);
            }

            // The counter is reset even when no hit was queued, so a count below the ratio does
            // not carry over into the next turn.
            CombatVariablesManager.Instance.SetVariable(instance, 0);
        }
    }

    private void DamageHit(Monster target, PassiveInstance instance, int param)
    {
        CombinedStat stat = new CombinedStat();
        stat.Add(instance, param, CombinedStat.EModifyType.Add);

        // The damage stat is built from this instance with param as its value, and the owner deals
        // it as an enemy hit using Elements.
        instance.Owner.HitEnemy(target, null, stat, Elements, GetComponent<Trait>(), null, 0, true);
    }
}
