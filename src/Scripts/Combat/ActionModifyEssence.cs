/*
 * Changes Essence on summons when an action runs. StartAction, or OnCancelEnemyAction for
 * player-owned casters set to OnInterrupt, schedules one queue entry per resolved target. Each
 * entry later calls ModifyEssence. The change goes either to the casting summon itself or to every
 * summon attached to the target, and GetDescription builds the matching tooltip text.
 */
using UnityEngine;

public class ActionModifyEssence : ActionModifier
{
    /// <summary>
    /// Selects when the change fires; OnInterrupt only takes effect for player-owned casters, as
    /// TriggersOnInterrupt checks.
    /// </summary>
    public enum ETriggerType
    {
        Normal,
        OnInterrupt
    }

    public int            EssenceAmount = 1;
    public float          ApplyDelay    = 0;
    public EModifyType    ModifyType    = EModifyType.Add;
    public ETriggerType   TriggerType   = ETriggerType.Normal;
    
    public bool IsSummonAction = false;

    public bool      OverrideTarget = false;

    [DrawIf("OverrideTarget", true)]
    public ETargetType Target = ETargetType.SelfOrOwner;

    
    /// <summary>
    /// Player OnInterrupt modifiers wait for OnCancelEnemyAction instead; an enemy caster set to
    /// OnInterrupt still queues here because the check returns false for it.
    /// </summary>
    public override void StartAction()
    {
        if(TriggersOnInterrupt(Action.Caster))
            return;

        AddToQueue();
    }

    public bool TriggersOnInterrupt(Monster caster)
    {
        return TriggerType == ETriggerType.OnInterrupt && caster.BelongsToPlayer;
    }
    
    public override void OnCancelEnemyAction(Monster target)
    {
        if(!TriggersOnInterrupt(Action.Caster))
            return;

        AddToQueue();
    }

    /// <summary>
    /// OverrideTarget swaps the action's own target type for Target; AddQueueEntryPerTarget is
    /// given AddModifyEssenceToQueue as the per-target callback along with ApplyDelay.
    /// </summary>
    void AddToQueue()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddModifyEssenceToQueue, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddModifyEssenceToQueue, action.Target, ApplyDelay);
    }

    public void AddModifyEssenceToQueue(Monster target, float delay)
    {
        // The queue time comes from the action, given the target, ApplyDelay and a fixed 0.4f.
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ModifyEssence), target, actionQueueTime);
    }

    void ModifyEssence(BaseAction action, Monster target)
    {
        // Stays 0 for any ModifyType other than Add or Subtract; for example, Subtract with
        // EssenceAmount 3 gives -3.
        int essenceChange = 0;
        
        if (ModifyType == EModifyType.Add)
        {
            essenceChange = EssenceAmount;
        }
        else if (ModifyType == EModifyType.Subtract)
        {
            essenceChange = -EssenceAmount;
        }

        
        // Summon actions require the caster to be a Summon, since the cast throws otherwise; the
        // queued target is not used on this path.
        if (IsSummonAction)
        {
            Summon thisSummon = (Summon)Action.Caster;

            thisSummon.ModifyEssence(essenceChange);
        }
        else
        {
            // Every attached summon receives the same change; a target with none attached is left
            // unchanged.
            foreach (Summon targetSummon in target.AttachedSummons)
            {
                targetSummon.ModifyEssence(essenceChange);
            }
        }

    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        string targetString = GetTargetString(OverrideTarget ? Target : skillInstance.Action.TargetType, false);

        string returnString = string.Empty;

        
        // Uses the skill owner rather than a live caster, so tooltip text follows the same
        // player-only rule as the trigger.
        if (TriggersOnInterrupt(skillInstance.Owner))
        {
            returnString += Loca.TEXT("{On Interrupt:}") + Loca.Space;
        }
        
        
        if (IsSummonAction)
        {
            return returnString + Loca.TEXT_FORMAT("Applies {0} {{Essence}} to self.", ColorCodes.InfoText(EssenceAmount));
        }
        
        // Only Add has non-summon text; Subtract and any other value reach the error log and
        // return "Error".
        if (ModifyType == EModifyType.Add)
        {
            return returnString + Loca.TEXT_FORMAT("Applies {0} {{Essence}} to Minions attached to {1}.", ColorCodes.InfoText(EssenceAmount), targetString);
        }
        
        Debug.LogError("ActionModifyEssence: ModifyType not supported: " + ModifyType.ToString());
        return "Error";
    }
}
