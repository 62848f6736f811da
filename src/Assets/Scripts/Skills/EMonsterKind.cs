/// <summary>
/// Ranks a monster as normal, mini boss, boss or deity.
/// </summary>
public enum EMonsterKind
{
    Normal,
    MiniBoss,
    Boss,
    Deity
}
