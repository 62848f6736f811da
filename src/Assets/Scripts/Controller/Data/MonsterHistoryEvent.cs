using System;

/// <summary>
/// Something that happened to a monster of the team during a zone (lost in combat, replaced, reborn); saved in the biome history.
/// </summary>
[Serializable]
public class MonsterHistoryEvent
{
    public MonsterHistoryEventType Type;
    public int MonsterID;
    public EMonsterShift Shift;

    public MonsterHistoryEvent(MonsterHistoryEventType type, int monsterID, EMonsterShift shift)
    {
        Type = type;
        MonsterID = monsterID;
        Shift = shift;
    }
}
