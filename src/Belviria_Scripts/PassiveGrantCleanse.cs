/*
 * Triggered effect that removes buffs from a target: stacks of one chosen Buff prefab, or random
 * buffs of an EBuffType (debuffs by default). It supplies the trigger chance, the target check and
 * the removal. instance.Multiplier scales either the trigger chance or the cleanse count, as
 * MultiplyCleanseAmountWithMultiplier picks, and GetParameterMultiplier reports that same choice
 * through parameter indexes 2 and 1.
 */
using UnityEngine;

public class PassiveGrantCleanse : PassiveTriggeredEffect
{
	public int CleanseCount = 1;
	public float CleanseChance = 1f;
	public bool MultiplyCleanseAmountWithMultiplier;
	
	public bool SpecificBuff;
	
	[DrawIf("SpecificBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public GameObject Buff;
	
	[DrawIf("SpecificBuff", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public bool CountsAsConsume;

	public bool AvoidUsingTurnStack;
	
	[DrawIf("SpecificBuff", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
	public EBuffType BuffType = EBuffType.Debuff;
	
	protected override float TriggerPriority {
		get {
			return TriggerPrioCleanse;
		}
	}
	
	protected override float GetTriggerChance(SkillInstance instance) {
		// A chance below 1 becomes 0 during a preview, so a preview shows no uncertain cleanse.
		if (CleanseChance < 1f && CombatStateManager.Instance.IsPreview)
			return 0f;

		// Multiplier goes into the chance only when it is not used for the count; chance 0.5 with
		// Multiplier 1.5 gives 0.75.
		if (!MultiplyCleanseAmountWithMultiplier) 
			return CleanseChance * instance.Multiplier;
		else
			return CleanseChance;
	}
	
	protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param) {
		// Aethermancers never qualify; anyone else needs at least one stack of the chosen buff or
		// type, so a cleanse with nothing to remove does not apply.
		if (target.IsAethermancer)
			return false;
		
		if (SpecificBuff) {
			if (target.BuffManager.GetBuffStacks(this.Buff.GetComponent<Buff>()) > 0)
				return true;
		} else if (target.BuffManager.GetBuffTypeStacks(BuffType) > 0)
			return true;
		
		return false;
	}

	public override float GetParameterMultiplier(SkillInstance instance, int parameterIndex) {
		// Index 2 pairs with the chance scaling and index 1 with the count scaling, matching the
		// branches in GetTriggerChance and ApplyEffect.
		if (parameterIndex == 2 && !MultiplyCleanseAmountWithMultiplier)
			return instance.Multiplier;
		if (parameterIndex == 1 && MultiplyCleanseAmountWithMultiplier)
			return instance.Multiplier;
		
		return 1f;
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param) {
		// Rounded to nearest: CleanseCount 2 with Multiplier 1.4 gives 2.8, which rounds to 3.
		int cleanseCount = MultiplyCleanseAmountWithMultiplier ? Mathf.RoundToInt(CleanseCount * instance.Multiplier) : CleanseCount;
		
		// A specific buff loses cleanseCount stacks in one call; a buff type instead gets one
		// RemoveRandomBuff call per count.
		if (SpecificBuff)
			target.BuffManager.RemoveBuff(this.Buff.GetComponent<Buff>(), cleanseCount, CountsAsConsume);
		else
			for (int i=0; i<cleanseCount; i++)
				target.BuffManager.RemoveRandomBuff(BuffType);
	}
}
