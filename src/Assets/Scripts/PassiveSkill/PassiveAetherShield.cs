/// <summary>
/// Shields the owner whenever aether is consumed or generated, queuing a trigger whose shield is
/// the aether total times ConversionRatio; with ratio 0.5, consuming 4 aether shields 2. Both
/// events use the shield trigger priority.
/// </summary>
public class PassiveAetherShield : PassiveEffect
{
    public float ConversionRatio = 1.0f;

    public override void OnConsumeAether(PassiveInstance instance, Aether consumedAether, SkillInstance action)
    {
        QueueTrigger(TriggerShield, instance, instance.Owner, TriggerPrioShield, consumedAether.TotalCurrentAether);
    }
    
    public override void OnGenerateAether(PassiveInstance instance, Aether aether, float delay)
    {
        QueueTrigger(TriggerShield, instance, instance.Owner, TriggerPrioShield, aether.TotalCurrentAether);
    }
    
    private void TriggerShield(Monster target, PassiveInstance instance, int param)
    {
        var stat = new CombinedStat(instance, param * ConversionRatio);
        target.AddShield(instance.Owner, instance.Source, stat);
    }
}
