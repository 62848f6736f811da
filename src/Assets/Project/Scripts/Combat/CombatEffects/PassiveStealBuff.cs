/*
 * A triggered effect that moves one stack of a random positive buff from the target to the owner.
 * It runs at purge priority and applies only to a target holding at least one buff stack. In
 * preview, chances below 1 count as zero, so only certain steals are previewed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class PassiveStealBuff : PassiveTriggeredEffect
{
	public int Stacks = 1;

	public float Chance = 1f;

	protected override float GetTriggerChance(SkillInstance instance)
	{
		if (Chance < 1f && CombatStateManager.Instance.IsPreview)
		{
			return 0;
		}

		return Chance;
	}

	protected override float TriggerPriority => PassiveEffect.TriggerPrioPurge;

	protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		if (target == null)
		{
			return false;
		}

		return target.BuffManager.GetBuffTypeStacks(EBuffType.Buff) > 0;
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		if (target == null)
		{
			return;
		}

		// Only buff instances of type Buff are candidates; debuffs are never taken.
		List<BuffInstance> list = target.BuffManager.Buffs.Where((x) => x.Buff.BuffType == EBuffType.Buff).ToList();

		if (list.Count <= 0)
		{
			return;
		}

		// Picks uniformly among the buff instances, because the integer overload of Range excludes
		// its upper bound.
		Buff buff = list[UnityEngine.Random.Range(0, list.Count)].Buff;
		target.BuffManager.RemoveBuff(buff, 1, false);
		instance.Owner.BuffManager.AddBuff(buff, instance.Owner, instance.Source, 1);
	}

	public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
	{
		// Parameter 1 scales only when Stacks is exactly 1, and every other parameter scales only
		// when Stacks exceeds 1.
		if (parameterIndex == 1)
		{
			if (Stacks != 1)
			{
				return 1f;
			}
		}
		else if (Stacks <= 1)
		{
			return 1;
		}

		return instance.Multiplier;
	}

	public override string GetDescription(PassiveInstance instance)
	{
		// The chance is truncated to a whole percent before scaling, so 0.25 with multiplier 2
		// shows 50%.
		return Loca.TEXT_FORMAT("{0} Chance to steal an enemy Buff on hit.", (int)(Chance * 100f) * instance.Multiplier + "%");
	}
}
