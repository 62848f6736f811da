/*
 * Applies one configured stat change to the instance's target while its skill conditions hold. Add
 * and Subtract run in the early stat pass, while the multiplier kinds and IncreaseByOtherStat run
 * in the late pass. Amounts scale by the instance Multiplier and, except for the buff-instance Add
 * path, by GetStackMultiplier, which counts buff stacks, level or attached summons. GetDescription
 * formats the change as tooltip text.
 */
using System;
using UnityEngine;

public class PassiveStatModifier : PassiveEffect
{
	public enum EModifyType
	{
		Add,
		Subtract,
		NegativeMultiplier,
		IncreaseByOtherStat,
		PositiveMultiplier,
		DiminishingMultiplier
	}

	public EStat Stat;

	public EModifyType ModifyType;

	public float Value;

	public bool MultiplyByStacks;

	public bool MultiplyByLevel;

	public bool MultiplyByAttachedSummons;

	[DrawIf("ModifyType", EModifyType.IncreaseByOtherStat, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public EStat OtherStat;

	public bool RequiresBuff;

	[DrawIf("RequiresBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject Buff;

	public bool FloorMultiplier;

	public bool DisplayAsTraitPrefix;

	public override void OnCalculateStats(PassiveInstance instance)
	{
		if (!CheckSkillConditions(instance, instance.Target))
		{
			return;
		}

		if (ModifyType == EModifyType.Add)
		{
			// As a buff instance, Add gives one entry per buff source, credited to that source,
			// and ignores GetStackMultiplier. For example, two sources with Value 2 give +4.
			if (instance is BuffInstance)
			{
				foreach (Monster buffSource in (instance as BuffInstance).BuffSources)
				{
					instance.Target.Stats.GetStat(Stat).Add(buffSource, instance.Owner, Value * instance.Multiplier);
				}
			}
			else
			{
				instance.Target.Stats.GetStat(Stat).Add(instance, Value * instance.Multiplier * GetStackMultiplier(instance));
			}
		}
		else if (ModifyType == EModifyType.Subtract)
		{
			instance.Target.Stats.GetStat(Stat).Add(instance, -Value * instance.Multiplier * GetStackMultiplier(instance));
		}
	}

	public override void OnCalculateStatsLate(PassiveInstance instance)
	{
		if (!CheckSkillConditions(instance, instance.Target))
		{
			return;
		}

		if (ModifyType == EModifyType.NegativeMultiplier)
		{
			// NegativeMultiplier compounds per stack: Value 0.1 with 3 stacks gives 0.9^3, about
			// 0.729. A count of 0 gives a factor of 1.
			instance.Target.Stats.GetStat(Stat).Add(instance, Mathf.Pow(1f - Value * instance.Multiplier, GetStackMultiplier(instance)), CombinedStat.EModifyType.Multiplier);
		}
		else if (ModifyType == EModifyType.PositiveMultiplier)
		{
			// PositiveMultiplier grows linearly: Value 0.1 with 3 stacks gives 1.3.
			instance.Target.Stats.GetStat(Stat).Add(instance, 1f + Value * instance.Multiplier * GetStackMultiplier(instance), CombinedStat.EModifyType.Multiplier);
		}
		else if (ModifyType == EModifyType.IncreaseByOtherStat)
		{
			// Adds a fraction of OtherStat's current Value. For example, an OtherStat of 50 with
			// Value 0.2 adds 10.
			instance.Target.Stats.GetStat(Stat).Add(instance, instance.Target.Stats.GetStat(OtherStat).Value * Value * instance.Multiplier * GetStackMultiplier(instance));
		}
		else if (ModifyType == EModifyType.DiminishingMultiplier)
		{
			// DiminishingMultiplier passes the compounded total: Value 0.1 with 2 stacks gives 1 -
			// 0.81 = 0.19.
			instance.Target.Stats.GetStat(Stat).Add(instance, 1f - Mathf.Pow(1f - Value * instance.Multiplier, GetStackMultiplier(instance)), CombinedStat.EModifyType.DiminishingMultiplier);
		}
	}

	public override string GetDescription(PassiveInstance instance)
	{
		switch (ModifyType)
		{
		case EModifyType.Add:
			return GetStatWithTooltip(Stat) + Loca.Space + "+" + (Value * instance.Multiplier);
		case EModifyType.Subtract:
			return GetStatWithTooltip(Stat) + Loca.Space + "+" + (Value * instance.Multiplier);
		case EModifyType.NegativeMultiplier:
			// Multiplier kinds show the value as a percent, so 0.1 is displayed as +10%.
			return GetStatWithTooltip(Stat) + Loca.Space + "+" + (Value * 100f * instance.Multiplier) + Loca.Percent;
		case EModifyType.IncreaseByOtherStat:
			return Loca.TEXT_FORMAT("Increases {0} by {1} of this Monster's {2}", Loca.GetStatName(Stat), (Value * 100f * instance.Multiplier) + Loca.Percent, Loca.GetStatName(OtherStat));
		case EModifyType.PositiveMultiplier:
		case EModifyType.DiminishingMultiplier:
			return GetStatWithTooltip(Stat) + Loca.Space + "+" + (Value * 100f * instance.Multiplier) + Loca.Percent;
		default:
			return string.Empty;
		}
	}

	private string GetStatWithTooltip(EStat stat)
	{
		return "{" + Loca.GetStatName(stat) + "}";
	}

	/// <summary>
	/// Counts as a crit enabler only when it modifies CritChance.
	/// </summary>
	public override bool IsCritEnabler()
	{
		return Stat == EStat.CritChance;
	}

	private float GetStackMultiplier(PassiveInstance instance)
	{
		float num = 0f;

		if (RequiresBuff)
		{
			// With RequiresBuff, MultiplyByStacks counts the target's stacks of the Buff prefab.
			// Otherwise any stack gives 1 and none gives 0, which switches the change off.
			if (MultiplyByStacks)
			{
				num = instance.Target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>());
			}
			else
			{
				num = ((instance.Target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) <= 0) ? 0 : 1);
			}
		}
		else if (MultiplyByStacks)
		{
			num = instance.Stacks;
		}
		else if (MultiplyByLevel)
		{
			num = instance.Target.Level;
		}
		else if (MultiplyByAttachedSummons)
		{
			num = instance.Target.AttachedSummons.Count;
		}
		else
		{
			num = 1f;
		}

		if (FloorMultiplier)
		{
			num = Mathf.Floor(num);
		}

		return num;
	}

	/// <summary>
	/// Every parameter scales by the skill instance's multiplier.
	/// </summary>
	public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex)
	{
		return instance.Multiplier;
	}
}
