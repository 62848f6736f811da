/*
 * Sacrifices one minion attached to a target. The action is usable only if the caster's side has a
 * summon and the chosen target has one attached. The queued entry then picks the attached summon
 * with the lowest current Essence and calls GetSacrificed on it.
 */
using UnityEngine;

public class ActionSacrificeMinion : ActionModifier
{
    public enum ESacrificeType
    {
        LowestEssence
    }
    
    public ESacrificeType SacrificeType;
    public int            MinionToSacrifice = 1;
    public float          ApplyDelay = 0;

    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    /// <summary>
    /// Side-wide check, using CombatController's list of allied summons for the monster.
    /// </summary>
    public override bool CanUseAction(Monster monster)
    {
        return CombatController.Instance.GetAlliedSummons(monster).Count > 0;
    }

    public override bool CanUseActionOnTarget(Monster caster, Monster target)
    {
        return target.AttachedSummons.Count > 0;
    }

    public override string GetCantUseFeedback(Monster caster, Monster target)
    {
        return Loca.TEXT("Target has no minions.");
    }

    public override void StartAction()
    {
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddSummonSacrificeToQueue, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddSummonSacrificeToQueue, action.Target, ApplyDelay);
    }

    public void AddSummonSacrificeToQueue(Monster target, float delay)
    {
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(SacrificeMinion), target, actionQueueTime);
    }
    
    void SacrificeMinion(BaseAction action, Monster target)
    {
        // Checked again when the entry runs, since the attached list can change between queueing
        // and execution.
        if (target.AttachedSummons.Count <= 0)
        {
            return;
        }
        
        Summon summon = GetTargetSummon(target);
        
        summon.GetSacrificed();
    }

    public Summon GetTargetSummon(Monster target)
    {
        // Starts from the first summon, so the list must not be empty.
        Summon lowestHPSummon = target.AttachedSummons[0];

        if (SacrificeType == ESacrificeType.LowestEssence)
        {
            foreach (Summon summon in target.AttachedSummons)
            {
                // Strict less-than keeps the earliest summon on ties; for example, Essence values
                // 3, 1, 1 pick the second summon.
                if (summon.Stats.GetStat(EStat.CurrentEssence).Value < lowestHPSummon.Stats.GetStat(EStat.CurrentEssence).Value)
                {
                    lowestHPSummon = summon;
                }
            }
        }
        else
        {
            // Unsupported types log an error and fall back to the first summon.
            Debug.LogError("ActionSacrificeMinion: eSacrificeType not supported: " + SacrificeType);
        }
        
        return lowestHPSummon;
    }
    
    public override string GetDescription(SkillInstance skillInstance)
    {
        var targetString = GetTargetString(OverrideTarget ? Target : skillInstance.Action.TargetType, false);
        // Only a count of 1 with LowestEssence has text; any other MinionToSacrifice logs an error
        // and returns empty.
        if (MinionToSacrifice == 1 && SacrificeType == ESacrificeType.LowestEssence)
        {
            return Loca.TEXT_FORMAT(
                "Sacrifices the Minion attached to {0} with the lowest Essence.",
                targetString);
        }

        Debug.LogError("ActionSacrificeMinion: MinionToSacrifice not supported: " + MinionToSacrifice);
        return "";
    }
}
