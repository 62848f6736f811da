using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Rule tile for the terrain painter that allows filtering by literal tiles and sets of allowed tiles
/// </summary>
[CreateAssetMenu(menuName = "2D/Tiles/TerrainRuleTile")]
public class TerrainRuleTile : RuleTile<TerrainRuleTile.Neighbor>
{
    public bool customField;
    public List<TileBase> AdditionalConnectingTiles;

    /// <summary>
    /// Accepts a match of a neighbouring tile if it is correct or is in the list of allowed tiles
    /// </summary>
    /// <param name="neighbor">The type of neighbour</param>
    /// <param name="tile">The tile to compare with</param>
    /// <returns>True if the tile is valid, false otherwise</returns>
    public override bool RuleMatch(int neighbor, TileBase tile)
    {
        // NotThis is widened to also reject the additional tiles. ThisOrAdditional is handled
        // here. Every other neighbour rule keeps the base behaviour.
        switch (neighbor)
        {
            case Neighbor.NotThis: return CheckNotThisOrAdditional(tile);
            case Neighbor.ThisOrAdditional: return CheckThisOrAdditional(tile);
        }
        return base.RuleMatch(neighbor, tile);
    }

    /// <summary>
    /// Checks if the given tile is either not this tile and not any of the additionally allowed tiles
    /// </summary>
    /// <param name="tile">Tile to check neighbour against</param>
    /// <returns>True if the given tile is neither this tile nor any of the additional tiles, false otherwise</returns>
    private bool CheckNotThisOrAdditional(TileBase tile)
    {
        // An empty cell arrives as null and matches NotThis unless the list itself holds null.
        return tile != this && !AdditionalConnectingTiles.Contains(tile);
    }

    /// <summary>
    /// Checks if the given tile is this or one of the additionally allowed tiles
    /// </summary>
    /// <param name="tile">The tile to check neighbour against</param>
    /// <returns>True if the given tile is this or one of the allowed tiles, false otherwise</returns>
    private bool CheckThisOrAdditional(TileBase tile)
    {
        // Lets this tile join up with the listed tiles as if they were itself.
        return tile == this || AdditionalConnectingTiles.Contains(tile);
    }

    public new class Neighbor : RuleTile.TilingRuleOutput.Neighbor
    {
        /// <summary>
        /// Must differ from the inherited This (1) and NotThis (2) values, or the switch in
        /// RuleMatch would route it to the wrong check.
        /// </summary>
        public const int ThisOrAdditional = 3;
    }
}
