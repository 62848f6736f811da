/*
 * Triggered effect that shields non-Aethermancer targets, with a trigger count of ShieldCount. The
 * amount is flat, or scales with the target's stacks of one buff prefab or of one buff type.
 * GetFinalShieldAmount computes the base amount. ApplyEffect multiplies it by instance.Multiplier
 * and wraps it in a CombinedStat built from the owner and source. GetParameterBonus reports the
 * owner's ShieldBonus as an integer on parameter index 1.
 */
using UnityEngine;

public class PassiveGrantShield : PassiveTriggeredEffect
{
	public enum EShieldType {
		Normal,
		PerBuff,
		PerBuffType,
	}
	
	public EShieldType ShieldType;
	public int ShieldAmount = 1;
	public int ShieldCount = 1;

	[DrawIfAttribute("ShieldType", EShieldType.PerBuff, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject BuffToScaleWith;
	
	[DrawIfAttribute("ShieldType", EShieldType.PerBuffType, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public EBuffType BuffTypeToScaleWith;
	
	protected override int GetTriggerCount(PassiveInstance instance) {
		return ShieldCount;
	}
	
	protected override float TriggerPriority {
		get {
			return TriggerPrioShield;
		}
	}
	
	protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param) {
		return !target.IsAethermancer;
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param) {
		// With ShieldAmount 2, three stacks of BuffToScaleWith and Multiplier 1.5, the target gets
		// 2 × 3 × 1.5 = 9 shield.
		target.AddShield(instance.Owner, instance.Source, new CombinedStat(instance.Owner, instance.Source, GetFinalShieldAmount(target, instance, CombatStateManager.Instance.CurrentAction) * instance.Multiplier), true);
	}
	
	public override float GetParameterBonus(SkillInstance instance, int parameterIndex) {
		// A missing owner, stats or ShieldBonus yields 0 rather than a null dereference.
		if (instance.Owner == null ||
		    instance.Owner.Stats == null ||
		    instance.Owner.Stats.ShieldBonus == null)
			return 0;

		if (parameterIndex == 1)
			return instance.Owner.Stats.ShieldBonus.ValueInt;
		else
			return 0;
	}

	private int GetFinalShieldAmount(Monster target, PassiveInstance instance, BaseAction action) {
		// PerBuff and PerBuffType read the target's current stacks at apply time; zero stacks
		// gives a shield of 0.
		if (ShieldType == EShieldType.PerBuff)
			return target.BuffManager.GetBuffStacks(BuffToScaleWith.GetComponent<Buff>()) * ShieldAmount;
		else if (ShieldType == EShieldType.PerBuffType)
			return target.BuffManager.GetBuffTypeStacks(BuffTypeToScaleWith) * ShieldAmount;
		else
			return ShieldAmount;
	}
}
