/*
 * Keeps at most one pending modification per stat and applies them to the owner's stats during
 * stat calculation, with multiply and divide in the early pass and set, add and subtract in the
 * late pass. When no entries remain, one stack of the buff is removed from its owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PassiveStatChanger : PassiveEffect
{
	private Dictionary<EStat, Tuple<EModifyType, float>> changedStats;

	private void Start()
	{
		changedStats = new Dictionary<EStat, Tuple<EModifyType, float>>();
	}

	public void ModifyStat(EModifyType modifyType, EStat stat, float value)
	{
		// ModifyStat may be called before Start has run, so the table is created here if missing.
		if (changedStats == null)
		{
			changedStats = new Dictionary<EStat, Tuple<EModifyType, float>>();
		}

		// A repeated stat replaces the earlier type and value rather than stacking with it.
		if (changedStats.ContainsKey(stat))
		{
			changedStats[stat] = Tuple.Create(modifyType, value);
		}
		else
		{
			changedStats.Add(stat, Tuple.Create(modifyType, value));
		}
	}

	public void RemoveStatModification(BuffInstance instance, EStat stat)
	{
		changedStats.Remove(stat);
		CheckIfBuffRemains(instance);
	}

	public void CheckIfBuffRemains(BuffInstance instance)
	{
		// A missing or empty table means nothing is left to apply, so one stack of the buff goes.
		if (changedStats == null || changedStats.Count <= 0)
		{
			instance.Owner.BuffManager.RemoveBuff(instance.Buff, 1, false);
		}
	}

	public void Clear(BuffInstance instance)
	{
		if (changedStats != null)
		{
			changedStats.Clear();
		}

		// Unlike CheckIfBuffRemains, this removes a stack whether or not entries existed.
		instance.Owner.BuffManager.RemoveBuff(instance.Buff, 1, false);
	}

	public override void OnCalculateStats(PassiveInstance instance)
	{
		if (changedStats != null)
		{
			foreach (KeyValuePair<EStat, Tuple<EModifyType, float>> item in changedStats)
			{
				switch (item.Value.Item1)
				{
				case EModifyType.Multiply:
					instance.Owner.Stats.GetStat(item.Key).MultiplyEverythingOnStack(item.Value.Item2);
					break;
				case EModifyType.Divide:
					// Divide multiplies by the reciprocal, so a value of 4 multiplies by 0.25; a
					// value of 0 gives positive infinity in float arithmetic.
					instance.Owner.Stats.GetStat(item.Key).MultiplyEverythingOnStack(1f / item.Value.Item2);
					break;
				}
			}
		}
	}

	public override void OnCalculateStatsLate(PassiveInstance instance)
	{
		if (changedStats != null)
		{
			foreach (KeyValuePair<EStat, Tuple<EModifyType, float>> item in changedStats)
			{
				switch (item.Value.Item1)
				{
				case EModifyType.Set:
					instance.Owner.Stats.GetStat(item.Key).Clear(item.Value.Item2);
					break;
				case EModifyType.Add:
					instance.Owner.Stats.GetStat(item.Key).Add(instance.Owner, null, item.Value.Item2);
					break;
				case EModifyType.Subtract:
					// Subtract reuses Add with the negated value, so 5 is added as -5.
					instance.Owner.Stats.GetStat(item.Key).Add(instance.Owner, null, -item.Value.Item2);
					break;
				}
			}
		}
	}
}
