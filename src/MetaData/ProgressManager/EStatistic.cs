/// <summary>
/// Statistics tracked over all runs. Some count per ID (monster, monster type, NPC, area...), the others are a single number.
/// </summary>
public enum EStatistic
{
    MonstersRevived,
    EnemyMonsterKilled,
    PlayerMonsterKilledByMonster,
    RunDefeatedByEnemyMonster,
    SkillTypeLearned,
    SkillTypeUsed,
    TriggerTypeTriggered,
    MaverickSkillLearned,
    NPCInteraction,
    ItemsBoughtAtMerchant,
    GoldSpentAtMerchant,
    ElementalChallengeFailedCount,
    LurkerTeethSpent,
    MapZoneChoice,
    AreaVisitedCount,
    SmallEventUsedCount,
}
