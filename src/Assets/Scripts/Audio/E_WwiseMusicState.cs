/// <summary>
/// Music states for Wwise (stg_musicState).
/// </summary>
public enum E_WwiseMusicState
{
    MainMenu,
    Exploration,
    Combat,
    CombatVictory,
    CombatChampion,
    CombatDeity,
    Paused,
    PilgrimsRest,
    RestSite,
    Cutscene,
}
