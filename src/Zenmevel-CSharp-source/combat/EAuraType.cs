/// <summary>
/// Enumerates the groups an aura can target; AllMonsters is the zero default.
/// </summary>
public enum EAuraType
{
    AllMonsters,
    Self,
    Allies,
    AlliedNonSummons,
    AlliedSummons,
    OtherAllies,
    OtherAlliedNonSummons,
    Enemies
}
