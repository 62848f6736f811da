/*
 * Defines a rule tile whose neighbour rules treat the tiles in AdditionalConnectingTiles as if
 * they were this tile, adding a ThisOrAdditional rule for that. The NotThis rule then excludes
 * those tiles too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;


[CreateAssetMenu]
public class WallEdgeRuleTile : RuleTile<WallEdgeRuleTile.Neighbor>
{
    public class Neighbor : TilingRuleOutput.Neighbor
    {
        /// <summary>
        /// Unity's RuleTile uses 1 for This and 2 for NotThis, so 3 adds a new rule value.
        /// </summary>
        public const int ThisOrAdditional = 3;
    }
    
    public bool customField;

    public List<TileBase> AdditionalConnectingTiles;

    public override bool RuleMatch(int neighbor, TileBase tile)
    {
        switch (neighbor)
        {
            case Neighbor.NotThis:
                return CheckNotThisOrAdditional(tile);
            case Neighbor.ThisOrAdditional:
                return CheckThisOrAdditional(tile);
        }
        // This and every other rule fall back to RuleTile's own matching, so This still matches
        // only this exact tile.
        return base.RuleMatch(neighbor, tile);
    }

    private bool CheckNotThisOrAdditional(TileBase tile)
    {
        return tile != this && !AdditionalConnectingTiles.Contains(tile);
    }

    private bool CheckThisOrAdditional(TileBase tile)
    {
        return tile == this || AdditionalConnectingTiles.Contains(tile);
    }
}
