/// <summary>
/// Queues, after ApplyDelay, a call that casts the action's target to Chernobog and runs its
/// Transformation; the description is empty.
/// </summary>
public class ActionChernobogTransformation : ActionModifier
{
	public float ApplyDelay = 1f;

	public override void StartAction()
	{
		Action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(Transform), (Monster)Action.Target, ApplyDelay);
	}

	private void Transform(BaseAction action, Monster target)
	{
		((Chernobog)target).Transformation();
	}

	public override string GetDescription(SkillInstance skillInstance)
	{
		return "";
	}
}
