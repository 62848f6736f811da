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
		CombatStart,
		RoundStart,
		TurnStart,
		TurnEnd,
		RoundEnd,
		CombatEnd,
		OnActionUsed,
		OnHitEnemy,
		OnCriticalHit,
		OnBeingHit,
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

	public override void OnCombatStart(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.CombatStart, instance, null, null);
	}

	public override void OnRoundStart(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.RoundStart, instance, null, null);
	}

	public override void OnTurnStart(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.TurnStart, instance, null, null);
	}

	public override void OnTurnEnd(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.TurnEnd, instance, null, null);
	}

	public override void OnRoundEnd(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.RoundEnd, instance, null, null);
	}

	public override void OnCombatEnd(PassiveInstance instance)
	{
		TryTrigger(ETriggerType.CombatEnd, instance, null, null);
	}

	public override void OnActionFinished(PassiveInstance instance, BaseAction action)
	{
		if (action != null && action.Caster == instance.Target && MatchesAction(action))
		{
			TryTrigger(ETriggerType.OnActionUsed, instance, action, action.Target as Monster);
		}
	}

	public override void OnHitEnemy(PassiveInstance instance, BaseAction action, Referenceable source, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements)
	{
		// hits caused by this effect itself don't trigger it again
		if (source != instance.Source && MatchesAction(action))
		{
			TryTrigger(ETriggerType.OnHitEnemy, instance, action, target);
		}
	}

	public override void OnTriggerCritical(PassiveInstance instance, BaseAction action, Monster target, CombinedStat currentValue)
	{
		if (MatchesAction(action))
		{
			TryTrigger(ETriggerType.OnCriticalHit, instance, action, target);
		}
	}

	public override void OnBeingHit(PassiveInstance instance, BaseAction action, CombinedStat damage)
	{
		if (MatchesAction(action))
		{
			TryTrigger(ETriggerType.OnBeingHit, instance, action, action != null ? action.Caster : null);
		}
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

	protected bool MatchesAction(BaseAction action)
	{
		if (action == null)
		{
			return ActionType == EActionType.Any && ActionSubType == EActionSubType.Any && ElementType == EElement.Any && DedicationType == EDedicationType.Any;
		}

		return action.IsActionType(ActionType, ActionSubType, ElementType, DedicationType);
	}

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
