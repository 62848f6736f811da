/// <summary>
/// Lowers the target's weakness modifier by WeaknessReduction. If the target is on the opposite
/// side from the owner and carries the buff from the Buff prefab, it also adds
/// AdditionalDamageTaken.
/// </summary>
public class PassiveSensitivity : PassiveEffect
{
	public int WeaknessReduction = 1;

	public int AdditionalDamageTaken = 2;

	public UnityEngine.GameObject Buff;

	public override void OnCalculateStats(PassiveInstance instance)
	{
		instance.Target.Stats.WeaknessModifier.Add(instance, -WeaknessReduction);

		if (instance.Target.BelongsToPlayer != instance.Owner.BelongsToPlayer && instance.Target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) > 0)
		{
			instance.Target.Stats.DamageTakenModifier.Add(instance, AdditionalDamageTaken);
		}
	}
}
