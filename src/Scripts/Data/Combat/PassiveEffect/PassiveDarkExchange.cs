/*
 * When the owner lands a hit whose elements include Wild, a trigger is queued that moves up to
 * DebuffTransferred random debuffs from the owner onto the hit target, one stack each.
 * CanApplyEffect lets the trigger run only while the owner still has debuffs, and previews skip
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveDarkExchange : PassiveEffect
{
    public int DebuffTransferred = 3;


    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        return instance.Owner.BuffManager.TotalDebuffCount > 0;
    }

    public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        if(IsPreview())
        {
            return;
        }

        if (elements.Contains(EElement.Wild))
        {
            QueueTrigger(TriggerDarkExchange, instance, target, TriggerPrioBuff, 0, 1, false, true);
        }
    }

    public void TriggerDarkExchange(Monster target, PassiveInstance instance, int param)
    {
        // The count is fixed before the loop. Each pass removes one random debuff from the owner
        // and adds one stack of it to the target, with the owner as source.
        int count = Mathf.Min(instance.Owner.BuffManager.TotalDebuffCount, DebuffTransferred);
        for (int i = 0; i < count; i++)
        {
            Buff buff = instance.Owner.BuffManager.RemoveRandomBuff(EBuffType.Debuff);
            target.BuffManager.AddBuff(buff, instance.Owner, instance.Source, 1);
        }
    }
}
