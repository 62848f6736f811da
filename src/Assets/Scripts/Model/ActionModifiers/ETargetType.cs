/// <summary>
/// Target choices for an action: single, group or random targets, and combinations that include the
/// caster.
/// </summary>
public enum ETargetType
{
    SingleEnemy,
    SingleAlly,
    SelfOrOwner,
    AllEnemies,
    AllAllies,
    AllMonsters,
    EnemyAndCaster,
    AllEnemiesAndCaster,
    AllOtherEnemies,
    AllOtherAllies,
    RandomEnemy,
    RandomEnemyAndAlly
}
