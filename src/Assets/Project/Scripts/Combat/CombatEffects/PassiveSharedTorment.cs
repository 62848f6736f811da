/// <summary>
/// For each stack of a debuff the target gains, gives one stack of the same debuff to a random
/// other monster, credited to the target. Preview skips this.
/// </summary>
public class PassiveSharedTorment : PassiveEffect
{
	public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
	{
		if (IsPreview()) return;

		if (buff.BuffType == EBuffType.Debuff)
		{
			for (int i = 0; i < stacks; i++)
			{
				Monster random = Utils.DetermineRandom(CombatController.Instance.AllMonsters, monster => monster != instance.Target);

				random.BuffManager.AddBuff(buff, instance.Target, instance.Source, 1);
			}
		}
	}
}
