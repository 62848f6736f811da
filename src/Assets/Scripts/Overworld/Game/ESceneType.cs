public enum ESceneType
{
    MainMenu,
    PilgrimsRest,
    Exploration,
    RestSite,
    Tutorial,
    Combat,
    /// <summary>
    /// Older name of the combat scene type, still checked by the damage numbers.
    /// </summary>
    Game = Combat,
}
