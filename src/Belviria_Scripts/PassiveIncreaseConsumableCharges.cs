/*
 * Returns AdditionalCharges as a max-charge bonus only for the consumable whose GameObject is the
 * configured Consumable; any other gets 0.
 */
using UnityEngine;

public class PassiveIncreaseConsumableCharges : PassiveEffect
{
	public GameObject Consumable;
	public int AdditionalCharges = 1;
	
	public override int GetConsumalbeMaxChargesModifier(PassiveInstance instance, ConsumableInstance consumable) {
		if (consumable.Consumable.gameObject == this.Consumable)
			return this.AdditionalCharges;
		else
			return 0;
	}
}
