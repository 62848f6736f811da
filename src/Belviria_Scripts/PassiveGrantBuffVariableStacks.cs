/*
 * Raises the granted buff's stack count to the stacks of StackTypeBuff held by the owner, or
 * summed over its allies, times Multiplier.
 */
using UnityEngine;

public class PassiveGrantBuffVariableStacks : PassiveGrantBuff
{
	public enum EStackType {
		BuffCountOnOwner,
		BuffCountOnAllies
	}
	public EStackType StackType;
	public GameObject StackTypeBuff;
	public float Multiplier = 1f;

	protected override int GetStackCount(PassiveInstance instance) {
		if (StackType == EStackType.BuffCountOnOwner)
			return (int)(instance.Owner.BuffManager.GetBuffStacks(StackTypeBuff.GetComponent<Buff>()) * Multiplier);
		else if (StackType == EStackType.BuffCountOnAllies) {
			int stacks = 0;
			// Each ally's count is truncated on its own before summing: two allies with 3 stacks
			// at 0.5 give 1 + 1 = 2, not 3.
			foreach (Monster m in CombatController.Instance.GetAlliedMonsters(instance.Owner))
				stacks += (int)(m.BuffManager.GetBuffStacks(StackTypeBuff.GetComponent<Buff>()) * Multiplier);

			return stacks;
		}
		else
			return base.GetStackCount(instance);
	}
}
