/*
 * Lets the owner follow an ally's damaging action with a sidekick attack. When such an action
 * starts, a start VFX is parented to the owner. When its action queue empties, the owner begins an
 * irregular sidekick action on the action's target monster, a wait trigger is added to the
 * timeline, and the caster is flagged for the follow-up. Once that irregular action is
 * instantiated, the buff is triggered and one stack removed.
 */
using System;
using UnityEngine;

public class PassiveSidekick : PassiveEffect
{
	public GameObject SidekickAttack;
	public GameObject SidekickAttackDouble;
	public GameObject StartVFX;

	public override void OnActionStarted(PassiveInstance instance, BaseAction action)
	{
		// Neither hook does anything if the owner was staggered this turn or the caster is a
		// summon.
		if (instance.Owner.Turn.WasStaggered || action.Caster.IsSummon)
		{
			return;
		}

		if (action.Caster != instance.Owner && action.IsActionSubType(EActionSubType.DamagingAction)
			&& instance.Owner.SidekickVFX == null && !instance.Owner.State.DidAnAttack && !CombatStateManager.Instance.IsPreview)
		{
			instance.Owner.SidekickVFX = global::VFX.Play(StartVFX, instance.Owner);
			instance.Owner.SidekickVFX?.transform.SetParent(instance.Owner.transform);
		}
	}

	public override void OnActionQueueEmpty(PassiveInstance instance, BaseAction action)
	{
		if (instance.Owner.Turn.WasStaggered || action.Caster.IsSummon)
		{
			return;
		}

		if (action.Caster != instance.Owner && action.IsActionSubType(EActionSubType.DamagingAction)
			&& !CheckIfOtherMonsterIsDoingSidekick(instance.Owner) && !instance.Owner.State.DidAnAttack)
		{
			Monster targetMonster = action.GetTargetMonster(true);

			if (targetMonster != null)
			{
				// The caster's action instance is stored here so that IrregularActionInstanciated
				// can pass it to OnTriggerBuff.
				instance.Owner.State.SidekickTriggerSource = action.Caster.State.ActionInstance;
				instance.Owner.State.StartIrregularAction(instance, GetSidekickAction(instance.Owner), targetMonster, true);
				CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(instance.Owner));
				action.Caster.State.WillHaveSidekickFollowUp = true;

				if (!CombatStateManager.Instance.IsPreview)
				{
					global::VFX.Play(this.VFX, instance.Owner)?.transform.SetParent(instance.Owner.transform);
				}
			}

			// The start VFX is destroyed whether or not a target monster was found.
			if (instance.Owner.SidekickVFX != null)
			{
				UnityEngine.Object.Destroy(instance.Owner.SidekickVFX.gameObject);
			}
		}
	}

	public override void IrregularActionInstanciated(PassiveInstance instance, BaseAction action)
	{
		instance.Owner.SkillManager.OnTriggerBuff(instance.Buff, instance.Owner.State.SidekickTriggerSource);
		instance.Owner.BuffManager.RemoveBuff(instance.Buff, 1, true);
	}

	public bool CheckIfOtherMonsterIsDoingSidekick(Monster attacker)
	{
		foreach (Monster monster in CombatController.Instance.GetAlliedMonsters(attacker))
		{
			if (monster.State.IsDoingSidekickAttack)
			{
				return true;
			}
		}

		return false;
	}

	private BaseAction GetSidekickAction(Monster attacker)
	{
		GameObject sidekickPrefab = SidekickAttack;

		// Any positive DoubleSidekick variable on the attacker swaps in the double attack prefab.
		if (CombatVariablesManager.Instance.GetVariable(attacker, "DoubleSidekick") > 0)
		{
			sidekickPrefab = SidekickAttackDouble;
		}

		return sidekickPrefab.GetComponent<BaseAction>();
	}
}
