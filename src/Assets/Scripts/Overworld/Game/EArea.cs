public enum EArea
{
    None,
    Tutorial,
    PilgrimsRest,
    PilgrimagePath,
    PilgrimagePathTier2,
    ForbiddenFortress,
    GardenDistrict,
    Void,
    Aetherhold,
    StoryTeaser,
    ShopTutorial,
    Start,
    /// <summary>
    /// Any area of a run (used by dialogue requirements).
    /// </summary>
    Run,
}
