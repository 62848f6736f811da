/*
 * Marks the target's stats as affected by incubation on every calculation, and adds a ×2 modifier
 * to damage-over-time ticks from the configured Debuff prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveIncubation : PassiveEffect
{
	public GameObject Debuff;
	
	public override void OnCalculateStats(PassiveInstance instance) {
		instance.Target.Stats.AffectedByIncubation = true;
	}
	
	public override void OnDotDamage(PassiveInstance instance, Buff buff, CombinedStat damage, Monster triggerMonster, List<EElement> elements) {
		if (buff.gameObject == Debuff) {
			// The modifier never resets, so it stays on that damage stat.
			damage.Add(instance, 2f, CombinedStat.EModifyType.Multiplier, EVariableResetType.Never);
		}
	}
}
