/*
 * On a hit from an action, may queue a copy of the current damage item to land SecondHitDelay
 * later. The chance is DoubleStrikeChance times the instance multiplier, and previews skip it. The
 * copy carries instance.Source as its source, so its own hit fails the source check and cannot
 * double again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveDoubleStrike : PassiveEffect
{
    public float DoubleStrikeChance;
    public EActionType ActionType;
    public float SecondHitDelay = 0.075f;


    public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        if(action == null)
        {
            return;
        }

        if(IsPreview())
        {
            return;
        }

        if (source != instance.Source)
        {
            if (UnityEngine.Random.Range(0f, 1f) < DoubleStrikeChance * instance.Multiplier)
            {
                // Reads the queue item that is being resolved now and casts it to DamageQueueItem.
                DamageQueueItem mainDamageItem = action.ActionQueue[action.ActionQueueCounter] as DamageQueueItem;
                DamageQueueItem item = new DamageQueueItem(mainDamageItem.SourceMonster, mainDamageItem.Target, mainDamageItem.Damage, mainDamageItem.Elements, instance.Source);
                action.AddToActionQueue(item, mainDamageItem.Time + SecondHitDelay);
            }
        }
    }
}
