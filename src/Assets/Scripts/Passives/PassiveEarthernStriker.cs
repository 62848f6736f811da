/*
 * Converts shield points into stacks of Buff and spends them on sidekick attacks. Each point of
 * shield received, or given to another monster, is counted in the combat variable "shieldAmount"
 * against RequiredShieldAmount, and reaching it queues one stack of Buff on the owner. When Buff
 * is consumed, its remaining stacks are copied into "sidekickStacks" and removed. The damage and
 * crit hooks then repeat their sidekick steps once per stored stack.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveEarthernStriker : PassiveEffect
{
    public GameObject Buff;
    public int RequiredShieldAmount;

    public override GameObject AppliedBuff => Buff;

    public override void OnConsumeBuff(PassiveInstance instance, Buff buff, int stacks)
    {
        // Stacks are looked up on the target's BuffManager by the prefab's Buff component; with no
        // stacks left, nothing is stored or removed.
        if (buff.gameObject == Buff && instance.Target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) > 0)
        {
            int sidekickStacks = instance.Target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>());
            // The count is stored before the stacks are removed, since removal would leave nothing
            // to read.
            CombatVariablesManager.Instance.SetVariable(instance, "sidekickStacks", sidekickStacks).ResetType = EVariableResetType.OnActionEnd;
            instance.Target.BuffManager.RemoveBuff(Buff.GetComponent<Buff>(), sidekickStacks);
        }
    }

    public override void GetDamageBonusForTarget(BaseAction action, CombinedStat damage, PassiveInstance instance, Monster target, Referenceable source, List<EElement> elements)
    {
        // Example: with 2 stored stacks, the action's base Damage and SidekickDamageBonus are each
        // added twice and the early hit hooks run twice. The second loop then applies the caster's
        // bonuses, the target's damage-taken modifier and its defense twice. With 0 stacks, both
        // loops are skipped.
        if (action != null && source is BaseAction && action.Caster.State.IsDoingSidekickAttack)
        {
            int sidekickStacks = CombatVariablesManager.Instance.GetVariable(instance, "sidekickStacks");
            for (int i = 0; i < sidekickStacks; i++)
            {
                damage.Add(instance, (float)action.GetComponent<ActionDamage>().Damage, CombinedStat.EModifyType.Add, EVariableResetType.Never);
                damage.Add(action.Caster.Stats.SidekickDamageBonus);

                action.Caster.SkillManager.OnHitEnemyEarly(action, target, damage, elements);
                target.SkillManager.OnBeingHitEarly(action, damage, elements);
            }

            for (int i = 0; i < sidekickStacks; i++)
            {
                action.Caster.SkillManager.GetDamageBonusForTarget(action, damage, target, source, elements);
                action.Caster.Stats.GetDamageBonus(damage, elements);
                damage.Add(target.Stats.DamageTakenModifier);
                damage.Subtract(target.Stats.Defense, -1);
            }
        }
    }

    public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        if (action != null && source is BaseAction && action.Caster.State.IsDoingSidekickAttack && isCritical)
        {
            int sidekickStacks = CombatVariablesManager.Instance.GetVariable(instance, "sidekickStacks");
            for (int i = 0; i < sidekickStacks; i++)
            {
                // One CritDamageBonus is added per stored stack, and only on critical sidekick
                // hits.
                damage.Add(action.Caster.Stats.CritDamageBonus);
            }
        }
    }


    public override void OnReceiveShield(PassiveInstance instance, CombinedStat shieldAmount)
    {
        // CeilToInt rounds up, so a shield of 2.3 counts as 3 points.
        for (int i = 0; i < shieldAmount.CeilToInt; i++)
        {
            AddShield(instance);
        }
    }

    public override void OnApplyShield(PassiveInstance instance, CombinedStat shieldAmount, Monster target)
    {
        if (target != instance.Owner)
        {
            for (int i = 0; i < shieldAmount.CeilToInt; i++)
            {
                AddShield(instance);
            }
        }
    }

    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariablesManager.Instance.InitVariable(instance, instance.Owner, "shieldAmount", true, EVariableResetType.OnCombatEnd);
    }

    void AddShield(PassiveInstance instance)
    {
        // Adds 1 to "shieldAmount" and checks it against RequiredShieldAmount; the buff is queued
        // only when that check reports true.
        bool increase = CombatVariablesManager.Instance.IncreaseAndCheckVariable(instance, instance.Owner, "shieldAmount", 1, RequiredShieldAmount);
        if (increase)
        {
            QueueTrigger(ApplyEffect, instance, instance.Owner, PassiveEffect.TriggerPrioBuff, 0, 1, false, true);
        }
    }

    private void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        target.BuffManager.AddBuff(Buff.GetComponent<Buff>(), instance.Owner, instance.Source, 1);
    }
}
