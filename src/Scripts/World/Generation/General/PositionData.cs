using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generation state of one map cell. AddType and RemoveType keep Types free of duplicates.
/// </summary>
public class PositionData
{
    public enum TileType { Ground, Height, Inaccessible, InaccessibleWater, InaccessibleBiome, PropFence }

    public Vector3Int Position;
    public List<TileType> Types = new List<TileType>();
    public GeneratedMap Map;
    public TilemapArea Area;
    public TilemapSubbiome Biome;                       // used to determine biome for inaccessible areas and all positions with different biome than area    
    public bool CanTerrainBeOverwritten = true;
    public bool IsBorder;        
    public bool IsWall;                  
    public bool IsPath;                  
    public bool IsSecretRoomArea;        
    public bool BlockedForSmallPrefab;   
    public bool BlockedForBigPrefab;     
    public bool IsCustomInaccessible;    
    public bool IsDefaultBlocked;
    public bool HasDecalBeenPlaced;
    public bool IsEdgecaseOuterWall;
    public bool IsVisiblyBlocked;
    public TilemapTerrain AdjustedTerrain;


    public PositionData(Vector3Int position, GeneratedMap map, TilemapArea area)
    {
        Position = position;
        Map = map;
        Area = area;
    }

    /// <summary>
    /// Removes a tile type from internal position data
    /// </summary>
    public void RemoveType(TileType type)
    {
        if (Types.Contains(type))
        {
            Types.Remove(type);
        }
    }

    /// <summary>
    /// Adds a tile type to internal position data
    /// </summary>
    public void AddType(TileType type)
    {
        if (!Types.Contains(type))
        {
            Types.Add(type);
        }
    }

    /// <summary>
    /// Tells if a position is accessible. To be accessible, it needs a cluster != null   ||   position is edge of height
    /// </summary>
    /// <param name="inclueEdgesAsAccessible">adds edges to accessible positions</param>
    /// <returns></returns>
    public bool IsAccessible(bool inclueEdgesAsAccessible = false)
    {
        // Any inaccessible marker or the custom flag rejects the cell before height is considered.
        if(Types.Contains(TileType.Inaccessible) || Types.Contains(TileType.InaccessibleWater) || Types.Contains(TileType.InaccessibleBiome) || IsCustomInaccessible)
        {
            return false;
        }
        else
        {
            // A height cell with no cluster is inaccessible. Without the edge flag it counts as
            // accessible only when all four orthogonal neighbours also have height.
            if(HasHeight())
            {
                if(Map.GetCluster(Position) == null)
                {
                    return false;
                }
                if(!inclueEdgesAsAccessible)
                {
                    return IsEdge();
                }
            }
        }

        return true;
    }

    public bool IsLand()
    {
        return !Types.Contains(TileType.InaccessibleWater);
    }

    public bool IsGround()
    {
        // Only a cell whose sole type is Ground counts. Ground plus Height does not.
        return Types.Contains(TileType.Ground) && Types.Count == 1;
    }

    public bool IsHeight(bool includeOuterWallEdgecases = false)
    {
        return Types.Contains(TileType.Height) && !Types.Contains(TileType.Inaccessible);
    }

    public bool HasHeight()
    {
        return Types.Contains(TileType.Height);
    }

    public bool IsInaccessible()
    {
        return Types.Contains(TileType.Inaccessible);
    }

    public bool IsInaccessibleBiome()
    {
        return Types.Contains(TileType.InaccessibleBiome);
    }

    public bool IsInaccessibleWater()
    {
        return Types.Contains(TileType.InaccessibleWater);
    }

    public bool IsValidOuterWall(bool includeWater = true)
    {
        // With includeWater false, cells marked as inaccessible water are rejected as well.
        if(includeWater)
            return IsInaccessible() && !IsEdgecaseOuterWall && !Types.Contains(TileType.InaccessibleBiome);
        else
            return IsInaccessible() && !IsEdgecaseOuterWall && !Types.Contains(TileType.InaccessibleWater) && !Types.Contains(TileType.InaccessibleBiome);
    }

    public bool IsPropFence()
    {
        return Types.Contains(TileType.PropFence);
    }

    /// <summary>
    /// Returns biome at current position. World position will just return area's biome. Area positions can have different biomes
    /// </summary>
    public TilemapSubbiome GetBiome()
    {
        // A cell's own biome overrides the area's. Without one, Area must be set.
        if (Biome != null)  return Biome;
        else                return Area.Subbiome;
    }

    /// <summary>
    /// Gets terrain object of this position
    /// </summary>
    public TilemapTerrain GetTerrain()
    {
        // An explicitly adjusted terrain wins over the biome's terrain.
        if(AdjustedTerrain != null)
        {
            return AdjustedTerrain;
        }

        TilemapSubbiome Biome = GetBiome();

        if (Biome == null)              return null;
        // Noise-mapped biomes take their index from the map. Otherwise Terrain must hold at least
        // one entry.
        if (Biome.UsesNoiseMap)         return Biome.Terrain[Map.GetTerrainIndex(Position, false)];
        else                            return Biome.Terrain[0];
    }

