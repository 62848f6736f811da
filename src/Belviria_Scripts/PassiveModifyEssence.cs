/*
 * Triggered effect that adds or removes Delta essence once per trigger. It acts on the summon
 * target itself or, with ApplytoAttachedSummons, on every summon attached to the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveModifyEssence : PassiveTriggeredEffect
{
	public enum EEssenceModifier {
		Add,
		Remove
	}

	public EEssenceModifier EssenceModifier;
	public int Delta;
	public bool ApplytoAttachedSummons;

	protected override int GetTriggerCount(PassiveInstance instance) {
		return 1;
	}

	protected override float TriggerPriority {
		get {
			return TriggerPrioDamage;
		}
	}
	
	protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param) {
		// With ApplytoAttachedSummons, a target with attached summons qualifies, and a summon
		// target also passes even with none attached, in which case ApplyEffect changes nothing.
		return target.IsSummon || (ApplytoAttachedSummons && target.AttachedSummons.Count > 0);
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param) {
		int essenceDelta = GetEssenceDelta();
		
		// The cast in the other branch relies on CanTriggerForTarget admitting only summons when
		// ApplytoAttachedSummons is false.
		if (ApplytoAttachedSummons)
			foreach (Summon s in target.AttachedSummons)
				s.ModifyEssence(essenceDelta);
		else
			((Summon)target).ModifyEssence(essenceDelta);
	}

	private int GetEssenceDelta() {
		if (EssenceModifier == EEssenceModifier.Add)
			return Delta;
		else if (EssenceModifier == EEssenceModifier.Remove)
			return -Delta;
		
		// Reached only by a value outside Add and Remove; logs it and changes essence by 0.
		Debug.LogError("Invalid Essence Modifier: "+ EssenceModifier.ToString());
		return 0;
	}
}
