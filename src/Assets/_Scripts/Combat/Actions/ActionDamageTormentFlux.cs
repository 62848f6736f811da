/*
 * Hits a single Monster target once per debuff on the caster, up to MaxCleanseCount, and removes
 * one random debuff from the caster on each landing hit. For example, 4 debuffs with a cap of 6
 * give 4 hits, and 9 debuffs give 6. Hits use the raw Damage field with no stagger and are spaced
 * by BetweenHitsDelay after the animation buildup and ApplyDelay. A MonsterList target gets no
 * hits.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionDamageTormentFlux : ActionDamage
{
    public int MaxCleanseCount = 6;
    public float BetweenCleanseDelay = .1f;

    public float CleanseDelay = 0f;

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
    /// Reads the caster's current debuff total each call, so the result falls as hits remove
    /// debuffs.
    /// </summary>
    protected int GetHitCount()
    {
        return Mathf.Min(MaxCleanseCount, Action.Caster.BuffManager.TotalDebuffCount);
    }

    public override void OnHit(Referenceable source, CombinedStat damage, Monster target)
    {
        base.OnHit(source, damage, target);
        if (source == Action)
        {
            // One random debuff is removed per hit from this action, after the base bonus damage
            // has been added.
            Action.Caster.BuffManager.RemoveRandomBuff(EBuffType.Debuff);

        }
    }

    public override int GetVFXSpawnCount()
    {
        // Recomputed from current debuffs, so it matches the queued hit count only before any hit
        // has removed one.
        return GetHitCount();
    }

    public override string GetDescription(SkillInstance skillInstance)
    {

        CombinedStat getDescriptionDamage = GetDescriptionDamage(skillInstance);

        string cleanseCount = ColorCodes.InfoText(MaxCleanseCount);
        string damageValue = ColorCodes.InfoText(getDescriptionDamage.ValueInt);

        string targetString = GetTargetString(Action.TargetType);
        return Loca.TEXT_FORMAT("Cleanse up to {0} debuff stacks from this Monster to deal {1} damage to {2} for every stack cleansed.", cleanseCount, damageValue, targetString);

    }

}
