/*
 * Each round start picks one random enemy of the owning arm whose chosen flag is not set, sets
 * that flag, stores the enemy on the arm and queues an immediate trigger. That trigger has the
 * arm's parent start the corrupting action against the enemy, using this passive's numbers. When
 * the owning arm dies, enemy skills corrupted by it lose their matching parent action entries, or
 * have them flagged as staggered during preview. Outside preview, the modifiers the arm added are
 * also stripped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable once InconsistentNaming
public class PassiveChernobogCorruptedAether : PassiveEffect
{
    public int EnemiesChosen = 1;
    /// <summary>
    /// These three values are copied onto the corrupting action's ActionApplyCorrupted component
    /// each time ApplyCorrupted starts it.
    /// </summary>
    public int AmountOfActionsChosen = 4;
    public int CorruptionAmount = 12;
    public int CorruptionAmountFreeAction = 8;

    /// <summary>
    /// Must carry an ActionApplyCorrupted component, or the assignments in ApplyCorrupted throw on
    /// the null GetComponent result.
    /// </summary>
    public BaseAction CorruptingAction;

    /// <summary>
    /// Combat variable key set on an enemy; any value above zero excludes that enemy from
    /// selection.
    /// </summary>
    public const string WasChosenByCorruptedAether = "CHOSEN_BY_CORRUPTED_AETHER";

    public override void OnRoundStart(PassiveInstance instance)
    {
        // Copied into a new list so the removals below only change this local list.
        List<Monster> monsters = new List<Monster>(CombatController.Instance.GetOppositeMonsters(instance.Owner));
        
        for (int i = 0; i < monsters.Count; i++)
        {
            Monster check = monsters[i];

            CombatVariable combatvariable = CombatVariablesManager.Instance.GetCombatVariable(null, check, WasChosenByCorruptedAether);
            if (combatvariable != null && combatvariable.Value > 0)
            {
                monsters.Remove(check);
                // Steps back so the element that shifted into slot i is checked next; removing
                // index 1 of three moves the old index 2 into 1.
                i--;
            }
        }

        // Nothing is corrupted if there are no enemies or every one is flagged.
        if (monsters.Count <= 0)
        {
            return;
        }

        // The integer overload excludes the upper bound, so the index runs from 0 to Count minus
        // 1.
        Monster monster = monsters[Random.Range(0, monsters.Count)];

        // After a monster is chosen, list it on them so as to not try to choose them again.
        CombatVariablesManager.Instance.SetVariable(null, monster, WasChosenByCorruptedAether, 1).ResetType = EVariableResetType.OnRoundStart;

        ((ChernobogArm)instance.Owner).ChosenCorruptedMonster = monster;

        QueueCorrupted(instance, monster);
    }

    public override void OnAllyDeath(PassiveInstance instance, Monster ally)
    {
        // Only the death of this passive's own arm is handled.
        if (ally != instance.Owner)
        {
            return;
        }

        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(instance.Owner))
        {
            foreach (SkillInstance skillInstance in monster.SkillManager.Actions)
            {
                if (skillInstance.Corrupted.HasSource(instance.Owner))
                {
                    var pickedActions = ((ChernobogArm)instance.Owner).Chernobog.AI.PickedActionList;
                    
                    for (var i = 0; i < pickedActions.Count; i++)
                    {
                        var actionEntry = pickedActions[i];
                        
                        // Parent action entries are matched to the corrupted skill by action ID.
                        if (actionEntry.Action.Action.ID == skillInstance.Action.ID)
                        {
                            // Preview only marks the entry and shows the interrupt, leaving the
                            // list unchanged.
                            if (IsPreview())
                            {
                                actionEntry.ForcePreviewStaggered = true;
                                ((ChernobogArm)instance.Owner).Chernobog.EnemyMonsterHUD.PreviewActionInterrupt();
                            }
                            else
                            {
                                pickedActions.RemoveAt(i);
                            }
                        }
                    }

                    if (!IsPreview())
                    {
                        // Remove all the passive modifiers gained through Corrupted that came from this arm.
                        skillInstance.Corrupted.RemoveModifiersFromSourceMonster(instance.Owner);
                    }
                }
            }

            // Refreshed for every enemy, whether or not any of its skills changed.
            monster.UpdateCorruptedActionVFX();
        }
    }

    #region Corrupted

    public void QueueCorrupted(PassiveInstance instance, Monster target)
    {
        // The trigger runs immediately rather than waiting in the queue.
        QueueTrigger(ApplyCorrupted, instance, target, TriggerPrioExtraAction, forceImmediateExecution: true);
    }

    // This needs `target` and `param` to work with OwnerCatDamageHit.
    // ReSharper disable once UnusedParameter.Global
    // ReSharper disable once UnusedParameter.Local
    // ReSharper disable once MemberCanBeMadeStatic.Global
    public void ApplyCorrupted(Monster target, PassiveInstance instance, int param)
    {
        ((MonsterAnimatorChernobog) (((ChernobogArm) instance.Owner).Chernobog.Animator)).CurrentCustomAnim = 
            ((ChernobogArm)instance.Owner).IsFrontArm ? MonsterAnimatorChernobog.CurrentCustomAnimation.CorruptedAetherFront 
            : MonsterAnimatorChernobog.CurrentCustomAnimation.CorruptedAetherBack;
        
        SkillInstance corruptedInstance
            = ((ChernobogArm) instance.Owner).Chernobog.State.StartIrregularAction(instance, CorruptingAction, target, false, false);

        corruptedInstance.Action.GetComponent<ActionApplyCorrupted>().AmountOfActionsChosen = AmountOfActionsChosen;
        corruptedInstance.Action.GetComponent<ActionApplyCorrupted>().CorruptionAmount = CorruptionAmount;
        corruptedInstance.Action.GetComponent<ActionApplyCorrupted>().CorruptionAmountFreeAction = CorruptionAmountFreeAction;
    }
    #endregion
}
