/// <summary>
/// Only carries a ShareChance setting and overrides no hooks.
/// </summary>
public class PassiveSummonSharing : PassiveEffect
{
    public float ShareChance;
}
