/*
 * Each stat calculation lowers the target's regeneration heal bonus by RegenerationReduction.
 * Whenever the target gains the configured Buff, it adds that buff once more.
 */
using UnityEngine;

public class PassiveLongLived : PassiveEffect
{
	public GameObject Buff;
	public int RegenerationReduction = 2;

	public override void OnCalculateStats(PassiveInstance instance) {
		instance.Target.Stats.RegenerationHealBonus.Add(instance, -RegenerationReduction, CombinedStat.EModifyType.Add);
	}

	public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source) {
		if (buff.gameObject == Buff)
			instance.Target.BuffManager.AddBuff(buff, instance.Owner, instance.Source);
	}
}
