/*
 * Rule tile whose neighbor rules can match other tiles besides itself. RuleMatch sends each
 * neighbor code to its own check. This accepts the tile itself plus a configured list. NotThis
 * rejects itself and empty cells, and optionally that list. The six custom codes each compare
 * against one slot of tileNeighbours. outerConnect chooses which rule, if any, also treats an
 * empty cell as a match: -1 for This, 0 to 5 for the custom codes in order. Any other code falls
 * back to the base rule tile.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class MultiConnectRuleTile : RuleTile<MultiConnectRuleTile.Neighbor>
{

    /// <summary>
    /// Extends the built-in neighbor codes with six custom codes for rules that target specific
    /// other tiles.
    /// </summary>
    public class Neighbor : RuleTile.TilingRuleOutput.Neighbor
    {
        public const int Specified1 = 5;
        public const int Specified2 = 6;
        public const int Specified3 = 7;
        public const int Specified4 = 8;
        public const int Specified5 = 9;
        public const int Specified6 = 10;
    }

    public bool customField;
    public bool alwaysConnect;

    public TileBase[] tileNeighbours;
    public TileBase[] tileConnect;
    public TileBase[] tileNotConnect;
    public int outerConnect;

    public bool notThisNoNeighbors; // if "!This" should not connect to edges

    public bool checkSelf;

    public override bool RuleMatch(int neighbor, TileBase tile)
    {
        switch (neighbor)
        {
            case Neighbor.This: return CheckThis(tile);
            case Neighbor.NotThis: return CheckNotThis(tile);

            case Neighbor.Specified1: return CheckSpecified1(tile);
            case Neighbor.Specified2: return CheckSpecified2(tile);
            case Neighbor.Specified3: return CheckSpecified3(tile);
    
            case Neighbor.Specified4: return CheckSpecified4(tile);
            case Neighbor.Specified5: return CheckSpecified5(tile);
            case Neighbor.Specified6: return CheckSpecified6(tile);
        }
        return base.RuleMatch(neighbor, tile);
    }

    private bool CheckThis(TileBase tile)
    {
        // alwaysConnect chooses the list This accepts: tileConnect when false, tileNeighbours when
        // true. The tile itself always matches.
        if (!alwaysConnect)
        {
            // With outerConnect at -1, an empty cell counts as a match for This.
            if (outerConnect == -1)
            {
                if (tile == null != (tile == null) || tile == null) return true;
            }

            return tileConnect.Contains(tile) || tile == this;
        }
        else
        {
            if (outerConnect == -1)
            {
                if (tile == null != (tile == null) || tile == null) return true;
            }

            return tileNeighbours.Contains(tile) || tile == this;
        }
    }

    private bool CheckNotThis(TileBase tile)
    {
        // An empty cell never matches NotThis. notThisNoNeighbors decides whether tiles in
        // tileNeighbours also fail it.
        if (!notThisNoNeighbors)    return tile != this && !tileNeighbours.Contains(tile) && tile != null;
        else                        return tile != this && tile != null;
    }

    private bool CheckSpecified1(TileBase tile)
    {
        // Only Specified1 also accepts tiles listed in tileNotConnect, and only when outerConnect
        // is 0.
        if (outerConnect == 0)
        {
            if (tile == null || tileNotConnect.Contains(tile)) return true;
        }

        // Matches only the exact tile in slot 0. Code SpecifiedN reads slot N-1, so tileNeighbours
        // must be long enough for every custom code a rule uses.
        return tileNeighbours[0] == tile;
    }

    private bool CheckSpecified2(TileBase tile)
    {
        if (outerConnect == 1 && tile == null) return true;
        return tileNeighbours[1] == tile;
    }

    private bool CheckSpecified3(TileBase tile)
    {
        if (outerConnect == 2 && tile == null) return true;

        return tileNeighbours[2] == tile;
    }

    private bool CheckSpecified4(TileBase tile)
    {
        if (outerConnect == 3 && tile == null) return true;

        return tileNeighbours[3] == tile;
    }

    private bool CheckSpecified5(TileBase tile)
    {
        if (outerConnect == 4 && tile == null) return true;

        return tileNeighbours[4] == tile;
    }

    private bool CheckSpecified6(TileBase tile)
    {
        if (outerConnect == 5 && tile == null) return true;

        return tileNeighbours[5] == tile;
    }
}
