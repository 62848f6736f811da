using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A passive effect that is queued on the combat timeline whenever its Trigger happens
/// (e.g. "On Retaliate: gain 2 Shield") and then applied to the monsters chosen by TargetType.
/// Subclasses define what is applied (ApplyEffect) and with which priority.
/// </summary>
public abstract class PassiveTriggeredEffect : PassiveEffect
{
	public enum ETriggerType
	{
		CombatEnd,
		OnRetaliate,
		OnReceiveBuff
	}

	[Header("Trigger")]
	public ETriggerType Trigger;
	public ETargetType TargetType = ETargetType.SelfOrOwner;

	[DrawIf("Trigger", ETriggerType.OnReceiveBuff, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject TriggerBuff;

	[Header("Action Filter")]
	public EActionType ActionType = EActionType.Any;
	public EActionSubType ActionSubType = EActionSubType.Any;
	public EElement ElementType = EElement.Any;
	public EDedicationType DedicationType = EDedicationType.Any;

	protected abstract float TriggerPriority { get; }

	protected abstract void ApplyEffect(Monster target, PassiveInstance instance, int param);

	protected virtual int GetTriggerCount(PassiveInstance instance)
	{
		return 1;
	}

	#region Triggers

	public override void OnCombatEnd(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.CombatEnd, instance, null, null);
	}

	public override void OnRetaliate(PassiveInstance instance, BaseAction action, Monster attacker)
	{
		PassiveStackTrigger trigger = TryTrigger(ETriggerType.OnRetaliate, instance, action, attacker);
		StartRetaliateVFX(instance, trigger);
	}

	public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
	{
		if (TriggerBuff == null || TriggerBuff.GetComponent<Buff>() == buff)
		{
			TryTrigger(ETriggerType.OnReceiveBuff, instance, null, source);
		}
	}

	#endregion

	private PassiveStackTrigger TryTrigger(ETriggerType triggerType, PassiveInstance instance, BaseAction action, Monster contextMonster)
	{
		if (Trigger != triggerType || (IsPreview() && !QueuePreviewTrigger))
		{
			return null;
		}

		ITargetable target = GetTargets(instance, action, contextMonster);
		if (target == null)
		{
			return null;
		}

		return QueueTrigger(ApplyEffect, instance, target, TriggerPriority, 0, GetTriggerCount(instance));
	}

	/// <summary>
	/// The monsters the effect is applied to. Lists are always copies, since queueing removes the monsters that can't be targeted.
	/// </summary>
	protected ITargetable GetTargets(PassiveInstance instance, BaseAction action, Monster contextMonster)
	{
		Monster self = instance.Target;
		switch (TargetType)
		{
			case ETargetType.SingleEnemy:
			case ETargetType.RandomEnemy:
				return DetermineTargetEnemy(instance, TargetType == ETargetType.SingleEnemy ? contextMonster : null, action);
			case ETargetType.SingleAlly:
				return contextMonster != null && contextMonster.BelongsToPlayer == self.BelongsToPlayer ? contextMonster : self;
			case ETargetType.AllEnemies:
				return CreateMonsterList(CombatController.Instance.GetOppositeMonsters(self), null);
			case ETargetType.AllAllies:
				return CreateMonsterList(CombatController.Instance.GetAlliedMonsters(self), null);
			case ETargetType.AllOtherAllies:
				return CreateMonsterList(CombatController.Instance.GetAlliedMonsters(self), self);
			case ETargetType.AllMonsters:
				return CreateMonsterList(CombatController.Instance.AllMonsters, null);
			default:
				return self;
		}
	}

	/// <summary>
	/// The enemy an effect aimed at "the enemy" hits: the monster involved in the trigger if it is an enemy still standing, otherwise a random enemy.
	/// </summary>
	protected virtual Monster DetermineTargetEnemy(PassiveInstance instance, Monster targetMonster, BaseAction action)
	{
		if (targetMonster != null && targetMonster.BelongsToPlayer != instance.Owner.BelongsToPlayer && !targetMonster.State.IsDeadOrNoHealth)
		{
			return targetMonster;
		}

		return Utils.DetermineRandom(CombatController.Instance.GetOppositeMonsters(instance.Owner), monster => !monster.State.IsDeadOrNoHealth);
	}

	private MonsterList CreateMonsterList(List<Monster> monsters, Monster excludedMonster)
	{
		MonsterList monsterList = new MonsterList
		{
			Monsters = new List<Monster>()
		};

		foreach (Monster monster in monsters)
		{
			if (monster != excludedMonster)
			{
				monsterList.Monsters.Add(monster);
			}
		}

		return monsterList.Monsters.Count > 0 ? monsterList : null;
	}
}