    /// <summary>
    /// Overwrites a position, that is said to be a border wall with large height, but is in reality just with inaccessible area and only shares a border 
    /// with the height. The position becomes a height instead.
    /// </summary>
    public void TurnEdgecaseIntoHeight()
    {
        // Only edge-case walls lose Inaccessible here. TurnIntoHeight runs in every case and
        // replaces all types anyway.
        if (Types.Contains(TileType.Inaccessible) && IsEdgecaseOuterWall)
        {
            Types.Remove(TileType.Inaccessible);
            IsEdgecaseOuterWall = false;
            AddType(TileType.Height);
        }

        TurnIntoHeight();
    }

    /// <summary>
    /// Turns an inaccessible position, or a height into an accessible position (without height)
    /// </summary>
    public void TurnIntoAccessibleTerrain()
    {
        // Both prefab sizes are blocked before the cell becomes plain ground.
        BlockPosition(true, true);

        AddType(TileType.Ground);
        RemoveType(TileType.Inaccessible);
        RemoveType(TileType.Height);
        Area.TilePositions.Add(Position);   

        IsEdgecaseOuterWall = false;
        IsCustomInaccessible = false;
    }

    /// <summary>
    /// Turns an inaccessible or accessible position into a height
    /// </summary>
    public void TurnIntoHeight()
    {
        // Existing block flags are left as they are.
        BlockPosition(false, false);

        // Clearing drops water and biome markers, leaving exactly Ground and Height.
        Types.Clear();
        AddType(TileType.Ground);
        AddType(TileType.Height);

        if (!Area.TilePositions.Contains(Position)) Area.TilePositions.Add(Position);
    }

    /// <summary>
    /// Turns inaccessible or accessible position into an inaccessible one (no Ground, no Height)
    /// </summary>
    public void TurnIntoInaccessibleTerrain()
    {
        BlockPosition(true, true);

        // Ground stays in Types, so GetDominantTileType still reports Inaccessible by priority.
        AddType(TileType.Inaccessible);
        RemoveType(TileType.Height);
        Area.TilePositions.Remove(Position);
    }

    /// <summary>
    /// Keeps ground, but adds InaccessibleWater
    /// </summary>
    public void TurnIntoInaccessibleWater()
    {
        // Ground and other types are kept. Water takes priority in GetDominantTileType.
        AddType(TileType.InaccessibleWater);
    }

    public void AssignInaccessibleBiome(TilemapSubbiome biome, bool isBorder)
    {
        // if subbiome border type is solid, add inaccessible type
        if (biome.TerrainIsWater)   TurnIntoInaccessibleWater();
        else                        AddType(TileType.InaccessibleBiome);

        Biome = biome;
        IsBorder = isBorder;

        // Non-terrain borders block only big prefabs. Small prefabs may still be placed.
        if (biome.borderType != TilemapSubbiome.BorderType.Terrain)
        {
            BlockPosition(true, false);
        }
    }

    /// <summary>
    /// Return dominant tile type for rule tiles. Default: Ground
    /// </summary>
    public TileType GetDominantTileType()
    {
        // Priority: InaccessibleBiome, InaccessibleWater, Inaccessible, Height, Ground. A single
        // type is returned as is. An empty list yields Ground.
        if (Types.Count == 1)                                               return Types[0];
        if (Types.Contains(TileType.InaccessibleBiome))                     return TileType.InaccessibleBiome;
        if (Types.Contains(TileType.InaccessibleWater))                     return TileType.InaccessibleWater;
        if (Types.Contains(TileType.Inaccessible))                          return TileType.Inaccessible;
        if (Types.Contains(TileType.Height))                                return TileType.Height;

        return TileType.Ground;
    }

    /// <summary>
    /// The height flag maps to big prefabs and the ground flag to small ones.
    /// </summary>
    public void BlockPosition(bool blockHeight = true, bool blockGround = true)
    {
        if (blockHeight)    BlockedForBigPrefab = true;
        if (blockGround)    BlockedForSmallPrefab = true;
    }

    public void UnblockPosition(bool unblockHeight, bool unblockGround)
    {
        if (unblockHeight)  BlockedForBigPrefab = false;
        if (unblockGround)  BlockedForSmallPrefab = false;
    }

    /// <summary>
    /// Checks if position is blocked for prefab. Either for big (small) or both
    /// </summary>
    public bool IsBlockedForPrefab(bool checkHeight = true, bool checkGround = true, bool allowPlacementOnPath = false)
    {
        // With both flags false, this falls through and reports the small-prefab block.
        if(checkHeight && checkGround)
        {
            return BlockedForBigPrefab || BlockedForSmallPrefab;
        }
        else
        {
            if (checkHeight)    return BlockedForBigPrefab; 
            else                return BlockedForSmallPrefab; 
        }
    }

    /// <summary>
    /// Checks if all four neighbouring positions have height
    /// </summary>
    /// <returns></returns>
    private bool IsEdge()
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        positions.Add(Position + Vector3Int.up);
        positions.Add(Position + Vector3Int.left);
        positions.Add(Position + Vector3Int.right);
        positions.Add(Position + Vector3Int.down);

        // Stops at the first neighbour without height. Each neighbour must have position data.
        foreach(Vector3Int p in positions)
        {
            if(!Map.GetPositionDataViaDataPosition(p).HasHeight())
            {
                return false;
            }
        }

        return true;
    }

}
