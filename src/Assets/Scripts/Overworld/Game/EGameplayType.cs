/// <summary>
/// Lists the gameplay types: normal gameplay and the combat and exploration prototypes.
/// </summary>
public enum EGameplayType
{
    NormalGameplay,
    CombatPrototype,
    ExplorationPrototype,
}
