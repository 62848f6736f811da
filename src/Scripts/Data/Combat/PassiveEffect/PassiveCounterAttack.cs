/*
 * Answers a retaliation by queuing a counter attack, which starts ActionToTrigger as an irregular
 * action of the instance target against the attacking caster. The incoming action must carry
 * ActionDamage, come from a caster that is not a summon and not in an irregular action, and be
 * physical unless the target has the FullCounter perk tag. A dead target counters only if it
 * belongs to the player, which is checked both when queuing and when the trigger fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;


public class PassiveCounterAttack : PassiveEffect
{
    [FormerlySerializedAs("ActonToTrigger")] public BaseAction ActionToTrigger;
    public float CombatTriggerDuration = 1f;


    public override void OnRetaliate(PassiveInstance instance, BaseAction action, Monster attacker)
    {
        if(action == null)
        {
            return;
        }

        if(action.Caster.IsSummon)
        {
            return;
        }

        // Counter attacks run as irregular actions, so this check keeps a damaging counter from
        // provoking another counter.
        if (action.GetComponent<ActionDamage>() != null && !action.Caster.State.IsIrregularAction)
        {
            if(action.IsPhysicalAttack || instance.Target.Stats.HasPerkTag(EPerkTag.FullCounter))
            {
                if (!instance.Target.IsDead || instance.Target.BelongsToPlayer)
                {
                    DelegateStackTrigger trigger = new DelegateStackTrigger(CounterAttack, instance.Target, action.Caster, instance, CombatTriggerDuration);
                    // The retaliate priority decides where this trigger sits among other queued
                    // combat triggers.
                    trigger.Priority = TriggerPrioRetaliate;
                    CombatTimeline.Instance.AddCombatTrigger(trigger);
                }
            }
        }
    }

    private void CounterAttack(Monster owner, Monster target, PassiveInstance source)
    {
        if (!owner.IsDead || owner.BelongsToPlayer)
        {
            SkillInstance action = owner.State.StartIrregularAction(source, ActionToTrigger, target);
            if(action != null)
            {
                // The flag is set only when StartIrregularAction returned an instance.
                action.IsCounterAttack = true;
            }
        }
    }
}
