/*
 * Lets the Chernobog owner borrow enemies' corrupted actions for one round. At every enemy turn
 * start it immediately queues LearnEnemyActions. For each opposing monster, that method shuffles
 * its corrupted non-free actions and learns them as hidden, free, zero-aether temporary skills. It
 * then lets the AI pick free actions among them and records the enemy's original instances of the
 * picked ones in CorruptedActionsOriginalVersions. CanEnemyUseAction then bars enemies from using
 * those recorded originals. At every round start all temporary skills are unlearned and the record
 * is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PassiveChernobogControlTheCursed : PassiveEffect
{
    public override void OnRoundStart(PassiveInstance instance)
    {
        UnlearnEnemyActions(instance);
    }

    public override void OnEnemyTurnStart(PassiveInstance instance)
    {
        QueueTrigger(LearnEnemyActions, instance, instance.Target, TriggerPrioUltraSlowEffect, forceImmediateExecution: true);
    }

    private static void UnlearnEnemyActions(PassiveInstance instance)
    {
        List<Monster> monsters = CombatController.Instance.GetOppositeMonsters(instance.Owner);

        // Iterate backwards and remove all temporary skills borrowed from enemies
        for (int i = instance.Owner.SkillManager.Actions.Count - 1; i >= 0; i--)
        {
            // Every temporary skill is removed, whether it came from an enemy or from anything
            // else.
            SkillInstance originalAction = instance.Owner.SkillManager.Actions[i];

            if (originalAction.IsTemporary)
            {
                instance.Owner.SkillManager.UnlearnSkill(originalAction);
            }
        }

        ((Chernobog)instance.Owner).CorruptedActionsOriginalVersions.Clear();
    }

    #region Learn Enemy Actions

    // This needs `target` and `param` to work with OwnerCatDamageHit.
    // ReSharper disable once UnusedParameter.Global
    // ReSharper disable once UnusedParameter.Local
    // ReSharper disable once MemberCanBeMadeStatic.Global
    public void LearnEnemyActions(Monster target, PassiveInstance instance, int param)
    {
        List<Monster> monsters = CombatController.Instance.GetOppositeMonsters(instance.Owner);

        List<MonsterAI.PickedActionEntry> usedActions = new List<MonsterAI.PickedActionEntry>();

        ((Chernobog)instance.Owner).CorruptedActionsOriginalVersions.Clear();

        foreach (Monster monster in monsters)
        {
            // Each enemy gets its own candidate set, keyed by that enemy's skill instance and
            // holding its action.
            Dictionary<SkillInstance, BaseAction> cachedActions = new Dictionary<SkillInstance, BaseAction>();

            foreach(SkillInstance skillInstance in monster.SkillManager.Actions)
            {
                if (skillInstance.Corrupted.Value > 0)
                {
                    // Free actions are skipped even when corrupted, so only costed actions are
                    // borrowed.
                    if (skillInstance.IsFreeAction())
                    {
                        continue;
                    }
                    cachedActions.Add(skillInstance, skillInstance.Action);
                }
            }

            // The shuffle sorts by a random key from 0 to 99, since the upper bound of the integer
            // Random.Range is exclusive. Equal keys keep their earlier order.
            cachedActions = cachedActions.OrderBy(_ => Random.Range(0, 100)).ToDictionary(x => x.Key, x => x.Value);

            // An enemy with no corrupted non-free actions teaches nothing and triggers no AI
            // refresh.
            if (cachedActions.Count > 0)
            {
                foreach (KeyValuePair<SkillInstance, BaseAction> newSkill in cachedActions)
                {
                    SkillInstance go = instance.Owner.SkillManager.LearnSkill(newSkill.Value);
                    go.IsTemporary = true;
                    go.IsFreeActionAndCostNoAether = true;
                    go.HideInInspector = true;
                }

                // The AI is refreshed after learning so that the new temporary skills exist before
                // free actions are picked from them.
                instance.Owner.AI.UpdateTemporaryActions();

                List<MonsterAI.PickedActionEntry> addActions = instance.Owner.AI.PickFreeAction(null, new List<BaseAction>(cachedActions.Values), 0);


                foreach(MonsterAI.PickedActionEntry addAction in addActions)
                {
                    foreach (KeyValuePair<SkillInstance, BaseAction> cachedAction in cachedActions)
                    {
                        // Matching is by action ID, so if an enemy has two corrupted instances of
                        // one action, both originals are recorded.
                        if (addAction.Action.Action.ID == cachedAction.Key.Action.ID)
                        {
                            ((Chernobog)instance.Owner).CorruptedActionsOriginalVersions.Add(cachedAction.Key);
                        }
                    }
                }

                usedActions.AddRange(addActions);
            }
        }

        // Runs once, after all enemies are processed, so every borrowed pick can still be used
        // while Chernobog is staggered.
        foreach (MonsterAI.PickedActionEntry action in usedActions)
        {
            action.CanBeUsedWhenStaggered = true;
        }
    }
    #endregion

    public override bool CanEnemyUseAction(PassiveInstance instance, SkillInstance actionInstance)
    {
        // Free actions and default attacks stay usable no matter what was borrowed.
        if (actionInstance.IsFreeAction())
        {
            return true;
        }

        if (actionInstance.Action.IsActionType(EActionType.DefaultAttack))
        {
            return true;
        }

        bool isperformedCorruptedAction = false;

        foreach(SkillInstance skillInstance in ((Chernobog)instance.Owner).CorruptedActionsOriginalVersions)
        {
            foreach(MonsterAI.PickedActionEntry action in instance.Owner.AI.PickedActionList)
            {
                // Both checks must hold: the Chernobog's picked list has an entry with this
                // action's ID, and the tested instance is the recorded original itself. Another
                // instance of the same action stays usable.
                if (action.Action.Action.ID == skillInstance.Action.ID && skillInstance == actionInstance)
                {
                    isperformedCorruptedAction = true;
                    break;
                }
            }
        }

        return !isperformedCorruptedAction;
    }
}
