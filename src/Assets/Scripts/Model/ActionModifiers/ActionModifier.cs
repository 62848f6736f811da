/*
 * Base component for action modifiers that sit on the same GameObject as a BaseAction. Subclasses
 * override hooks such as StartAction, OnCancelEnemyAction and GetDescription. They queue their
 * effects through AddQueueEntryPerTarget, which turns an ETargetType or an ITargetable into one
 * callback per monster. GetTarget does the resolving, and GetTargetString supplies the matching
 * description wording.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActionModifier : MonoBehaviour
{
	/// <summary>
	/// Callback run once per resolved monster, given the delay at which that monster's entry should
	/// play.
	/// </summary>
	public delegate void AddQueueEntryFunction(Monster monster, float delay);

	protected BaseAction action;

	public BaseAction Action
	{
		get
		{
			// Resolved on demand as well, so it works when Action is read before Awake has run.
			if (this.action == null)
			{
				this.action = base.GetComponent<BaseAction>();
			}
			return this.action;
		}
	}

	public bool IsPreview()
	{
		return CombatStateManager.Instance.IsPreview;
	}

	protected virtual void Awake()
	{
		this.action = base.GetComponent<BaseAction>();
	}

	public virtual void ValidateID()
	{
	}

	public virtual bool CanUseAction(Monster monster)
	{
		return true;
	}

	public virtual bool CanUseActionOnTarget(Monster caster, Monster target)
	{
		return true;
	}

	public virtual string GetCantUseFeedback(Monster caster, Monster target)
	{
		return string.Empty;
	}

	public virtual void StartAction()
	{
	}

	public virtual void OnCriticalHit(Monster target)
	{
	}

	public virtual void OnCancelEnemyAction(Monster target)
	{
	}

	public virtual void SubtractAdditionalConsumedAether(Aether aether)
	{
	}

	protected void AddQueueEntryPerTarget(ActionModifier.AddQueueEntryFunction method, float delay, float perTargetDelay = 0f)
	{
		this.AddQueueEntryPerTarget(method, this.Action.Target, delay, perTargetDelay);
	}

	protected void AddQueueEntryPerTarget(ActionModifier.AddQueueEntryFunction method, ETargetType target, float delay, float perTargetDelay = 0f)
	{
		// Random target types are not resolved in preview, so they queue nothing there and no
		// random pick is made.
		if (this.IsPreview() && (target == ETargetType.RandomEnemy || target == ETargetType.RandomEnemyAndAlly))
		{
			return;
		}
		ITargetable targetable = this.Action.Caster;
		targetable = this.GetTarget(target, null);
		this.AddQueueEntryPerTarget(method, targetable, delay, perTargetDelay);
		// GetTarget resolves only the enemy part of these two types, so the caster is added as a
		// second call here.
		if (target == ETargetType.EnemyAndCaster || target == ETargetType.AllEnemiesAndCaster)
		{
			this.AddQueueEntryPerTarget(method, this.Action.Caster, delay, perTargetDelay);
		}
	}

	public virtual ITargetable GetTarget(ETargetType target, Monster originalTarget = null)
	{
		ITargetable targetable = null;
		if (target == ETargetType.AllAllies)
		{
			targetable = CombatController.Instance.GetAlliedMonsterList(this.Action.Caster);
		}
		else if (target == ETargetType.AllEnemies)
		{
			targetable = CombatController.Instance.GetOppositeMonsterList(this.Action.Caster);
		}
		else if (target == ETargetType.SingleEnemy)
		{
			// Keeps a given target only when it is on the opposite side from the caster; otherwise
			// a random opposing monster is chosen.
			if (originalTarget != null && this.Action.Caster.BelongsToPlayer != originalTarget.BelongsToPlayer)
			{
				return originalTarget;
			}
			targetable = Utils.DetermineRandom<Monster>(CombatController.Instance.GetOppositeMonsters(this.Action.Caster), null);
		}
		else if (target == ETargetType.SelfOrOwner)
		{
			// A summon acting on itself affects its owner.
			targetable = ((!this.action.Caster.IsSummon) ? this.action.Caster : (this.action.Caster as Summon).SummonOwner);
		}
		else if (target == ETargetType.AllMonsters)
		{
			targetable = CombatController.Instance.TargetAllMonsters;
		}
		else if (target == ETargetType.EnemyAndCaster)
		{
			targetable = this.Action.Target;
		}
		else if (target == ETargetType.AllEnemiesAndCaster)
		{
			targetable = CombatController.Instance.GetOppositeMonsterList(this.Action.Caster);
		}
		else if (target == ETargetType.AllOtherEnemies)
		{
			targetable = Utils.CreateAllOtherMonsterList(CombatController.Instance.GetOppositeMonsterList(this.Action.Caster), this.Action.Target as Monster);
		}
		else if (target == ETargetType.AllOtherAllies)
		{
			targetable = Utils.CreateAllOtherMonsterList(CombatController.Instance.GetAlliedMonsterList(this.Action.Caster), this.Action.Target as Monster);
		}
		else if (target == ETargetType.SingleAlly)
		{
			if (originalTarget != null && originalTarget.BelongsToPlayer == this.Action.Caster.BelongsToPlayer)
			{
				return originalTarget;
			}
			targetable = Utils.DetermineRandom<Monster>(CombatController.Instance.GetAlliedMonsters(this.Action.Caster), null);
		}
		else if (target == ETargetType.RandomEnemyAndAlly)
		{
			MonsterList monsterList = new MonsterList();
			monsterList.Monsters = new List<Monster>();
			// One random enemy and one random ally are picked, each from those that can gain buffs
			// and debuffs.
			monsterList.Monsters.Add(Utils.DetermineRandom<Monster>(CombatController.Instance.GetOppositeMonsters(this.Action.Caster), (Monster monster) => monster.CanGainBuffsAndDebuffs));
			monsterList.Monsters.Add(Utils.DetermineRandom<Monster>(CombatController.Instance.GetAlliedMonsters(this.Action.Caster), (Monster monster) => monster.CanGainBuffsAndDebuffs));
			targetable = monsterList;
		}
		else if (target == ETargetType.RandomEnemy)
		{
			targetable = Utils.DetermineRandom<Monster>(CombatController.Instance.GetOppositeMonsters(this.Action.Caster), null);
		}
		// Target types not handled above come back as null.
		return targetable;
	}

	protected void AddQueueEntryPerTarget(ActionModifier.AddQueueEntryFunction method, ITargetable targetable, float delay, float perTargetDelay = 0f)
	{
		Monster monster = targetable as Monster;
		if (monster != null)
		{
			// A single summon is redirected to its owner; monsters inside a list are passed on as
			// they are.
			method((!monster.IsSummon) ? monster : ((Summon)monster).SummonOwner, delay);
		}
		else
		{
			MonsterList monsterList = (MonsterList)targetable;
			int num = 0;
			for (int i = 0; i < monsterList.Monsters.Count; i++)
			{
				Monster monster2 = monsterList.Monsters[i];
				// Delays grow with the list position: a delay of 0.2 with a per-target delay of
				// 0.1 over three monsters gives 0.2, 0.3 and 0.4.
				method(monster2, delay + perTargetDelay * (float)num);
				num++;
			}
		}
	}

	public virtual string GetDescription(SkillInstance skillInstance)
	{
		return string.Empty;
	}

	public virtual bool ShouldAddNewLineBeforeDescription()
	{
		return true;
	}

	protected string GetTargetString(ETargetType targetType, bool isSummon = false)
	{
		switch (targetType)
		{
		case ETargetType.AllAllies:
			return Loca.TEXT("all allies");
		case ETargetType.AllEnemies:
			return Loca.TEXT("all enemies");
		case ETargetType.SelfOrOwner:
			// The isSummon flag changes only the SelfOrOwner wording.
			if (isSummon)
			{
				return Loca.TEXT("its attached monster");
			}
			return Loca.TEXT("self");
		case ETargetType.SingleAlly:
			return Loca.TEXT("target ally");
		case ETargetType.SingleEnemy:
			return Loca.TEXT("target enemy");
		case ETargetType.AllMonsters:
			return Loca.TEXT("all monsters");
		case ETargetType.EnemyAndCaster:
			return Loca.TEXT("target enemy and self");
		case ETargetType.AllEnemiesAndCaster:
			return Loca.TEXT("all enemies and self");
		case ETargetType.AllOtherEnemies:
			return Loca.TEXT("all other enemies");
		case ETargetType.AllOtherAllies:
			return Loca.TEXT("all other allies");
		case ETargetType.RandomEnemyAndAlly:
			return Loca.TEXT("random enemy and random ally");
		case ETargetType.RandomEnemy:
			return Loca.TEXT("random enemy");
		default:
			return string.Empty;
		}
	}

	public virtual void ClearPreview()
	{
	}
}
