/*
 * Holds a ManaReduction fraction, default 0.3; its OnCalculateStats override makes no stat change.
 */
using UnityEngine;

public class PassiveManaDonor : PassiveEffect
{
	public float ManaReduction = 0.3f;

	public override void OnCalculateStats(PassiveInstance instance)
	{
	}
}
