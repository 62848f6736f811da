/// <summary>
/// Adds DamageIncrease to the holder's damage taken modifier, and on each aether purge generates
/// one aether of the purged element for the holder, delayed by 0.3.
/// </summary>
public class PassiveAetherFiend : PassiveEffect
{
    public int DamageIncrease = 1;

    public override void OnPurgeAether(PassiveInstance instance, EElement purgedAether, Monster target, BaseAction purgeAction)
    {
        CombatController.Instance.GetAether(instance.Target).GenerateAether(instance.Target, new Aether(purgedAether, 1), 0.3f);
    }

    public override void OnCalculateStats(PassiveInstance instance)
    {
        instance.Target.Stats.DamageTakenModifier.Add(instance, DamageIncrease);
    }
}
