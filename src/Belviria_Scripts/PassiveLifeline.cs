/*
 * For each heal reported to OnHealTarget whose target is not the owner, heals the owner for
 * HealAmount of it, floored; 0.25 of 10 gives 2.
 */
using UnityEngine;

public class PassiveLifeline : PassiveEffect
{
	public float HealAmount = 0.25f;

	public override void OnHealTarget(PassiveInstance instance, Referenceable source, Monster target, CombinedStat healAmount)
	{
		if (target != instance.Owner) {
			instance.Owner.Heal(instance.Owner, instance.Source, new CombinedStat(instance, Mathf.FloorToInt(healAmount.Value * HealAmount), EVariableResetType.Never), true);
		}
	}
}
