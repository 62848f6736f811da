/*
 * Each stat calculation adds 2 max health per target level, and RegenerationHealIncrease
 * regeneration heal bonus for each HealthNeededPerIncrease of the target's MaxHealth.
 */
using UnityEngine;

public class PassiveMassiveRegeneration : PassiveEffect
{
	public int MaxHealthPerLevel = 2;
	
	public int RegenerationHealIncrease = 1;
	public int HealthNeededPerIncrease = 25;

	public override void OnCalculateStats(PassiveInstance instance) {
		instance.Target.Stats.MaxHealth.Add(instance, 2 * instance.Target.Level, CombinedStat.EModifyType.Add);
		instance.Target.Stats.RegenerationHealBonus.Add(instance, RegenerationHealIncrease * (instance.Target.MaxHealth / HealthNeededPerIncrease), CombinedStat.EModifyType.Add);
	}
}
