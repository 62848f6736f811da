/*
 * Each stat calculation appends Element to the owner's extra default-attack aether, increase ×
 * Multiplier times; 2 × 1.5 appends it three times.
 */
using UnityEngine;

public class PassiveGrantSpecificAether : PassiveEffect
{
	public EElement Element;
	public int increase;
	
	public override void OnCalculateStats(PassiveInstance instance) {
		for (int i=0; i < increase * instance.Multiplier; i++)
			instance.Owner.Stats.DefaultAttackAdditionalAetherToAdd.Add(Element);
	}
}
