/*
 * Hits a single target once per stack of BuffToConsume, and each landing hit removes one stack
 * from the caster. The hit count is read once when the queue is filled: the caster's current
 * stacks, plus the stacks the sibling ActionApplyBuff adds, plus one more when the caster's
 * LongLived variable is positive. For example, 3 held and 2 applied give 5 hits, or 6 with
 * LongLived. Hits use the raw Damage field with no stagger and are spaced by BetweenHitsDelay
 * after the animation buildup and ApplyDelay. A MonsterList target gets no hits.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionDamageExplosiveRelease : ActionDamage
{
    public GameObject BuffToConsume = null;

    protected override void FillDamageQueue()
    {
        int hitCount = GetHitCount();

        if (Action.Target is Monster)
        {
            for (int k = 0; k < hitCount; k++)
            {
                List<EElement> hitElements = Action.Elements;
                Monster monster = (Monster)Action.Target;
                AddDamageToQueue(monster, Action, Damage, Action.AnimationBuildupTime + ApplyDelay + (k * BetweenHitsDelay), hitElements, 0);
            }

        }
    }


    /// <summary>
    /// FillDamageQueue in this class calls this method for its count. The LongLived extra hit is
    /// only checked when an ActionApplyBuff is present.
    /// </summary>
    protected int GetHitCount()
    {
        int buffCount = Action.Caster.BuffManager.GetBuffStacks(BuffToConsume.GetComponent<Buff>());

        ActionApplyBuff apply = GetComponent<ActionApplyBuff>();
        if (apply != null)
        {
            buffCount += apply.GetBuffStacks(BuffToConsume);

            if (CombatVariablesManager.Instance.GetVariable(Action.Caster, "LongLived") > 0)
            {
                buffCount = buffCount + 1;
            }
        }

        
        return buffCount;
    }

    public override void OnHit(Referenceable source, CombinedStat damage, Monster target)
    {
        base.OnHit(source, damage, target);
        if (source == Action)
        {
            // Runs after the base bonus is added and removes exactly one stack per hit from this
            // action.
            Action.Caster.BuffManager.RemoveBuff(BuffToConsume.GetComponent<Buff>(), 1);
        }
    }

    /// <summary>
    /// Counts only stacks currently held, without the applied or LongLived extras.
    /// </summary>
    public override int GetVFXSpawnCount()
    {
        return Action.Caster.BuffManager.GetBuffStacks(BuffToConsume.GetComponent<Buff>());
    }

    public override string GetDescription(SkillInstance skillInstance)
    {
        CombinedStat getDescriptionDamage = GetDescriptionDamage(skillInstance);

        return Loca.TEXT_FORMAT("Then consume all Regeneration stacks to deal {0} damage to target enemy for every stack consumed.", ColorCodes.InfoText(getDescriptionDamage.ValueInt));
    }

}
