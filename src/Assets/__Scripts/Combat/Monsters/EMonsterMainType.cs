/// <summary>
/// A monster's main type: attacker, support or full support.
/// </summary>
public enum EMonsterMainType
{
    Attacker,
    Support,
    FullSupport
}
