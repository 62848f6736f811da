/*
 * Whenever a damaging action starts while the owner holds ConsumedBuff, one stack is consumed and
 * a flag variable is set to 1. OnCalculateStats reads the flag to add crit damage, crit chance and
 * damage bonuses. OnActionFinished clears the flag after any action. With StealAether, it also
 * queues purging one aether of any element from the action's target and generating it for the
 * owner.
 */
using UnityEngine;

public class PassiveLevitate : PassiveEffect
{
	public Buff ConsumedBuff;
	public float CritChanceBonus;
	public float CritDamageBonus;
	public float DamageBonus;
	public bool StealAether;

	public override void OnActionStarted(PassiveInstance instance, BaseAction action) {
		if (instance.Owner.BuffManager.GetBuffStacks(ConsumedBuff) > 0 && action.IsActionSubType(EActionSubType.DamagingAction, null)) {

			// The flag stays 1 only until the next OnActionFinished resets it to 0.
			CombatVariablesManager.Instance.SetVariable(instance, 1);

			instance.Owner.BuffManager.RemoveBuff(ConsumedBuff, 1, true);
			instance.Owner.TriggerManager.ShowTrigger(instance, 1);
			
			if (StealAether)
				QueueTrigger(StealBuff, instance, action.GetTargetMonster(true), TriggerPrioPurge, 0, 1, false, true);
		}
	}

	public override void OnActionFinished(PassiveInstance instance, BaseAction action) {
		CombatVariablesManager.Instance.SetVariable(instance, 0);
	}

	public override void OnCalculateStats(PassiveInstance instance) {
		if (CombatVariablesManager.Instance.GetVariable(instance) == 1) { 
			instance.Owner.Stats.CritDamageBonus.Add(instance, CritDamageBonus, CombinedStat.EModifyType.Add);
			// Crit chance uses a diminishing multiplier, while crit damage and damage are added
			// flat.
			instance.Owner.Stats.CritChance.Add(instance, CritChanceBonus, CombinedStat.EModifyType.DiminishingMultiplier);
			instance.Owner.Stats.DamageModifier.Add(instance, DamageBonus, CombinedStat.EModifyType.Add);
		}
	}
	
	private void StealBuff(Monster target, PassiveInstance instance, int param) {
		Aether stolenAether = CombatController.Instance.GetAether(target).PurgeAether(instance.Owner, target, CombatStateManager.Instance.CurrentAction, new Aether(EElement.Any, 1));
		// Whatever PurgeAether returns is passed to the owner's GenerateAether with 0.25 as its
		// last argument.
		CombatController.Instance.GetAether(instance.Owner).GenerateAether(instance.Owner, stolenAether, 0.25f);
	}
}
