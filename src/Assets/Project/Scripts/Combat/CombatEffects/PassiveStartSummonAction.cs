/*
 * After the summon owner's action queue empties, adds a timeline trigger and a pause so the summon
 * runs its second action as an irregular action. The target is picked with preference for the
 * owner's target, and the timeline then waits for that action to finish.
 */
using System;

public class PassiveStartSummonAction : PassiveEffect
{
	public override void OnActionQueueEmpty(PassiveInstance instance, BaseAction action)
	{
		if (action.Caster.State.DoesntCountsAsAction)
		{
			return;
		}

		// The cast requires the owner to be a Summon, and actions that do not count as actions are
		// ignored.
		if (action.Caster == (instance.Owner as Summon).SummonOwner)
		{
			CombatTimeline.Instance.AddCombatTrigger(StartSummonAction, action.Caster, action.Target as Monster, instance, 0f, TriggerPrioSummonAttack).IsSummonAction = true;
			CombatTimeline.Instance.AddPause(0f, -1, TriggerPrioSummonAttack);
		}
	}

	private void StartSummonAction(Monster summonOwner, Monster preferredTarget, PassiveInstance instance)
	{
		// Index 1 requires the summon to have at least two actions.
		SkillInstance skillInstance = instance.Owner.SkillManager.Actions[1];

		// An enemy-targeting action is skipped once no enemies remain.
		if (skillInstance.Action.IsTargetingEnemies && CombatController.Instance.Enemies.Count == 0)
		{
			return;
		}

		ITargetable targetable = instance.Owner.AI.PickTarget(skillInstance.Action, null, preferredTarget);
		instance.Owner.State.StartIrregularAction(instance, skillInstance.Action, targetable);
		CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(summonOwner, instance.Owner));
	}
}
