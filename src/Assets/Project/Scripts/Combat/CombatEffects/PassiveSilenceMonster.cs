/// <summary>
/// Forbids every action of Spell type; all other actions stay usable.
/// </summary>
public class PassiveSilenceMonster : PassiveEffect
{
	public override bool CanUseAction(PassiveInstance instance, BaseAction action)
	{
		if (action.ActionType == EActionType.Spell)
		{
			return false;
		}

		return true;
	}
}
