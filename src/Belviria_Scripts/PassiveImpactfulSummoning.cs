/*
 * When a summon appears, stores its elements and queues one trigger that hits each opposing
 * monster for Damage with them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveImpactfulSummoning : PassiveEffect
{
	public int Damage = 5;
	private List<EElement> summonElements;
	
	public override void OnSummon(PassiveInstance instance, Monster target, Monster summon) {
		// Kept in a field because the queued callback gets only target, instance and param; a
		// later summon overwrites it.
		summonElements = summon.SkillManager.GetElements(EMonsterShift.Auto);
		QueueTrigger(DealDamage, instance, CombatController.Instance.GetOppositeMonsterList(instance.Owner), TriggerPrioDamage, 0, 1, false, true);
	}

	private void DealDamage(Monster target, PassiveInstance instance, int param) {
		// Skipped if the owner died before the trigger ran.
		if (!instance.Owner.IsDead)
			instance.Owner.HitEnemy(target, null, new CombinedStat(instance, Damage, EVariableResetType.Never), summonElements, GetComponent<BaseSkill>());
	}
}
