/// <summary>
/// Kinds of floating number shown over a monster, plus plain text.
/// </summary>
public enum EDamageNumberType
{
    Damage,
    Heal,
    Shield,
    Buff,
    Debuff,
    Mana,
    Corruption,
    CleanseCorruption,
    Text
}
