/// <summary>
/// Game states for Wwise (stg_gameState).
/// </summary>
public enum E_WwiseGameState
{
    MainMenu,
    Exploration,
    Combat,
    Paused,
    PilgrimsRest,
    RestSite,
    Cutscene,
}
