/*
 * Grants a caster a random buff from PossibleBuffs after a regular action, at most once per team
 * until the round-start reset. It also scales the owner's damage and evasion by the number of
 * debuffs across all monsters, and recalculates the owner's stats whenever a debuff arrives or
 * leaves. The per-team limit rests on the SchadenfreudeTrigger variable: ApplyEffect writes it,
 * and HasTriggeredForTeam scans the caster's allies for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSchadenfreude : PassiveEffect
{
	public List<GameObject> PossibleBuffs;
	public int Stacks = 2;
	public int BonusPerDebuffStacks = 15;
	public int DamageBonus = 1;
	public float EvasionBonus = 0.1f;

	public override List<GameObject> AppliedBuffs => PossibleBuffs;

	public override bool IsAddedToTriggerStack()
	{
		return false;
	}

	public override void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
	{
		// Irregular actions never trigger this. Any ally already holding the flag blocks every
		// later caster on that team until the round-start reset.
		if (!action.Caster.State.IsIrregularAction && !HasTriggeredForTeam(instance, action.Caster))
		{
			QueueTrigger(ApplyEffect, instance, action.Caster, TriggerPrioBuff);
		}
	}

	protected void ApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		// In preview this returns before writing the flag, so no flag is set and no random buff is
		// granted.
		if (IsPreview()) return;

		// The flag is stored per this instance and per receiving monster, which is why
		// HasTriggeredForTeam has to check every ally of the caster.
		CombatVariablesManager.Instance.SetVariable(instance, target, "SchadenfreudeTrigger", 1).ResetType = EVariableResetType.OnRoundStart;

		GameObject random = Utils.DetermineRandom(PossibleBuffs);
		target.BuffManager.AddBuff(random.GetComponent<Buff>(), instance.Owner, instance.Source, Stacks);
	}

	private bool HasTriggeredForTeam(PassiveInstance instance, Monster monster)
	{
		foreach (Monster ally in CombatController.Instance.GetAlliedMonsters(monster))
		{
			if (CombatVariablesManager.Instance.GetVariable(instance, ally, "SchadenfreudeTrigger") > 0)
			{
				return true;
			}
		}

		return false;
	}

	public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
	{
		if (buff.BuffType == EBuffType.Debuff)
		{
			// The global debuff count changed, so recalculate to refresh the bonus in
			// OnCalculateStats.
			instance.Owner.Stats.Calculate(true);
		}
	}

	public override void OnLoseBuff(PassiveInstance instance, Buff buff, int stacks)
	{
		if (buff.BuffType == EBuffType.Debuff)
		{
			instance.Owner.Stats.Calculate(true);
		}
	}

	public override void OnCalculateStats(PassiveInstance instance)
	{
		if (instance.Target == instance.Owner)
		{
			// A player-owned monster that is missing from PlayerMonsters gets no bonus and no
			// displayed count.
			if (instance.Target.BelongsToPlayer && !CombatController.Instance.PlayerMonsters.Contains(instance.Target))
			{
				return;
			}

			int num = 0;

			foreach (Monster monster in CombatController.Instance.AllMonsters)
			{
				num += monster.BuffManager.TotalDebuffCount;
			}

			// Integer division: 31 debuffs at 15 per step gives 2 steps, which means +2 damage and
			// evasion of 1 - 0.9^2 = 0.19.
			int num2 = num / BonusPerDebuffStacks;

			if (num2 > 0)
			{
				instance.Owner.Stats.DamageModifier.Add(instance, num2 * DamageBonus);
				instance.Owner.Stats.Evasion.Add(instance, 1f - Mathf.Pow(1f - EvasionBonus, num2), CombinedStat.EModifyType.DiminishingMultiplier);
			}

			// The raw total is stored for display even when it is below one step.
			CombatVariablesManager.Instance.SetVariable(instance, instance.Owner, "DebuffCount", num).IsDisplayed = true;
		}
	}
}
