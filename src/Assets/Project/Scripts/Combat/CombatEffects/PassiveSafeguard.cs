/*
 * Tops a monster's shield up to ShieldThreshold at turn end by queueing a shield trigger. The
 * CanApplyEffect override reports true only while the shield is below that value.
 */
using UnityEngine;

public class PassiveSafeguard : PassiveEffect
{
	public int ShieldThreshold = 7;

	protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		return target.Shield < ShieldThreshold;
	}

	public override void OnTurnEnd(PassiveInstance instance)
	{
		QueueTrigger(ShieldTrigger, instance, instance.Target, TriggerPrioShield);
	}

	public void ShieldTrigger(Monster target, PassiveInstance instance, int param)
	{
		// Adds only the gap, so the shield lands exactly on the threshold. For example, threshold
		// 7 and shield 3 gives 4.
		target.AddShield(instance.Owner, instance.Source, new CombinedStat(instance, ShieldThreshold - target.Shield, EVariableResetType.Never));
	}
}
