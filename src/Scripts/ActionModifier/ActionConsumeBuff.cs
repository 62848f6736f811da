/*
 * Removes stacks of a configured buff as an extra cost of an action, in one of three modes: one
 * stack at a time spread across enemies, a fixed count from the target, or up to a count from the
 * target. Start does the removal when Unity starts the component. Enemy mode defers each
 * single-stack removal through the action queue to ConsumeStack, while both target modes remove at
 * once. CanUseAction and CanUseActionOnTarget allow use only when enough stacks exist for the
 * chosen mode, and GetDescription builds the matching tooltip sentence.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionConsumeBuff : ActionModifier
{
	public enum EConsumeType
	{
		ConsumeFromEnemies,
		ConsumeFromTarget,
		ConsumeUpToAmountFromTarget
	}

	public GameObject ConsumeBuff;

	public int ConsumeStacks;

	public EConsumeType ConsumeType;

	public int StacksConsumed { get; set; }

	private void Start()
	{
		// Records each enemy picked so far, so that repeated picks in the loop can be scored
		// lower.
		List<Monster> pickedTargets = new List<Monster>();
		if (ConsumeType == EConsumeType.ConsumeFromEnemies)
		{
			for (int i = 0; i < ConsumeStacks; i++)
			{
				// Each enemy is rated as its stacks minus how often it was already picked this
				// loop. For example, an enemy with 3 stacks picked once rates 2, so an enemy with
				// 2 stacks now ties it.
				Monster monster = Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(Action.Caster), (Monster monster) => (float)monster.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) - (float)pickedTargets.FindAll((Monster m) => m == monster).Count);
				if (monster != null)
				{
					pickedTargets.Add(monster);
					// Removal is not done here but queued at that monster's queue time, and
					// ConsumeStack removes one stack per queued entry.
					Action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ConsumeStack), monster, Action.GetActionQueueTime(monster));
				}
			}
		}
		else if (ConsumeType == EConsumeType.ConsumeFromTarget)
		{
			(Action.Target as Monster).BuffManager.RemoveBuff(ConsumeBuff.GetComponent<Buff>(), ConsumeStacks);
		}
		else if (ConsumeType == EConsumeType.ConsumeUpToAmountFromTarget)
		{
			Monster monster2 = Action.Target as Monster;
			// Clamps to what the target actually has: with ConsumeStacks 3 and 2 stacks present,
			// StacksConsumed becomes 2 and 2 are removed.
			StacksConsumed = Mathf.Min(ConsumeStacks, monster2.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()));
			monster2.BuffManager.RemoveBuff(ConsumeBuff.GetComponent<Buff>(), StacksConsumed);
		}
	}

	public override bool CanUseAction(Monster monster)
	{
		if (ConsumeType == EConsumeType.ConsumeFromEnemies)
		{
			int num = 0;
			foreach (Monster oppositeMonster in CombatController.Instance.GetOppositeMonsters(monster))
			{
				num += oppositeMonster.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>());
			}
			// Sums stacks over all enemies, because Start takes stacks one at a time from any
			// enemy and not all from one.
			return num >= ConsumeStacks;
		}
		if (ConsumeType == EConsumeType.ConsumeFromTarget || ConsumeType == EConsumeType.ConsumeUpToAmountFromTarget)
		{
			// The candidate pool is allies for SingleAlly or SelfOrOwner targeting and enemies
			// otherwise, and a single qualifying candidate is enough.
			foreach (Monster item in Action.TargetType == ETargetType.SingleAlly || Action.TargetType == ETargetType.SelfOrOwner ? CombatController.Instance.GetAlliedMonsters(monster) : CombatController.Instance.GetOppositeMonsters(monster))
			{
				// The up-to mode needs only one stack, while the fixed mode needs the full
				// ConsumeStacks.
				int num2 = ((ConsumeType == EConsumeType.ConsumeFromTarget) ? ConsumeStacks : 1);
				if (item.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) >= num2)
				{
					return true;
				}
			}
			return false;
		}
		// Any other consume type puts no stack requirement on use.
		return true;
	}

	public override bool CanUseActionOnTarget(Monster caster, Monster target)
	{
		if (ConsumeType == EConsumeType.ConsumeFromTarget || ConsumeType == EConsumeType.ConsumeUpToAmountFromTarget)
		{
			int num = ((ConsumeType == EConsumeType.ConsumeFromTarget) ? ConsumeStacks : 1);
			return target.BuffManager.GetBuffStacks(ConsumeBuff.GetComponent<Buff>()) >= num;
		}
		return true;
	}

	private void ConsumeStack(BaseAction action, Monster target)
	{
		target.BuffManager.RemoveBuff(ConsumeBuff.GetComponent<Buff>(), 1);
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		string text = ColorCodes.InfoText(ConsumeStacks) + Loca.Space + ConsumeBuff.GetComponent<Buff>().GetName(true);
		string targetString = GetTargetString(skillInstance.Action.TargetType);
		switch (ConsumeType)
		{
		case EConsumeType.ConsumeFromEnemies:
			return Loca.TEXT_FORMAT("Consumes {0} among enemies as additional cost.", text);
		case EConsumeType.ConsumeFromTarget:
			return Loca.TEXT_FORMAT("Consumes {0} on {1} as additional cost.", text, targetString);
		case EConsumeType.ConsumeUpToAmountFromTarget:
			return Loca.TEXT_FORMAT("Consumes up to {0} on {1} as additional cost.", text, targetString);
		default:
			return string.Empty;
		}
	}
}
