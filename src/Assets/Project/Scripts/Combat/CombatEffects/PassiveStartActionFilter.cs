/*
 * While the owner has at most one action, an action may be rolled only if it matches both
 * ActionType and ActionSubType. With AppliesSpecificBuff set, its ActionApplyBuff must also apply
 * Buff. Non-action skills pass always, and every skill passes once the owner has more actions.
 */
using System;
using UnityEngine;

public class PassiveStartActionFilter : PassiveEffect
{
	public EActionType ActionType;

	public EActionSubType ActionSubType;

	public bool AppliesSpecificBuff;

	[DrawIf("AppliesSpecificBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject Buff;

	public override bool CanRollSkill(PassiveInstance instance, BaseSkill skill)
	{
		if (instance.Owner.SkillManager.Actions.Count <= 1 && skill is BaseAction)
		{
			BaseAction action = skill as BaseAction;

			if (AppliesSpecificBuff)
			{
				ActionApplyBuff actionApplyBuff = action.GetComponent<ActionApplyBuff>();

				if (actionApplyBuff == null)
				{
					return false;
				}

				if (!actionApplyBuff.AppliesBuff(Buff))
				{
					return false;
				}
			}
			return action.IsActionType(ActionType) && action.IsActionSubType(ActionSubType);
		}

		return true;
	}
}
