/*
 * Heals resolved targets by an amount taken from the caster's current Corruption. StartAction
 * queues HealCount entries per target, and each HealQueueItem runs HealMonster when it executes
 * and counts up HealCounter. Healing has no target condition, but it can crit in the same way as
 * ActionHeal.
 */
using System;
using UnityEngine;

public class ActionHealScaledWithCorruption : ActionModifier
{
	public int HealAmount = 1;

	/// <summary>
	/// Corruption is multiplied by this value and the result is truncated: 3 Corruption at 2.5
	/// gives 7.5, which becomes 7.
	/// </summary>
	public float CorruptionMultiplier = 2.5f;

	public float ApplyDelay;

	/// <summary>
	/// Number of heal entries queued for every resolved target.
	/// </summary>
	public int HealCount = 1;

	public bool OverrideTarget;

	[DrawIfAttribute("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public ETargetType Target;

	public int HealCounter
	{
		get;
		set;
	}

    public override void StartAction()
	{
		this.QueueHeals();
	}

	protected void QueueHeals()
	{
		for (int i = 0; i < this.HealCount; i++)
		{
			if (this.OverrideTarget)
			{
				base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddHealsForMonster), this.Target, this.ApplyDelay, 0f);
			}
			else
			{
				base.AddQueueEntryPerTarget(new ActionModifier.AddQueueEntryFunction(this.AddHealsForMonster), base.Action.Target, this.ApplyDelay, 0f);
			}
		}
	}

	public void AddHealsForMonster(Monster target, float delay)
	{
		// Reads the caster's Corruption when the entry is queued, so later changes in Corruption
		// do not affect heals already queued.
		this.AddHealToQueue(target, this.GetBaseHealAmount(base.Action.Caster), base.Action.GetActionQueueTime(target, delay, 0.4f, 0.15f));
	}

	public void AddHealToQueue(Monster target, int healAmount, float healTime)
	{
		ActionHealScaledWithCorruption.HealQueueItem healQueueItem = new ActionHealScaledWithCorruption.HealQueueItem();
		healQueueItem.Target = target;
		healQueueItem.healAmount = healAmount;
		base.Action.AddToActionQueue(healQueueItem, healTime);
	}

	private int GetBaseHealAmount(Monster target)
	{
		// The parameter receives the caster, so it is the caster's Corruption that sets the
		// amount.
		return (int)((float)target.Stats.CurrentCorruption * this.CorruptionMultiplier);
	}

	private void HealMonster(Monster monster, int healAmount)
	{
		bool flag = false;
		CombinedStat combinedStat = new CombinedStat();
		combinedStat.Add(base.Action.Caster, base.Action, (float)healAmount, CombinedStat.EModifyType.Add, EVariableResetType.Never);

		if (base.Action.Caster.Stats.HasCriticalHeals)
		{
			if (base.Action.Caster.SkillManager.IsHitCritical(base.Action, monster, base.Action))
			{
				flag = true;
			}
			else if (base.Action.Caster.Stats.ForceCritical.ValueInt > base.Action.Caster.Stats.TempForceCritical)
			{
				flag = true;
				base.Action.Caster.Stats.TempForceCritical++;
			}
			if (!flag && !CombatStateManager.Instance.IsPreview)
			{
				// A crit is rolled at random only outside preview.
				flag = (UnityEngine.Random.Range(0f, 1f) < base.Action.Caster.Stats.CritChance.Value);
			}
		}
		if (flag)
		{
			// A crit multiplies the heal by 1.5 and then adds CritDamageBonus.
			combinedStat.MultiplyEverythingOnStack(1.5f);
			combinedStat.Add(base.Action.Caster.Stats.CritDamageBonus);
		}
		monster.Heal(base.Action.Caster, base.Action, combinedStat, true, flag, false);
	}


	public override string GetDescription(SkillInstance skillInstance)
	{
		string text = ColorCodes.InfoText(this.GetBaseHealAmount(skillInstance.Owner) + skillInstance.Owner.Stats.HealBonus.ValueInt);
		string text2 = this.GetTargetString(this.OverrideTarget ? this.Target : skillInstance.Action.TargetType, false);
		return "";
	}
	public class HealQueueItem : ActionQueueItem
	{
		public int healAmount;

		public override void Execute(BaseAction action)
		{
			ActionHealScaledWithCorruption component = action.GetComponent<ActionHealScaledWithCorruption>();
			component.HealMonster(this.Target, this.healAmount);
			int healCounter = component.HealCounter;
			// Incremented after every executed heal entry.
			component.HealCounter = healCounter + 1;
		}
	}
}
