/// <summary>
/// Summon filter: any summon, attacking summons or spellcasting summons.
/// </summary>
public enum ESummonType
{
    Any,
    AttackingSummons,
    SpellcastingSummons
}
