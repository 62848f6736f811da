/// <summary>
/// Four kinds of meta upgrade, with Passive as the zero default value.
/// </summary>
public enum EMetaUpgradeType
{
    Passive,
    UnlockMonster,
    UnlockExplorationAbility,
    Decor,
}
