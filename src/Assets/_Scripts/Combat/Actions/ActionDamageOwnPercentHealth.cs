/*
 * Deals one hit to a single Monster target for a share of the summon owner's MaxHealth, rounded
 * up, so a 47 max-health owner at 0.20 gives 9.4, then 10. The caster is cast to Summon, so it
 * must be one. OnHit wipes the damage that has built up on the hit and sets it back to that share,
 * so other damage modifiers applied before this call are dropped. Only the base per-target bonus
 * is then added on top.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionDamageOwnPercentHealth : ActionDamage
{
    public float HealthPercent = .20f;

    protected override void FillDamageQueue()
    {

        List<EElement> hitElements = Action.Elements;
        Monster monster = (Monster)Action.Target;
        AddDamageToQueue(monster, Action, Mathf.CeilToInt((((Summon)Action.Caster).SummonOwner.MaxHealth) * HealthPercent), Action.GetActionQueueTime(monster, ApplyDelay, BetweenHitsDelay, MultipleEnemiesDelay), hitElements, 0);
    }

    public override void OnHit(Referenceable source, CombinedStat damage, Monster target)
    {
        // Clearing first means the hit deals the health share plus the per-target bonus only,
        // whatever was added earlier.
        damage.Clear(0f);
        damage.Add(Action.Caster, source, Mathf.CeilToInt(((Summon)Action.Caster).SummonOwner.MaxHealth * HealthPercent), CombinedStat.EModifyType.Add, EVariableResetType.Never);

        base.OnHit(source, damage, target);

    }

    public override int GetVFXSpawnCount()
    {
        return 1;
    }
    public override string GetDescription(SkillInstance skillInstance)
    {

        // The percentage is truncated to a whole number, so 0.20 shows as 20.
        return Loca.TEXT_FORMAT("Then deals [Earth]/[Water] damage to target enemy equal to {0}% of the attached monster’s current health, rounded up.", (int)(HealthPercent * 100));
    }

}
