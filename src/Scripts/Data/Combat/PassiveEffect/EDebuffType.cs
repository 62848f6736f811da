/// <summary>
/// The three debuff types: poison, bleed and burn.
/// </summary>
public enum EDebuffType
{
    Poison,
    Bleed,
    Burn
}
