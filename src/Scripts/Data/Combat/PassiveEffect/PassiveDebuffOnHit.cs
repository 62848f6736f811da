/*
 * On a hit, may apply Stacks of DebuffType to the target. Any hit qualifies when DebuffTrigger is
 * None; otherwise the hit must come from an action of that type. The chance is DebuffChance, or
 * DebuffChanceCritical on a crit when that value is above zero, and it is scaled by the instance
 * multiplier. The description and the parameter multipliers show the same scaling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveDebuffOnHit : PassiveEffect
{
    public EActionType DebuffTrigger;
    public GameObject DebuffType;
    public float DebuffChance;
    public float DebuffChanceCritical = -1f;
    public int Stacks = 1;


    public override GameObject AppliedBuff
    {
        get
        {
            return DebuffType;
        }
    }

    public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
    {
        if (IsPreview())
        {
            return;
        }

        // && binds tighter than ||, so a None trigger also accepts hits that have no action.
        if (DebuffTrigger == EActionType.None || action != null && action.IsActionType(DebuffTrigger))
        {
            // The default of -1 turns off the critical chance. Example: a chance of 0.25 with a
            // multiplier of 2 becomes 0.5.
            float debuffChance = isCritical && DebuffChanceCritical > 0 ? DebuffChanceCritical : DebuffChance;
            debuffChance *= instance.Multiplier;

            if (UnityEngine.Random.Range(0f, 1f) < debuffChance)
            {
                // The action's caster is credited as the source when there is an action; otherwise
                // the instance owner is.
                target.BuffManager.AddBuff(DebuffType.GetComponent<Buff>(), action != null ? action.Caster : instance.Owner, instance.Source, Stacks);
            }
        }
    }
    /// <summary>
    /// Parameters 0 and 1 scale with the multiplier, and every other index returns 1.
    /// </summary>
    public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
    {
        switch (parameterIndex)
        {
            case 0:
            case 1:
                return instance.Multiplier;
        }

        return 1f;
    }

    public override string GetDescription(PassiveInstance instance)
    {
        // Shows the base chance times the multiplier as a percentage, so 0.25 with multiplier 1
        // reads as 25%. The critical chance is not shown.
        return Loca.TEXT_FORMAT("{0} chance to apply {1} on hit", new object[]{ (DebuffChance * 100f * instance.Multiplier).ToString() + "%", DebuffType.GetComponent<Buff>().GetName() });
    }
}
