/*
 * Triggered effect for non-player targets not staggered this turn: it removes poise of the
 * target's highest-poise element and plays the matching per-element VFX.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveModifyPoise : PassiveTriggeredEffect
{
	public int Amount;

	protected override float TriggerDuration {
		get {
			return 0.5f;
		}
	}

	protected override float TriggerPriority {
		get {
			return TriggerPrioRemovePoise;
		}
	}

	protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param) {
		return !target.Turn.WasStaggered && !target.BelongsToPlayer;
	}

	protected override void ApplyEffect(Monster target, PassiveInstance instance, int param) {
		// Neutral means there is no element to remove, so ApplyEffect does nothing and
		// GetVFXForTarget returns null.
		EElement removedElement = target.Turn.GetHighestPoiseElement(true);
		if (removedElement != EElement.Neutral)
			target.Turn.RemovePoise(instance.Owner, null, false, 0, new List<EElement>() { removedElement });
	}

	protected override GameObject GetVFXForTarget(Monster target) {
		EElement removedElement = target.Turn.GetHighestPoiseElement(true);
		// VFXRemovePoise is indexed by the element's enum value.
		if (removedElement != EElement.Neutral)
			return Prefabs.Instance.VFXRemovePoise[(int)removedElement];
		else return null;
	}
}
