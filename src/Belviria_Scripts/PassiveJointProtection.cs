/*
 * When TriggerBuff triggers, queues one shield trigger for both the passive's target and the owner
 * of the triggering skill, each receiving ShieldAmount shield.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveJointProtection : PassiveEffect
{
	public int ShieldAmount = 4;
	public GameObject TriggerBuff;
	
	public override void OnTriggerBuff(PassiveInstance instance, Buff buff, SkillInstance triggerSource) {
		if (buff == TriggerBuff.GetComponent<Buff>()) {
			MonsterList targets = new MonsterList();
			targets.Monsters = new List<Monster>();
			targets.Monsters.Add(instance.Target);
			targets.Monsters.Add(triggerSource.Owner);
			
			QueueTrigger(ShieldTarget, instance, targets, TriggerPrioShield, 0, 1, false, true);
		}
	}

	public void ShieldTarget(Monster target, PassiveInstance instance, int param) {
		target.AddShield(instance.Owner, instance.Source, new CombinedStat(instance, ShieldAmount, EVariableResetType.Never), true);
	}

	public override float GetParameterBonus(SkillInstance instance, int parameterIndex) {
		// Returns the owner's ShieldBonus for every parameter index, not just one.
		return instance.Owner.Stats.ShieldBonus.ValueInt;
	}
}
