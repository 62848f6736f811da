/*
 * Queues, per target and after ApplyDelay, a call that applies corruption with the configured
 * amounts, action count and color, and the description is a placeholder text.
 */
using UnityEngine;

public class ActionApplyCorrupted : ActionModifier
{
	public float ApplyDelay;

	public int AmountOfActionsChosen = 3;

	public int CorruptionAmount = 5;

	public int CorruptionAmountFreeAction = 5;

	public Color CorruptionColor;

	public bool UseIrregularActionSourceForCorruptionSource;

	public override void StartAction()
	{
		AddQueueEntryPerTarget(AddCorruptedApplicationToQueue, Action.Target, ApplyDelay);
	}

	public void AddCorruptedApplicationToQueue(Monster target, float delay)
	{
		Action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ApplyCorrupted), target, action.GetActionQueueTime(target, delay));
	}

	private void ApplyCorrupted(BaseAction action, Monster target)
	{
		// The corruption source is the caster, or the owner of the caster's irregular action
		// source when UseIrregularActionSourceForCorruptionSource is set.
		target.ApplyCorrupted(UseIrregularActionSourceForCorruptionSource ? action.Caster.State.IrregularActionSource.Owner : action.Caster, CorruptionAmount, CorruptionAmountFreeAction, AmountOfActionsChosen, CorruptionColor);
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		return "You should not be able to see this. Please report";
	}
}
