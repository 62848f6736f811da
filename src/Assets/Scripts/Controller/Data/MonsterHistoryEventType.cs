/// <summary>
/// Kinds of MonsterHistoryEvent kept in the biome history: loss, replacement or rebirth.
/// </summary>
public enum MonsterHistoryEventType
{
    Loss,
    Replacement,
    Rebirth
}
