/// <summary>
/// After a non-damaging action's effects, queues a support attack from the owner against the
/// best-rated opposing monster. In preview the Damage hit lands at once. Otherwise the owner's
/// state records the target and instance, the current trigger's finish is handed to this effect,
/// and the pre-action VFX is finished. IsFinished stays false until SupportAttackDamage runs.
/// </summary>
public class PassiveSupportAttacks : PassiveEffect
{
	public float Damage = 3f;

	private bool isFinished;

	public override bool IsFinished => isFinished;

	protected override bool HasAttackVFX => true;

	public override void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
	{
		if (action.IsActionSubType(EActionSubType.NonDamagingAction))
		{
			// isFinished is a single field on this component, cleared on each queue and set again
			// by SupportAttackDamage.
			isFinished = false;
			QueueTrigger(StartSupportAttack, instance, instance.Owner, TriggerPrioDamage).IgnoreSubDelay = true;
		}
	}

	private void StartSupportAttack(Monster owner, PassiveInstance instance, int param)
	{
		// Targets are rated by ExtraHitTargetMonsterRating against the owner's current action.
		Monster target = Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(instance.Owner), (monster) => ExtraHitTargetMonsterRating(owner.State.CurrentAction, monster));

		if (CombatStateManager.Instance.IsPreview)
		{
			SupportAttackDamage(instance, target);

			return;
		}

		(owner.CurrentTrigger as PassiveStackTrigger).FinishOverride = this;
		owner.State.IsDoingSupportAttack = true;
		owner.State.ActionTarget = target;
		owner.State.SupportAttack = instance;
		owner.State.FinishPreActionVFX();
	}

	public void SupportAttackDamage(PassiveInstance instance, Monster target)
	{
		BaseAction currentAction = CombatStateManager.Instance.CurrentAction;
		// The hit is marked finished even when there is no current action, so IsFinished becomes
		// true without any damage dealt.
		isFinished = true;

		if (currentAction != null)
		{
			instance.Owner.HitEnemy(target, currentAction, new CombinedStat(instance, Damage), currentAction.Elements, instance.Source, instance);
		}
	}
}
