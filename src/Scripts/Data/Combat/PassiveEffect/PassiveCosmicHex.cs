/*
 * When the owner staggers an enemy that carries Buff, a trigger is queued to turn those stacks
 * into the same number of Wild aether for the owner and remove them from the enemy. When the
 * trigger fires, the stacks are read again and the smaller count is used, so stacks lost in the
 * meantime are not paid out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveCosmicHex : PassiveEffect
{
    public GameObject Buff;


    public override void OnStaggerEnemy(PassiveInstance instance, Monster enemy, List<EElement> elements)
    {
        int stacks = enemy.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>());
        if (stacks > 0)
        {
            CombatTimeline.Instance.AddCombatTrigger(ApplyEffect, instance.Owner, enemy, stacks, 1, 0);
        }
    }

    private void ApplyEffect(Monster owner, Monster enemy, float buffStacks)
    {
        int stacks = Mathf.Min((int)buffStacks, enemy.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()));
        CombatController.Instance.GetAether(owner).GenerateAether(owner, new Aether(EElement.Wild, stacks), 0f);
        enemy.BuffManager.RemoveBuff(Buff.GetComponent<Buff>(), stacks, true);
    }
}
