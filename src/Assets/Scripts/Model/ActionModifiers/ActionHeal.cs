/*
 * Restores health to resolved targets. It queues one HealQueueItem per target for each of
 * HealCount repeats, either at StartAction or, for IfEnemyIsKilled, when OnEnemyKilled is called.
 * CheckCondition filters targets both when an item is queued and again when it executes. Each
 * executed item counts up HealCounter, and HealMonster may turn a heal into a critical one.
 */
using System;
using UnityEngine;

public class ActionHeal : ActionModifier
{
	/// <summary>
	/// Base heal per entry; GetBaseHealAmount adds the caster's consumable extra healing to it.
	/// </summary>
	public int HealAmount = 1;

	public float ApplyDelay;

	/// <summary>
	/// Number of separate heal entries queued for every resolved target.
	/// </summary>
	public int HealCount = 1;

	public ActionHeal.EHealCondition Condition;

	[DrawIfAttribute("Condition", ActionHeal.EHealCondition.IfTargetHasBuff, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject Buff;

	public bool OverrideTarget;

	[DrawIfAttribute("OverrideTarget", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public ETargetType Target;

	/// <summary>
	/// Incremented for each executed heal item, even when HealMonster returns without healing.
	/// </summary>
	public int HealCounter
	{
		get;
		set;
	}

    public override void StartAction()
	{
		if (this.Condition != ActionHeal.EHealCondition.IfEnemyIsKilled)
		{
			this.QueueHeals();
		}
	}

	protected void QueueHeals()
	{
		// Each pass calls AddQueueEntryPerTarget again, so HealCount 2 on three allies queues six
		// heals.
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

	public void OnEnemyKilled()
	{
		if (this.Condition == ActionHeal.EHealCondition.IfEnemyIsKilled)
		{
			this.QueueHeals();
		}
	}

	private bool CheckCondition(Monster target)
	{
		if (this.Condition == ActionHeal.EHealCondition.IfTargetHasAnyDebuff)
		{
			return target.BuffManager.TotalDebuffCount > 0;
		}
		if (this.Condition == ActionHeal.EHealCondition.NotFullHealth)
		{
			return target.Stats.HealthPercent < 1f;
		}
		// None and IfEnemyIsKilled always pass; IfTargetHasBuff passes only when the target holds
		// at least one stack of Buff.
		return this.Condition != ActionHeal.EHealCondition.IfTargetHasBuff || target.BuffManager.GetBuffStacks(this.Buff.GetComponent<Buff>()) > 0;
	}

	public void AddHealsForMonster(Monster target, float delay)
	{
		if (this.CheckCondition(target))
		{
			// The amount is fixed at queue time from the caster's current bonuses.
			this.AddHealToQueue(target, this.GetBaseHealAmount(base.Action.Caster), base.Action.GetActionQueueTime(target, delay, 0.4f, 0.15f));
		}
	}

	public void AddHealToQueue(Monster target, int healAmount, float healTime)
	{
		ActionHeal.HealQueueItem healQueueItem = new ActionHeal.HealQueueItem();
		healQueueItem.Target = target;
		healQueueItem.healAmount = healAmount;
		base.Action.AddToActionQueue(healQueueItem, healTime);
	}

	private int GetBaseHealAmount(Monster caster)
	{
		return this.HealAmount + caster.SkillManager.GetConsumableExtraHealing(this);
	}

	private void HealMonster(Monster monster, int healAmount)
	{
		// Checked again because the target's state can change between queuing and execution.
		if (!this.CheckCondition(monster))
		{
			return;
		}
		if (monster.SkillManager.BlocksActionEffect(base.Action))
		{
			return;
		}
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
			// The random roll is skipped in preview, so previews show a crit only when it is
			// guaranteed or forced.
			if (!flag && !CombatStateManager.Instance.IsPreview)
			{
				flag = (UnityEngine.Random.Range(0f, 1f) < base.Action.Caster.Stats.CritChance.Value);
			}
		}
		if (flag)
		{
			// A crit multiplies the heal by 1.5 and then adds CritDamageBonus: a heal of 4 becomes
			// 6 plus that bonus.
			combinedStat.MultiplyEverythingOnStack(1.5f);
			combinedStat.Add(base.Action.Caster.Stats.CritDamageBonus);
		}
		monster.Heal(base.Action.Caster, base.Action, combinedStat, true, flag, false);
	}


	public override string GetDescription(SkillInstance skillInstance)
	{
		// The displayed number includes the owner's HealBonus, which HealMonster does not add
		// itself.
		string text = ColorCodes.InfoText(this.GetBaseHealAmount(skillInstance.Owner) + skillInstance.Owner.Stats.HealBonus.ValueInt);
		string text2 = this.GetTargetString(this.OverrideTarget ? this.Target : skillInstance.Action.TargetType, false);
		if (this.Condition == ActionHeal.EHealCondition.IfTargetHasAnyDebuff)
		{
			text2 = Loca.TEXT_FORMAT("{0} with a debuff", new object[]
			{
				text2
			});
		}
		else if (this.Condition == ActionHeal.EHealCondition.IfTargetHasBuff)
		{
			text2 = Loca.TEXT_FORMAT("{0} with {1}", new object[]
			{
				text2,
				this.Buff.GetComponent<Buff>().GetName(true)
			});
		}
		else
		{
			if (this.Condition == ActionHeal.EHealCondition.NotFullHealth)
			{
				return Loca.TEXT_FORMAT("Additionally heals each ally that doesn’t have full health for {0} x {1}.", new object[]
				{
					ColorCodes.InfoText(this.HealCount.ToString()),
					text
				});
			}
			// With no ActionDamageIncreasingPermanently component, this case falls through to the
			// generic heal wording below.
			if (this.Condition == ActionHeal.EHealCondition.IfEnemyIsKilled)
			{
				ActionDamageIncreasingPermanently component = base.GetComponent<ActionDamageIncreasingPermanently>();
				if (component != null)
				{
					return Loca.TEXT_FORMAT("If this action kills an enemy: Heals {0} for {1} and increases this action’s damage by {2}.", new object[]
					{
						text2,
						text,
						ColorCodes.InfoText(component.DamageIncrease)
					}) + Loca.Space + ColorCodes.Sidenote(Loca.TEXT("For the rest of the run."));
				}
			}
		}
		if (this.HealCount > 1)
		{
			return Loca.TEXT_FORMAT("Heals {0} for {1} x {2}.", new object[]
			{
				text2,
				ColorCodes.InfoText(this.HealCount.ToString()),
				text
			});
		}
		// Cleansing text is shown only for a single heal on a buff-conditioned target, alongside
		// an ActionRemoveBuff component.
		if (this.Condition == ActionHeal.EHealCondition.IfTargetHasBuff && base.GetComponent<ActionRemoveBuff>() != null)
		{
			return Loca.TEXT_FORMAT("Heals {0} for {1} and cleanses {2} [debuffs] from them.", new object[]
			{
				text2,
				text,
				ColorCodes.InfoText(base.GetComponent<ActionRemoveBuff>().BuffAmount)
			});
		}
		return Loca.TEXT_FORMAT("Heals {0} for {1}.", new object[]
		{
			text2,
			text
		});
	}
	public enum EHealCondition
	{
		None,
		IfTargetHasAnyDebuff,
		NotFullHealth,
		IfTargetHasBuff,
		IfEnemyIsKilled
	}

	public class HealQueueItem : ActionQueueItem
	{
		public int healAmount;

		public override void Execute(BaseAction action)
		{
			ActionHeal component = action.GetComponent<ActionHeal>();
			component.HealMonster(this.Target, this.healAmount);
			int healCounter = component.HealCounter;
			component.HealCounter = healCounter + 1;
		}
	}
}
