/*
 * Turns the target's dodge-buff stacks into a chance to dodge hits. After a non-free action,
 * holding at least ExtraTurnThreshold stacks queues an extra turn, which spends stacks.
 */
using UnityEngine;

public class PassiveHaste : PassiveEffect
{
	public float DodgeChance = 0.08f;
	public int ExtraTurnThreshold = 5;

	public override bool OnTryDodging(PassiveInstance instance, BaseAction action, CombinedStat damage) {
		if (IsPreview())
			return false;
		
		// Each stack dodges on its own at DodgeChance, so the chance is 1 − (1 −
		// DodgeChance)^stacks; 3 stacks at 0.08 give about 22%. Dodged damage is credited to the
		// owner's Worthiness.
		if (Random.Range(0f, 1f) > Mathf.Pow(1 - DodgeChance, instance.Target.BuffManager.GetBuffStacks(Prefabs.Instance.DodgeBuff.GetComponent<Buff>()))) {
			instance.Owner.Worthiness.DamagePrevented += damage.Value;
			return true;
		}
		
		return false;
	}

	public override void OnActionFinished(PassiveInstance instance, BaseAction action) {
		if (action.IsFreeAction() || instance.Target.State.IsIrregularAction || !instance.Target.State.CanReactivateTurn)
			return;
		
		if (instance.Target.BuffManager.GetBuffStacks(Prefabs.Instance.DodgeBuff.GetComponent<Buff>()) >= ExtraTurnThreshold)
			QueueTrigger(ApplyExtraTurn, instance, instance.Target, TriggerPrioHaste, 0, 1, false, true);
		
		return;
	}

	protected void ApplyExtraTurn(Monster target, PassiveInstance instance, int param) {
		target.State.ReactivateTurn();

		target.Turn.FinishedTurn = false;
		target.State.UsedFreeAction = false;
		target.BuffManager.RemoveBuff(Prefabs.Instance.DodgeBuff.GetComponent<Buff>(), 5, true);
	}
}
