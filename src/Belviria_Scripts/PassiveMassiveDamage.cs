/*
 * Each stat calculation adds 2 max health per target level, and CritDamageIncrease crit damage for
 * each HealthNeededPerIncrease of the target's MaxHealth.
 */
using UnityEngine;

public class PassiveMassiveDamage : PassiveEffect
{
	public int MaxHealthPerLevel = 2;
	
	public int CritDamageIncrease = 1;
	public int HealthNeededPerIncrease = 20;

	public override void OnCalculateStats(PassiveInstance instance) {
		instance.Target.Stats.MaxHealth.Add(instance, 2 * instance.Target.Level, CombinedStat.EModifyType.Add);
		instance.Target.Stats.GetStat(EStat.CritDamageBonus).Add(instance, CritDamageIncrease * (instance.Target.MaxHealth / HealthNeededPerIncrease), CombinedStat.EModifyType.Add);
	}
}
