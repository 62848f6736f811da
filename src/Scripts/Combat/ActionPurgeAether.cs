/*
 * Removes Aether from enemy monsters in five modes. FixedValue, StealAether and IfTargetHasBuff
 * queue a purge per target from StartAction. OnCritical purges immediately from OnCriticalHit, and
 * OnCancel purges immediately from OnCancelEnemyAction when the caster belongs to the player.
 * StealAether gives the purged Aether to the caster, and a RandomEnemy target is chosen by a
 * rating based on the Aether cost of the planned actions of each opposing monster.
 */
using UnityEngine;

public class ActionPurgeAether : ActionModifier
{
    public enum EPurgeType
    {
        FixedValue,
        OnCritical,
        StealAether,
        OnCancel,
        IfTargetHasBuff
    }

    public int        PurgeAmount = 1;
    public float      ApplyDelay  = 0;
    public EPurgeType PurgeType   = EPurgeType.FixedValue;

    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    [DrawIf("PurgeType", EPurgeType.IfTargetHasBuff)]
    public GameObject BuffOnTarget;
    
    public override void StartAction()
    {
        // Critical purges come only from OnCriticalHit, so nothing is queued up front.
        if(PurgeType == EPurgeType.OnCritical)
            return;
        
        // Player OnCancel purges wait for OnCancelEnemyAction; an enemy caster set to OnCancel
        // queues here like FixedValue.
        if (TriggersOnInterrupt(Action.Caster))
            return;
        
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddPurgeAetherToQueue, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddPurgeAetherToQueue, action.Target, ApplyDelay);
    }

    public bool TriggersOnInterrupt(Monster caster)
    {
        return PurgeType == EPurgeType.OnCancel && caster.BelongsToPlayer;
    }

    public override ITargetable GetTarget(ETargetType target, Monster originalTarget)
    {
        // Only RandomEnemy is rerouted; every other type goes to the base lookup with
        // originalTarget passed as null.
        if (target == ETargetType.RandomEnemy)
        {
            return Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(Action.Caster), TargetRateMethod);
        }

        return base.GetTarget(target, null);
    }
    
    /// <summary>
    /// Rating passed to DetermineRated: each player monster rates 1, while an enemy rates its
    /// costliest picked action's current Aether plus 1 if that action is damaging. For example,
    /// picked actions costing 2 (damaging) and 3 (not damaging) rate max(3, 3) = 3; an enemy with
    /// no picked actions rates 0.
    /// </summary>
    float TargetRateMethod(Monster target)
    {
        if (target.BelongsToPlayer)
        {
            return 1f;
        }
        
        float highestActionCost = 0f;

        foreach (var actionEntry in target.AI.PickedActionList)
        {
            highestActionCost = Mathf.Max(highestActionCost,
                actionEntry.Action.GetActionCost().TotalCurrentAether + (actionEntry.Action.Action.IsActionSubType(EActionSubType.DamagingAction) ? 1 : 0));
        }
        
        return highestActionCost;
    }
    
    public override void OnCriticalHit(Monster target)
    {
        if(PurgeType != EPurgeType.OnCritical)
            return;
        
        // Purges right away rather than through the action queue.
        PurgeAether(Action, target);
    }

    public override void OnCancelEnemyAction(Monster target)
    {
        if(!TriggersOnInterrupt(Action.Caster))
            return;
        
        PurgeAether(Action, target);
    }

    public void AddPurgeAetherToQueue(Monster target, float delay)
    {
        // Checked when the entry is queued; a target without a stack of BuffOnTarget gets no
        // entry.
        if (PurgeType == EPurgeType.IfTargetHasBuff && target.BuffManager.GetBuffStacks(BuffOnTarget.GetComponent<Buff>()) == 0)
        {
            return;
        }
        
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(PurgeAether), target, actionQueueTime);
    }

    public void PurgeAether(BaseAction action, Monster monster)
    {
        // Requests PurgeAmount Aether of any element from the target's pool; the returned Aether
        // is what StealAether passes on.
        Aether purgedAether = CombatController.Instance.GetAether(monster)
            .PurgeAether(action.Caster, monster, this.action, new Aether(EElement.Any, PurgeAmount));

        if (PurgeType == EPurgeType.StealAether && purgedAether.TotalCurrentAether > 0)
        {
            // Stolen Aether is added to the caster's pool through GenerateAether with 0.25f.
            CombatController.Instance.GetAether(action.Caster)
                .GenerateAether(action.Caster, purgedAether, 0.25f);
        }
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        if (PurgeType == EPurgeType.FixedValue)
        {
            return Loca.TEXT_FORMAT("{{Purges}} {0} enemy Aether.", PurgeAmount);
        }
        else if (PurgeType == EPurgeType.OnCritical)
        {
            return Loca.TEXT_FORMAT("Critical hits {{purge}} {0} enemy Aether.", PurgeAmount);
        }
        else if (PurgeType == EPurgeType.StealAether)
        {
            return Loca.TEXT_FORMAT("{{Steals}} {0} enemy Aether.", PurgeAmount);
        }
        else if (TriggersOnInterrupt(skillInstance.Owner))
        {
            return Loca.TEXT("{On Interrupt:}") + Loca.Space + Loca.TEXT_FORMAT("{{Purges}} {0} enemy Aether.", PurgeAmount);
        }
        else if (PurgeType == EPurgeType.IfTargetHasBuff)
        {
            return Loca.TEXT_FORMAT("{{Purges}} {0} enemy Aether if target has {1}.", PurgeAmount, BuffOnTarget.GetComponent<Buff>().GetName());
        }

        return string.Empty;
    }
}
