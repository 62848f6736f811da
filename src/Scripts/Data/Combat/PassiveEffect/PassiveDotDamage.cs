/*
 * Deals damage over time from a buff instance to the monster that owns it. Poison and Bleed tick
 * at turn start. Burn ticks when the owner is cancelled and each time it consumes aether for an
 * action. TriggerBuffEffect ticks any type on demand. DotDamage builds the damage from each
 * source's share, adds bonuses from the victim's opponents, subtracts DebuffMitigation and applies
 * a Max modifier of 1. It then runs the skill hooks around GetHit and removes stacks: one for
 * Poison, and half rounded up for Bleed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveDotDamage : PassiveEffect
{
    public int Damage = 1;
    public List<EElement> Elements;
    public EDebuffType DebuffType;
    [Space]
    public AK.Wwise.Event SfxTrigger;


    public override void OnTurnStart(PassiveInstance instance)
    {
        // Only buff instances queue a tick here. Poison is skipped while the target has
        // AffectedByIncubation.
        if(DebuffType == EDebuffType.Poison || DebuffType == EDebuffType.Bleed)
        {
            if(DebuffType == EDebuffType.Poison && instance.Target.Stats.AffectedByIncubation)
            {
                return;
            }

            if(instance is BuffInstance)
            {
                QueueTrigger(DotDamage, instance, instance.Owner, TriggerPrioTriggerBuffEffect, 0, 1, false, true);
            }
        }
    }

    /// <summary>
    /// Queued ticks apply only while the buff still has stacks on the target, so a buff removed
    /// before its trigger resolves deals nothing.
    /// </summary>
    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        return target.BuffManager.GetBuffStacks(instance.Buff) > 0;
    }

    public override void OnGetCancelled(PassiveInstance instance, Monster cancelSource)
    {
        if(DebuffType == EDebuffType.Burn)
        {
            QueueTrigger(DotDamage, instance, instance.Owner, TriggerPrioBurn, 0, 1, false, true);
        }
    }

    /// <summary>
    /// Burn ticks immediately, without queuing, when aether is spent for an action. Consumption
    /// with no action does nothing.
    /// </summary>
    public override void OnConsumeAether(PassiveInstance instance, Aether consumedAether, SkillInstance action)
    {
        if (DebuffType == EDebuffType.Burn)
        {
            if (action != null)
            {
                DotDamage(instance.Owner, instance.Owner, instance);
            }
        }
    }

    /// <summary>
    /// Any debuff type ticks here. The triggering skill's owner is passed as the trigger monster,
    /// and the buff's owner takes the damage.
    /// </summary>
    public override void TriggerBuffEffect(PassiveInstance instance, SkillInstance triggerSource)
    {
        if (instance is BuffInstance)
        {
            DotDamage(triggerSource.Owner, instance.Owner, instance);
        }
    }

    /// <summary>
    /// Matches the delegate shape that QueueTrigger expects. The queued monster is both trigger
    /// monster and victim, and param is ignored.
    /// </summary>
    private void DotDamage(Monster target, PassiveInstance instance, int param)
    {
        DotDamage(target, target, instance);
    }

    private void DotDamage(Monster triggerMonster, Monster target, PassiveInstance instance)
    {
        // This is a copy, so hooks that receive the list cannot change the Elements field.
        List<EElement> elements = new List<EElement>(Elements);

        BuffInstance buffInstance = instance as BuffInstance;

        CombinedStat stat = new CombinedStat();
        // BuffSources may list the same monster more than once, and each distinct source is added
        // once with its occurrence count times Damage. Example: sources A, A and B with Damage 2
        // give A 4 and B 2.
        foreach(Monster source in buffInstance.BuffSources)
        {
            // HasMonsterSource stops a source from being added again at its later entries in the
            // list.
            if(!stat.HasMonsterSource(source))
            {
                int sourceCounter = 0;
                foreach(Monster monster in buffInstance.BuffSources)
                {
                    if(monster == source)
                    {
                        sourceCounter = sourceCounter + 1;
                    }
                }
   
                stat.Add(source, buffInstance.Buff, sourceCounter * Damage, CombinedStat.EModifyType.Add);
            }
        }

        // Opponents of the victim add DotDamageBonus, plus PoisonDamageBonus or BurnDamageBonus
        // for those types. Bleed gets only the general bonus.
        foreach (Monster ally in CombatController.Instance.GetOppositeMonsters(target))
        {
            stat.Add(ally.Stats.DotDamageBonus);

            if (DebuffType == EDebuffType.Poison)
            {
                stat.Add(ally.Stats.PoisonDamageBonus);
            }
            if (DebuffType == EDebuffType.Burn)
            {
                stat.Add(ally.Stats.BurnDamageBonus);
            }
        }

        // Mitigation is subtracted before the Max modifier of 1 is added. For example, 5 damage
        // with 2 mitigation leaves 3.
        stat.Subtract(target.Stats.DebuffMitigation);
        stat.Add(target, buffInstance.Buff, 1f, CombinedStat.EModifyType.Max, EVariableResetType.Never);

        foreach (Monster monster in CombatController.Instance.GetOppositeMonsters(target))
        {
            monster.SkillManager.OnEnemyDotDamage(buffInstance.Buff, target);
        }

        target.SkillManager.OnDotDamage(buffInstance.Buff, stat, triggerMonster, elements);
        target.SkillManager.OnTriggerBuff(buffInstance.Buff, instance);

        // This is taken after OnDotDamage but before OnDotDamageHit and GetHit, so OnDotDamageLate
        // gets the value without those later changes.
        int damageBeforeMods = stat.ValueInt;
        bool isInStatusPhase = false;
        bool wasStaggered = target.Turn.WasStaggered;
        // isInStatusPhase is true only during a damaging action whose caster is on the other side
        // from the buff owner, and it is passed to GetHit.
        if (CombatStateManager.Instance.CurrentAction != null)
        {
            isInStatusPhase = CombatStateManager.Instance.CurrentAction.IsActionSubType(EActionSubType.DamagingAction)
                && CombatStateManager.Instance.CurrentAction.Caster.BelongsToPlayer != instance.Owner.BelongsToPlayer;
        }
        target.SkillManager.OnDotDamageHit(buffInstance.Buff, stat, triggerMonster, elements);
        target.GetHit(stat, false, GetComponent<Buff>(), elements, null, null, 0, isInStatusPhase);
        target.SkillManager.OnDotDamageLate(buffInstance.Buff, stat, damageBeforeMods, triggerMonster);

        // Comparing stagger before and after the hit credits the main source only when this tick
        // caused the stagger.
        if (!wasStaggered && target.Turn.WasStaggered)
        {
            buffInstance.GetMainSource().Worthiness.ActionsPrevented++;
        }

        // Stacks are read after the hit. Poison loses one stack, Bleed with 5 stacks loses 3 (the
        // ceiling of 2.5), and Burn keeps all of its stacks.
        if (DebuffType == EDebuffType.Poison)
        {
            target.BuffManager.RemoveBuff(buffInstance.Buff, 1, true);
        }
        else if (DebuffType == EDebuffType.Bleed)
        {
            target.BuffManager.RemoveBuff(buffInstance.Buff, Mathf.CeilToInt(buffInstance.Stacks * 0.5f), true);
        }

        // The visual effect and sound play only outside previews.
        if (!CombatStateManager.Instance.IsPreview)
        {
            global::VFX.Play(VFX, target);
            SfxTrigger.Post(target.gameObject);
        }
    }
}
