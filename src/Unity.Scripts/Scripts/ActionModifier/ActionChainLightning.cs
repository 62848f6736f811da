/*
 * On each critical hit, queues one extra damage hit against an enemy picked by a rating that
 * favours low health. Enemies already hit score lowest, and the hit list persists until
 * ClearPreview empties it.
 */
using System.Collections.Generic;

public class ActionChainLightning : ActionModifier
{
	public int Damage = 1;

	public int Hits = 1;

	private List<Monster> triggeredOnTarget = new List<Monster>();

	public override void OnCriticalHit(Monster target)
	{
		Monster monster = Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(Action.Caster), (Monster monster) => MonsterRateMethod(monster));
		if (monster != null)
		{
			DamageQueueItem queueItem = new DamageQueueItem(Action.Caster, monster, Damage, Action.Elements, Action);
			Action.AddToActionQueue(queueItem);
			triggeredOnTarget.Add(monster);
		}
	}

	/// <summary>
	/// Example: a living enemy at 30 health rates 99970 and one at 80 rates 99920, a dead enemy
	/// rates 0, and an enemy already hit rates -1.
	/// </summary>
	private float MonsterRateMethod(Monster monster)
	{
		if (triggeredOnTarget.Contains(monster))
		{
			return -1f;
		}
		if (monster.CurrentHealth <= 0)
		{
			return 0f;
		}
		return 100000 - monster.CurrentHealth;
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		CombinedStat combinedStat = new CombinedStat();
		combinedStat.Add(skillInstance.Owner, Action, Damage, CombinedStat.EModifyType.Add);
		skillInstance.Owner.Stats.GetDamageBonus(combinedStat, Action.Elements);
		// The damage shown includes the owner's damage bonus for the action's elements.
		return Loca.TEXT_FORMAT("{{On Crit:}} Deal {0} x {1} additional hit to the enemy with least health.", Hits, ColorCodes.InfoText(combinedStat.ValueInt));
	}

	public override void ClearPreview()
	{
		triggeredOnTarget.Clear();
	}
}
