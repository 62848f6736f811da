/// <summary>
/// Categories under which a monster's worthiness is counted, from damage to boss bonus.
/// </summary>
public enum WorthinessType
{
    DamageDealt,
    SupportDamage,
    DamageHealed,
    DamagePrevented,
    ActionsPrevented,
    AetherGenerated,
    CombatDuration,
    BossBonus
}
