/// <summary>
/// Base stats of a monster shown in a stats view.
/// </summary>
public enum EBaseStat
{
    Health,
    Attack,
    Magic,
    Defense
}
