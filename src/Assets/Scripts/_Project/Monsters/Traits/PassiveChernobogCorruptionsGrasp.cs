using System.Collections.Generic;
using UnityEngine;

public class PassiveChernobogCorruptionsGrasp : PassiveEffect
{
    public int RespawnCounter = 2;
    public BaseAction CopyAction;

    public const string Summoned_On_Transformation = "SUMMONED_ON_TRANSFORMATION";
    public const string Corruptions_Grasp_Monster_Check = "CORRUPTIONS_GRASP_MONSTER_CHECK";

    // Once Chernbog summons a summon to their top they set this, they decrement it every round, and if they reach 0 then they perform a summon for top again.
    public const string Death_Counter_Top_Monster = "COUNTER_FIRST_MONSTER";

    // Once Chernbog summons a summon to their top they set this, they decrement it every round, and if they reach 0 then they perform a summon for bot again.
    public const string Death_Counter_Bottom_Monster = "COUNTER_SECOND_MONSTER";

    public override void OnRoundEnd(PassiveInstance instance)
    {
        // Each round, check that the Corrupted for both arms copies are alive. If they're alive we don't need to do anything,
        // however if they're dead we need to decrement on the timer that indicates they've been dead for X rounds since, at which point
        // they should reappear.
        List<int> monstersToBlock = new List<int>();
        // Enemies that already have a living copy are excluded from the random fallback.
        if (((Chernobog)instance.Owner).TopCorruptedMonster != null)
        {
            monstersToBlock.Add(((Chernobog)instance.Owner).TopCorruptedMonster.ID);
        }

        if (((Chernobog)instance.Owner).BotCorruptedMonster != null)
        {
            monstersToBlock.Add(((Chernobog)instance.Owner).BotCorruptedMonster.ID);
        }

        // Each result is added to the exclusions so the second check does not pick the same
        // fallback target; 0 means nothing was summoned.
        monstersToBlock.Add(CheckSummon(instance, Death_Counter_Top_Monster, monstersToBlock));
        monstersToBlock.Add(CheckSummon(instance, Death_Counter_Bottom_Monster, monstersToBlock));

        // Set after the first round end, so only that first round summons both copies without
        // waiting for a counter.
        CombatVariablesManager.Instance.SetVariable(instance, Summoned_On_Transformation, 1);
    }

    private int CheckSummon(PassiveInstance instance, string counter, List<int> excludedMonsters)
    {
        // Every round end lowers the counter; a summon happens only when it lands exactly on 0.
        // With RespawnCounter 2, a death sets 2, the next round end gives 1, the one after gives 0
        // and summons.
        int a = CombatVariablesManager.Instance.IncreaseVariable(instance, counter, -1).Value;
        
        if (a == 0 || CombatVariablesManager.Instance.GetCombatVariable(instance, null, Summoned_On_Transformation) == null)
        {
            // Moving the counter to -1 and hiding it keeps it from hitting 0 again until
            // OnAllyDeath resets it.
            CombatVariablesManager.Instance.SetVariable(instance, counter, a - 1).IsDisplayed = false;
            return SummonCopy(instance, excludedMonsters);
        }

        return 0;
    }

    private int SummonCopy(PassiveInstance instance, List<int> excludedMonsters)
    {
        List<Monster> monsters = new List<Monster>();

        monsters.AddRange(CombatController.Instance.GetOppositeMonsters(instance.Owner));

        Monster target = null;

        // First pick the most corrupted monster that doesn't already have a copy.
        for (int i = 0; i < monsters.Count; i++)
        {
            Monster monster = monsters[i];

            // A per-monster value of 1 marks an enemy that already has a copy.
            if (CombatVariablesManager.Instance.GetVariable(instance, monster.ID.ToString()) == 1)
            {
                continue;
            }

            // Picks the highest CurrentCorruption; on a tie, the earliest monster in the list
            // stays.
            if (target == null || target.Stats.CurrentCorruption < monster.Stats.CurrentCorruption)
            {
                target = monster;
            }
        }

        if (target == null)
        {
            // Every monster already has a copy, so pick a random one that isn't blocked.
            foreach (int excludedID in excludedMonsters)
            {
                // Only the excluded IDs are filtered here; monsters that have a copy but are not
                // excluded stay eligible.
                monsters.RemoveAll(m => m.ID == excludedID);
            }

            if (monsters.Count > 0)
            {
                target = monsters[Random.Range(0, monsters.Count)];
            }
        }

        if (target == null)
        {
            Debug.LogError("No valid target found for Corruption's Grasp. This should only happen if the player has one Monster remaining!");
            // Returns 0, which callers treat as no summon.
            return 0;
        }

        // Marked before queuing, so later checks in the same round skip this target.
        CombatVariablesManager.Instance.SetVariable(instance, target.ID.ToString(), 1);
        QueueCopy(instance, target);

        return target.ID;
    }

    public override void OnAllyDeath(PassiveInstance instance, Monster ally)
    {
        if (IsPreview())
        {
            return;
        }

        // Only allies whose ID is marked trigger a respawn counter.
        if (CombatVariablesManager.Instance.GetVariable(instance, ally.ID.ToString()) > 0)
        {
            if (ally == ((Chernobog)instance.Owner).TopCorruptedMonster)
            {
                ((Chernobog)instance.Owner).TopCorruptedMonster = null;
                // Clearing the slot and starting the counter at RespawnCounter lets CheckSummon
                // bring a copy back later.
                CombatVariablesManager.Instance.SetVariable(instance, Death_Counter_Top_Monster, RespawnCounter).IsDisplayed = true;
                CombatVariablesManager.Instance.SetVariable(instance, ally.ID.ToString(), 0);
            }
            else if (ally == ((Chernobog)instance.Owner).BotCorruptedMonster)
            {
                ((Chernobog)instance.Owner).BotCorruptedMonster = null;
                CombatVariablesManager.Instance.SetVariable(instance, Death_Counter_Bottom_Monster, RespawnCounter).IsDisplayed = true;
                CombatVariablesManager.Instance.SetVariable(instance, ally.ID.ToString(), 0);
            }
        }
    }

    #region Specific Corruption Passive
    public void QueueCopy(PassiveInstance instance, Monster target)
    {
        // Owner is the Chernobog and not the arm because Copyinstance can target the arms (example: Catalyst's Defend Me turning)
        QueueTrigger(SummonCopy, instance, target, TriggerPrioExtraAction, forceImmediateExecution: false);
    }

    // This needs `target` and `param` to work with OwnerCatDamageHit.
    // ReSharper disable once UnusedParameter.Global
    // ReSharper disable once UnusedParameter.Local
    // ReSharper disable once MemberCanBeMadeStatic.Global
    public void SummonCopy(Monster target, PassiveInstance instance, int param)
    {
        ((MonsterAnimatorChernobog)instance.Owner.Animator).CurrentCustomAnim = MonsterAnimatorChernobog.CurrentCustomAnimation.CorruptionsGrasp;

        // The owner performs the copy action on the chosen enemy.
        instance.Owner.State.StartIrregularAction(instance, CopyAction, target);
    }
    #endregion
}
