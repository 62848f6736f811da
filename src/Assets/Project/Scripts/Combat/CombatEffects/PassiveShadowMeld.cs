/// <summary>
/// When a damaging action starts and any of its targets holds at least CheckedBuffStacks of
/// CheckedBuff, queues one stack of GainedBuff on the instance's target. The CanTriggerForTarget
/// override excludes Aethermancers.
/// </summary>
public class PassiveShadowMeld : PassiveEffect
{
	public Buff CheckedBuff;

	public int CheckedBuffStacks = 1;

	public Buff GainedBuff;

	protected override bool CanTriggerForTarget(Monster target, PassiveInstance instance, int param)
	{
		return !target.IsAethermancer;
	}

	public override void OnActionStarted(PassiveInstance instance, BaseAction action)
	{
		// A null action or a non-damaging action never triggers.
		if (action == null || !action.IsActionSubType(EActionSubType.DamagingAction))
		{
			return;
		}

		if (AttacksEnemyWithCheckedBuff(action))
		{
			QueueTrigger(ApplyEffect, instance, instance.Target, TriggerPrioBuff);
		}
	}

	private void ApplyEffect(Monster target, PassiveInstance instance, int param)
	{
		target.BuffManager.AddBuff(GainedBuff, instance.Owner, instance.Source, 1);
	}

	private bool AttacksEnemyWithCheckedBuff(BaseAction action)
	{
		if (action.Target is Monster)
		{
			return (action.Target as Monster).BuffManager.GetBuffStacks(CheckedBuff) >= CheckedBuffStacks;
		}

		// Any target that is not a single Monster is read as a MonsterList, and one qualifying
		// monster in it is enough.
		foreach (Monster monster in (action.Target as MonsterList).Monsters)
		{
			if (monster.BuffManager.GetBuffStacks(CheckedBuff) >= CheckedBuffStacks)
			{
				return true;
			}
		}

		return false;
	}
}
