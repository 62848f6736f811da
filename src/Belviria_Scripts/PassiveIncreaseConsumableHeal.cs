/*
 * Adds HealIncrease only to consumable heals whose action ID matches the action on the configured
 * Consumable prefab; a null heal or any other heal adds 0.
 */
using UnityEngine;

public class PassiveIncreaseConsumableHeal : PassiveEffect
{
	public int HealIncrease;
	public GameObject Consumable;
	public override int GetConsumableExtraHealing(PassiveInstance instance, ActionHeal actionHeal) {
		if (actionHeal == null)
			return 0;
		
		if (actionHeal.Action.ActionType == EActionType.Consumable &&
		    actionHeal.Action.ID == this.Consumable.GetComponent<Consumable>().Action.GetComponent<BaseAction>().ID)
			return HealIncrease;
		
		return 0;
	}
}
