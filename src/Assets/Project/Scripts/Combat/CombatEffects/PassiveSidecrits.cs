/// <summary>
/// Makes a hit critical exactly when its source ID matches the BaseAction ID on either sidekick
/// attack prefab.
/// </summary>
public class PassiveSidecrits : PassiveEffect
{
	public UnityEngine.GameObject SidekickAttack;

	public UnityEngine.GameObject SidekickAttackDouble;

	public override bool IsHitCritical(PassiveInstance instance, BaseAction action, Monster target, Referenceable source)
	{
		return source.ID == SidekickAttack.GetComponent<BaseAction>().ID || source.ID == SidekickAttackDouble.GetComponent<BaseAction>().ID;
	}
}
