/*
 * Holds an action type, refund amount and buff-prefab condition list; its OnActionFinished
 * override does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveManaRefund : PassiveEffect
{
	public EActionType ActionType;
	public float ManaRefundAmount;
	public List<GameObject> TargetBuffCondition;

	public override void OnActionFinished(PassiveInstance instance, BaseAction action) {
	}
}
