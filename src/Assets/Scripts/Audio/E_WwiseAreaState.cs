/// <summary>
/// Area states for Wwise: the reverb per area and, for the exploration areas, the area state.
/// </summary>
public enum E_WwiseAreaState
{
    None,
    PilgrimsRest,
    PilgrimagePath,
    PilgrimagePath_RestSite,
    AlchemicalWoods,
    AlchemicalWoods_RestSite,
    ForbiddenFortress,
    ForbiddenFortress_RestSite,
    ForgeDistrict,
    ForgeDistrict_RestSite,
    GardenDistrict,
    GardenDistrict_RestSite,
    UndergroundCistern,
    UndergroundCistern_RestSite,
}
