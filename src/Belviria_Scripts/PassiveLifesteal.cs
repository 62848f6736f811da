/*
 * After each enemy hit that comes from an action, heals that action's caster for a flat
 * LifestealAmount, whatever the damage.
 */
using System.Collections.Generic;

public class PassiveLifesteal : PassiveEffect
{
	public int LifestealAmount = 1;

	public override void OnPostHitEnemy(PassiveInstance instance, BaseAction action, Monster target, CombinedStat damage, bool isCritical, List<EElement> elements) {
		if (action != null)
			action.Caster.Heal(action.Caster, instance.Source, new CombinedStat(instance, LifestealAmount, EVariableResetType.Never), false);
	}
}
