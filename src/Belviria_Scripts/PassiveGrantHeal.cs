/*
 * Triggered effect that heals non-Aethermancer targets, with a trigger count of HealCount. The
 * amount is flat, scaled by the target's stacks of PerBuff, or scaled by the summed essence of
 * summons attached to the target. ApplyEffect multiplies it by instance.Multiplier.
 * GetParameterBonus exposes the owner's HealBonus on parameter index 1.
 */
using UnityEngine;

public class PassiveGrantHeal : PassiveTriggeredEffect
{
	public enum EHealType {
		Normal,
		PerBuff,
		PerSummonsEssence
	}

	public EHealType HealType;
	public int HealAmount;
	public int HealCount = 1;
	
	[DrawIf("HealType", EHealType.PerBuff, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject PerBuff;
	
	protected override int GetTriggerCount(PassiveInstance instance) {
		return HealCount;
	}
	
	protected override float TriggerPriority {
		get {
			return TriggerPrioHeal;
		}
	}
	
	protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param) {
		return !target.IsAethermancer;
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param) {
		BaseAction currentAction = CombatStateManager.Instance.CurrentAction;
		
		target.Heal(instance.Owner, instance.Source, new CombinedStat(instance, GetHealAmount(instance, target) * instance.Multiplier), true);
	}

	private int GetHealAmount(PassiveInstance instnace, Monster target) {
		// With 3 stacks of PerBuff and HealAmount 2 the heal is 6; with no stacks it is 0.
		if (HealType == EHealType.PerBuff)
			return target.BuffManager.GetBuffStacks(PerBuff.GetComponent<Buff>()) * HealAmount;
		else if (HealType == EHealType.PerSummonsEssence) {
			int totalEssence = 0;
			
			// Two attached summons holding 4 and 1 essence with HealAmount 3 give 15.
			foreach (Summon s in target.AttachedSummons)
				totalEssence += s.CurrentEssence;
			
			return totalEssence * HealAmount;
		} else
			return HealAmount;
	}

	public override float GetParameterBonus(SkillInstance instance, int parameterIndex) {
		// A missing owner, stats or HealBonus yields a bonus of 0 instead of a null dereference.
		if (instance.Owner == null ||
		    instance.Owner.Stats == null ||
		    instance.Owner.Stats.HealBonus == null)
			return 0;

		if (parameterIndex == 1)
			return instance.Owner.Stats.HealBonus.Value;
		else
			return 0;
	}
}
