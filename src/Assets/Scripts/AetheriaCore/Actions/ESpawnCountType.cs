/// <summary>
/// Sources a spawn count can be taken from, such as hits, stacks or aether.
/// </summary>
public enum ESpawnCountType
{
    HitCount,
    StacksOnCaster,
    StacksOnTarget,
    StacksConsumed,
    StacksToBeApplied,
    AdditionallyConsumedAether,
    ShieldOnSelf,
    RemainingAether
}
