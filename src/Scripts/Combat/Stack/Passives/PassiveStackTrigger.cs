/*
 * Puts a passive effect function on the trigger stack. Start copies TriggerNumber onto the passive
 * instance, then calls the stored function with the monster, instance and Param. When
 * FinishOverride is set, finishing follows that PassiveEffect's IsFinished; otherwise it follows
 * the Duration countdown. GroupTriggers merges another trigger's targets into this one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveStackTrigger : CombatStackTrigger
{
    #region Properties
    public PassiveInstance PassiveInstance { get; set; }
    public PassiveEffect.ApplyEffectFunction TriggerQueueItemFunction { get; set; }
    public PassiveEffect.ApplyEffectFunction SubTriggerFunction { get; set; }
    public int Param { get; set; }
    public ITargetable Target { get; set; }
    public int TriggerCount { get; set; }
    public bool IsRetaliate { get; set; }

    /// <summary>
    /// Starts at 1 and grows by one with each GroupTriggers call, so it counts the triggers merged
    /// into this one.
    /// </summary>
    public int MultiTriggerCounter { get; set; }


    public int TriggerNumber { get; set; }

    public bool IgnoreSubDelay { get; set; }

    public bool ShouldGroupTrigger { get; set; }
    public PassiveEffect FinishOverride { get; set; }
    #endregion


    public PassiveStackTrigger(PassiveEffect.ApplyEffectFunction function, Monster monster,ITargetable target, PassiveInstance instance, float duration, int param = 0, int triggerCount = 1, bool dontRemoveOnDeath = false, bool shouldGroupTrigger = true)
    {
        TriggerQueueItemFunction = function;
        Monster = monster;
        Target = target;
        PassiveInstance = instance;
        Duration = duration;
        DontRemoveOnDeath = dontRemoveOnDeath;
        Param = param;
        TriggerCount = triggerCount;
        MultiTriggerCounter = 1;
        ShouldGroupTrigger = shouldGroupTrigger;
     
    }

    public override void Start()
    {
        // Set before the call so the effect function can read which trigger number it is running
        // for.
        PassiveInstance.TriggerNumber = TriggerNumber;
        TriggerQueueItemFunction(Monster, PassiveInstance, Param);
    }

    public override bool IsFinished()
    {
        if (FinishOverride != null)
        {
            return FinishOverride.IsFinished;
        }
        return base.IsFinished();
    }

    public void GroupTriggers(PassiveStackTrigger otherTrigger)
    {
        MonsterList targetList = null;
        // A single monster target is wrapped in a new MonsterList. A list target is reused, so the
        // other trigger's targets are appended to that same list object. For example, merging a
        // trigger on monster A with one targeting [B, C] gives Target [A, B, C] and
        // MultiTriggerCounter 2.
        if(Target is Monster)
        {
            targetList = new MonsterList();
            targetList.Monsters = new List<Monster>();
            targetList.Monsters.Add((Monster)Target);
        }
        else
        {
            targetList = (MonsterList)Target;
        }

        if (otherTrigger.Target is Monster)
        {
            targetList.Monsters.Add((Monster)otherTrigger.Target);
        }
        else
        {
            targetList.Monsters.AddRange(((MonsterList)otherTrigger.Target).Monsters);
        }
        Target = targetList;
        MultiTriggerCounter++;
    }
}
