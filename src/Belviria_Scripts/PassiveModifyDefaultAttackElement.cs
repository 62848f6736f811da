/*
 * Each stat calculation appends AdditonalDefaultAttackElement to the owner's extra default-attack
 * elements.
 */
using UnityEngine;

public class PassiveModifyDefaultAttackElement : PassiveEffect
{
	public EElement AdditonalDefaultAttackElement;
	
	public override void OnCalculateStats(PassiveInstance instance) {
		instance.Owner.Stats.DefaultAttackAdditionalElements.Add(AdditonalDefaultAttackElement);
	}
}
