/*
 * Removes random buffs or debuffs from each target, optionally only when the target has a given
 * buff, and can hand removed buffs to the caster. StartAction resolves the targets, and
 * RemoveBuffsForMonster applies the condition and schedules RemoveBuff. RemoveBuff does the
 * removals when the queue reaches the entry. GetDescription builds the cleanse or steal text.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ActionRemoveBuff : ActionModifier
{
    public enum EHealCondition
    {
        None,
        IfTargetHasBuff,
    }

    /// <summary>
    /// Keeps values that were saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("RemovedDebuffsAmount")]
    public int        BuffAmount     = 1;
    public float      ApplyDelay     = 0;
    public EBuffType  BuffType       = EBuffType.Debuff;
    public bool       StealBuff      = false;

    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    public EHealCondition Condition = EHealCondition.None;
    
    [DrawIf("Condition", EHealCondition.IfTargetHasBuff)]
    public GameObject ConditionBuff;

    public override void StartAction()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(RemoveBuffsForMonster, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(RemoveBuffsForMonster, action.Target, ApplyDelay);
    }
    
    public void RemoveBuffsForMonster(Monster target, float delay)
    {
        // The condition is tested when the entry is scheduled, not when it later runs.
        if (!CheckCondition(target))
            return;
        
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        AddRemoveBuffToQueue(target, actionQueueTime);
    }

    public void AddRemoveBuffToQueue(Monster target, float restoreTime)
    {
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(RemoveBuff), target, restoreTime);
    }

    void RemoveBuff(BaseAction action, Monster target)
    {
        // Each pass removes at most one buff; a null result skips the steal for that pass.
        for (int i = 0; i < BuffAmount; i++)
        {
            Buff removedBuff = target.BuffManager.RemoveRandomBuff(BuffType);
            
            // Only the Buff type is stolen, one stack each, and it goes to the caster of the
            // action running the entry.
            if (removedBuff != null && BuffType == EBuffType.Buff && StealBuff)
            {
                action.Caster.BuffManager.AddBuff(removedBuff, action.Caster, action, 1);
            }
        }
    }

    bool CheckCondition(Monster target)
    {
        if (Condition == EHealCondition.IfTargetHasBuff)
        {
            return target.BuffManager.GetBuffStacks(ConditionBuff.GetComponent<Buff>()) > 0;
        }

        return true;
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        // A conditional cleanse paired with an ActionHeal on the same object adds no text of its
        // own.
        if (Condition == EHealCondition.IfTargetHasBuff && GetComponent<ActionHeal>() != null)
        {
            return string.Empty;
        }
        
        
        var targetString = GetTargetString(OverrideTarget ? Target : skillInstance.Action.TargetType, false);
        var buffString = string.Empty;
        if (BuffType == EBuffType.Buff)
        {
            // For example, BuffAmount 1 gives "1 buff" and 2 gives "2 buffs".
            buffString = ColorCodes.InfoText(BuffAmount > 1 ? Loca.TEXT_FORMAT("{0} buffs", BuffAmount.ToString()) : Loca.TEXT_FORMAT("{0} buff", BuffAmount.ToString()));
        }
        else
        {
            buffString = ColorCodes.InfoText(BuffAmount > 1 ? Loca.TEXT_FORMAT("{0} debuffs", BuffAmount.ToString()) : Loca.TEXT_FORMAT("{0} debuff", BuffAmount.ToString()));
        }
        
        // The steal wording depends only on StealBuff.
        if (StealBuff)
        {
            return Loca.TEXT_FORMAT("Steals {0} from {1}.", buffString, targetString);
        }

        return Loca.TEXT_FORMAT("Cleanses {0} from {1}.", buffString, targetString);
    }
}
