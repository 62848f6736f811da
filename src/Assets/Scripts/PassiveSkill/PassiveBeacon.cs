/*
 * When the holder consumes its ApplyBuff, queues an effect that takes one ConsumeBuff stack from a
 * random opposing monster carrying it and gives the target one ApplyBuff stack. CanApplyEffect
 * lets the trigger proceed only if some opponent of the owner carries ConsumeBuff.
 */
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class PassiveBeacon : PassiveEffect
{
    public GameObject ApplyBuff;
    public GameObject ConsumeBuff;

    public override void OnConsumeBuff(PassiveInstance instance, Buff buff, int stacks)
    {
        // Compared by GameObject because ApplyBuff is stored as a GameObject, not a Buff.
        if (buff.gameObject == ApplyBuff)
        {
            QueueTrigger(TriggerEffect, instance, instance.Target, TriggerPrioBuff);
        }
    }

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        foreach (var otherMonster in CombatController.Instance.GetOppositeMonsters(instance.Owner))
        {
            if (otherMonster.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) > 0)
            {
                return true;
            }
        }

        return false;
    }

    public void TriggerEffect(Monster target, PassiveInstance instance, int param)
    {
        // Nothing happens in preview, so the random pick and buff transfer are never shown ahead.
        if (IsPreview())
        {
            return;
        }
        
        var applyTarget = Utils.DetermineRandom(CombatController.Instance.GetOppositeMonsters(instance.Owner),
            (monster) => monster.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) > 0);
        
        if (applyTarget != null)
        {
            if (applyTarget.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) > 0)
            {
                applyTarget.BuffManager.RemoveBuff(ConsumeBuff.GetComponent<Buff>(), 1);
                target.BuffManager.AddBuff(ApplyBuff.GetComponent<Buff>(), instance.Owner, instance.Source, 1);
            }
        }
    }
}
