/// <summary>
/// Six terrain kinds for tile surfaces, Grass the zero value, Water last.
/// </summary>
public enum TileTerrainType
{
    Grass,
    Sand,
    Path,
    Stone,
    Wood,
    Water
}
