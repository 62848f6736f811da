/*
 * Describes, cell by cell, what a placeable grid object needs and does: a floor requirement, a
 * terrain requirement, a terrain adjustment, and blocking flags, each held in a PositionInfo entry
 * in PositionRequirements. Editing methods find the first entry at a local position, add a new
 * entry when none exists, and otherwise change that entry in place. Query methods filter the list
 * and return local positions, or the mirrored cells cached in FlippedPosition when flipped is
 * true. Mirroring reflects x across the middle of Width, and each entry caches its mirror when it
 * is created, so CalculateFlippedPositions must run again after Width changes. The block editors
 * set a Check flag whenever they set the matching Block flag, and decalPositionType decides which
 * cells count as decal cells and whether blocked cells are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Component holding the placement rules for one object, addressed in local grid cells starting at
/// (0,0).
/// </summary>
public class PlacementRequirement : MonoBehaviour
{
    /// <summary>
    /// Lookups use the first entry whose Position matches, so a second entry at the same cell is
    /// never edited by the position-based methods.
    /// </summary>
    public List<PositionInfo> PositionRequirements = new List<PositionInfo>();
    /// <summary>
    /// Mirroring uses Width as the span of x, and the out-of-bounds cleanup uses it as the
    /// exclusive upper limit for x.
    /// </summary>
    public int Width;
    public int Height;
    public bool CanBeFlipped;
    [Tooltip("This may only be used for special props")]
    public bool CanBePlacedOnPath;
    /// <summary>
    /// When set, GetAllPositionsToBlock and GetPositionsToBlock return nothing, and together with
    /// the BlockPositions type GetBlockedTileCount reports exactly 1.
    /// </summary>
    public bool PlaceAsDecal;

    /// <summary>
    /// Chooses whether GetAllDecalPositions reports terrain-adjustment cells or blocked cells;
    /// BlockPositions also empties the two blocking queries, and only TerrainAffectingPositions
    /// lets GetAllTerrainRelatedPositions return anything.
    /// </summary>
    [SerializeField]
    private DecalPositions decalPositionType = DecalPositions.TerrainAffectingPositions;

    public bool AllowTerrainOverwrite;
    /// <summary>
    /// Local cell that GetReferencePosition returns unchanged, mirrored, or rotated against Width
    /// and Height.
    /// </summary>
    public Vector3Int ReferencePosition;

    /// <summary>
    /// Recomputes each cached mirror with the current Width; entries made before a Width change
    /// keep stale mirrors until this runs.
    /// </summary>
    public void CalculateFlippedPositions()
    {
        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            PositionInfo position = PositionRequirements[i];
            
            // PositionInfo is a class, so assigning through the local variable updates the entry
            // held in the list.
            position.FlippedPosition = FlipPosition(position.Position);
        }
    }
    
    /// <summary>
    /// Returns the floor requirement of the first entry at the cell, or None when there is no
    /// entry, which matches an entry whose requirement was cleared.
    /// </summary>
    public PositionRequirement GetRequirementAt(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        // A missing entry and a cleared entry both read as None.
        if (subList.Count == 0) return PositionRequirement.None;
        
        return subList[0].FloorRequirement;
    }
    
    public List<Vector3Int> GetAllRequirementPositions()
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        
        // Cleared requirements stay in the list as None, so they are filtered out here; positions
        // are always unflipped.
        var requirements =  from x in PositionRequirements where x.FloorRequirement != PositionRequirement.None select x;

        requirements.ToList().ForEach(x =>
        {
            positions.Add(x.Position);
        });

        return positions;
    }
    
    /// <summary>
    /// Only resets the floor requirement; the entry stays in the list because it may still carry
    /// terrain or block data.
    /// </summary>
    public void RemoveRequirement(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();
        
        if (subList.Count > 0)
        {
            subList[0].FloorRequirement = PositionRequirement.None;
        }
    }
    
    /// <summary>
    /// Creates the entry on first use, so its mirror is computed with the Width at that moment.
    /// </summary>
    public void PlaceRequirement(Vector3Int position, PositionRequirement requirement)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);
            
            positionData.FloorRequirement = requirement;

            PositionRequirements.Add(positionData);

            return;
        }
        
        subList[0].FloorRequirement = requirement;
    }

    /// <summary>
    /// Clears floor requirements with x &gt;= Width or y &gt;= Height; for example, after Width
    /// shrinks from 4 to 3 a requirement at (3,1) becomes None. Negative coordinates are not
    /// filtered, and the entries stay in the list.
    /// </summary>
    public void RemoveOutOfBoundsRequirements()
    {
        var badInformation = from x in PositionRequirements
            where x.Position.x >= Width || x.Position.y >= Height
            select x;
        
        badInformation.ToList().ForEach(y =>
        {
            y.FloorRequirement = PositionRequirement.None;
        });
    }
    
    /// <summary>
    /// Same cleanup as RemoveOutOfBoundsRequirements but against the given size, and it clears only
    /// the Block flags, leaving the Check flags set.
    /// </summary>
    public void RemoveOutOfBoundsBlocks(Vector2Int newBlockSize)
    {
        var badInformation = from x in PositionRequirements
            where x.Position.x >= newBlockSize.x || x.Position.y >= newBlockSize.y
            select x;
        
        badInformation.ToList().ForEach(y =>
        {
            y.BlockGround = false;
            y.BlockHeight = false;
        });
    }
    
    /// <summary>
    /// Clears terrain requirements outside the given size; terrain adjustments on those cells are
    /// kept.
    /// </summary>
    public void RemoveOutOfBoundsTerrainRequirement(Vector2Int newRequirementSize)
    {
        var badInformation = from x in PositionRequirements
            where x.Position.x >= newRequirementSize.x || x.Position.y >= newRequirementSize.y
            select x;
        
        badInformation.ToList().ForEach(y =>
        {
            y.TerrainRequirement = null;
        });
    }
    
    /// <summary>
    /// Clears both Check flags outside the given size; the Block flags on those cells are kept.
    /// </summary>
    public void RemoveOutOfBoundsBlockCheckPositions(Vector2Int newBlockCheckSize)
    {
        var badInformation = from x in PositionRequirements
            where x.Position.x >= newBlockCheckSize.x || x.Position.y >= newBlockCheckSize.y
            select x;
        
        badInformation.ToList().ForEach(y =>
        {
            y.CheckBlockGround = false;
            y.CheckBlockHeight = false;
        });
    }
    
    /// <summary>
    /// Lists cells whose floor requirement is exactly SameLevel, in list order, mirrored when
    /// flipped is true.
    /// </summary>
    public List<Vector3Int> GetAllSameLevelPositions(bool flipped)
    {
        List<Vector3Int> sameLevel = new List<Vector3Int>();

        var infos = from x in PositionRequirements where x.FloorRequirement == PositionRequirement.SameLevel select x;

        infos.ToList().ForEach(x =>
        {
            sameLevel.Add(flipped ? x.FlippedPosition : x.Position);
        });
        
        return sameLevel;
    }
    
    public List<Vector3Int> GetAllAccessibleSameLevelPositions(bool flipped)
    {
        List<Vector3Int> accessibleSameLevel = new List<Vector3Int>();

        var infos = from x in PositionRequirements where x.FloorRequirement == PositionRequirement.AccessibleSameLevel select x;

        infos.ToList().ForEach(x =>
        {
            accessibleSameLevel.Add(flipped ? x.FlippedPosition : x.Position);
        });
        
        return accessibleSameLevel;
    }
    
    /// <summary>
    /// A cell is listed when any requested layer blocks it; with both include flags false the
    /// result is always empty.
    /// </summary>
    public List<Vector3Int> GetBlockedPositions(bool flipped, bool includeGround, bool includeHeight)
    {
        List<Vector3Int> blockedPositions = new List<Vector3Int>();
        
        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            PositionInfo position = PositionRequirements[i];

            // A cell blocked on both layers is added once, not twice.
            if (
                (includeGround && position.BlockGround) ||
                (includeHeight && position.BlockHeight))
            {
                blockedPositions.Add(flipped ? position.FlippedPosition : position.Position);
            }
        }
        
        return blockedPositions;
    }
    
    /// <summary>
    /// Same selection as GetBlockedPositions but reads the Check flags, which can also be set on
    /// cells that do not block.
    /// </summary>
    public List<Vector3Int> GetBlockCheckPositions(bool flipped, bool includeGround, bool includeHeight)
    {
        List<Vector3Int> blockedPositions = new List<Vector3Int>();
        
        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            PositionInfo position = PositionRequirements[i];

            if (
                (includeGround && position.CheckBlockGround) ||
                (includeHeight && position.CheckBlockHeight))
            {
                blockedPositions.Add(flipped ? position.FlippedPosition : position.Position);
            }
        }
        
        return blockedPositions;
    }
    
    /// <summary>
    /// True when at least one entry has SameLevel; AccessibleSameLevel entries do not count here.
    /// </summary>
    public bool RequiresSameLevelCheck()
    {
        return PositionRequirements.Any(x => x.FloorRequirement == PositionRequirement.SameLevel);
    }

    public bool RequiresAccessibleSameLevelCheck()
    {
        return PositionRequirements.Any(x => x.FloorRequirement == PositionRequirement.AccessibleSameLevel);
    }
    
    /// <summary>
    /// True when any entry has either Check flag set.
    /// </summary>
    public bool RequiresBlockCheck()
    {
        return PositionRequirements.Where(x => x.CheckBlockGround || x.CheckBlockHeight).ToList().Count > 0;
    }
    
    /// <summary>
    /// Maps each cell with a floor requirement to that requirement, keyed by the mirrored cell when
    /// flipped is true.
    /// </summary>
    public Dictionary<Vector3Int, PositionRequirement> GetAllRequirements(bool flipped)
    {
        Dictionary<Vector3Int, PositionRequirement> requirementDictionary = new Dictionary<Vector3Int, PositionRequirement>();
        
        try
        {
            var requirements = (from x in PositionRequirements where x.FloorRequirement != PositionRequirement.None select x);

            // Dictionary.Add throws when two entries produce the same key; the catch then logs the
            // object name and returns the entries added before the duplicate.
            requirements.ToList().ForEach(x => { requirementDictionary.Add(flipped ? x.FlippedPosition : x.Position, x.FloorRequirement); });
        }
        catch
        {
            // Only the GameObject name is logged, not the duplicate cell.
            Debug.LogError(gameObject.name);
        }
        
        return requirementDictionary;
    }

    /// <summary>
    /// True only when an entry at exactly this cell has a non-null terrain requirement.
    /// </summary>
    public bool DoesTerrainRequirementExistAt(Vector3Int position)
    {
        return (from x in PositionRequirements
            where x.Position == position && x.TerrainRequirement != null
            select x).Count() > 0;
    }
    
    /// <summary>
    /// Returns the terrain requirement of the earliest entry in list order that has one, or null
    /// when none does.
    /// </summary>
    public TilemapTerrain GetFirstTerrainRequirement()
    {
        var position = from x in PositionRequirements
            where x.TerrainRequirement != null
            select x;

        if (position.Count() > 0)
        {
            return position.ToList()[0].TerrainRequirement;
        }

        return null;
    }
    
    /// <summary>
    /// Returns null both when the cell has no entry and when its entry has no terrain requirement.
    /// </summary>
    public TilemapTerrain GetTerrainRequirementAt(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if(subList.Count > 0)
        {
            return subList[0].TerrainRequirement;
        }
            
        return null;
    }
    
    public bool RequiresTerrainCheck()
    {
        return (from x in PositionRequirements where x.TerrainRequirement != null select x).Count() > 0;
    }
    
    /// <summary>
    /// Cells with a terrain requirement, mirrored when flipped is true; the terrain values
    /// themselves are in GetAllRequiredTerrainPositionInfos.
    /// </summary>
    public List<Vector3Int> GetAllRequiredTerrainPositions(bool flipped)
    {
        List<Vector3Int> terrainPositions = new List<Vector3Int>();

        var infos = (from x in  PositionRequirements where x.TerrainRequirement != null select x);

        infos.ToList().ForEach(x =>
        {
            terrainPositions.Add(flipped ? x.FlippedPosition : x.Position);
        });

        return terrainPositions;
    }

    /// <summary>
    /// The returned list is new, but the PositionInfo objects in it are the same entries, so
    /// changing them changes this component.
    /// </summary>
    public List<PositionInfo> GetAllRequiredTerrainPositionInfos()
    {
        return new List<PositionInfo>((from x in PositionRequirements where x.TerrainRequirement != null select x).ToList());
    }
    
    /// <summary>
    /// Sets or replaces the terrain requirement at a cell, creating the entry if needed; passing
    /// null clears it.
    /// </summary>
    public void AddTerrainRequirementValue(Vector3Int position, TilemapTerrain terrain)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);
            
            positionData.TerrainRequirement = terrain;

            PositionRequirements.Add(positionData);

            return;
        }

        subList[0].TerrainRequirement = terrain;
    }
    
    public void RemoveTerrainRequirement(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0) return;

        subList[0].TerrainRequirement = null;
    }
    
    public int GetTerrainRequirementCount()
    {
        return (from x in PositionRequirements where x.TerrainRequirement != null select x).Count();
    }
    
    /// <summary>
    /// Returns the adjustment tile of the first entry at the cell, or null.
    /// </summary>
    public TilemapTerrain GetTerrainAdjustmentAt(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0) return null;

        return subList[0].TerrainAdjustment;
    }
    
    /// <summary>
    /// Acts as a toggle: applying the same tile to a cell that already holds it clears it, and a
    /// different tile replaces it.
    /// </summary>
    public void AddTerrainAdjustment(Vector3Int position, TilemapTerrain tile)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);
            
            positionData.TerrainAdjustment = tile;

            PositionRequirements.Add(positionData);

            return;
        }
        
        // Second application of an equal tile removes the adjustment instead of setting it again.
        if(subList[0].TerrainAdjustment == tile)
        {
            subList[0].TerrainAdjustment = null;
            return;
        }

        subList[0].TerrainAdjustment = tile;
    }
    
    /// <summary>
    /// Maps each cell with a terrain adjustment to its tile, keyed by the mirrored cell when
    /// flipped is true.
    /// </summary>
    public Dictionary<Vector3Int, TilemapTerrain> GetAllTerrainAdjustments(bool flipped)
    {
        Dictionary<Vector3Int, TilemapTerrain> adjustments = new Dictionary<Vector3Int, TilemapTerrain>();
        
        var infos = (from x in PositionRequirements where x.TerrainAdjustment != null select x).ToList();
        
        infos.ForEach(x =>
        {
            // TryAdd keeps the first tile when two entries share a key, so duplicates do not throw
            // here.
            adjustments.TryAdd(flipped ? x.FlippedPosition : x.Position, x.TerrainAdjustment);
        });

        return adjustments;
    }

    /// <summary>
    /// True when mirroring would change the layout: some entry's mirrored cell has no entry, or its
    /// mirror entry differs in any field. An empty list returns false.
    /// </summary>
    public bool DoFlippedPositionsDiffer()
    {
        List<Vector3Int> checkedPositions = new List<Vector3Int>();
        
        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            PositionInfo currentData = PositionRequirements[i];

            // Cells already matched as the mirror of an earlier entry are skipped, so each mirror
            // pair is compared once.
            if (checkedPositions.Contains(currentData.Position)) continue;
            
            
            // Uses the cached FlippedPosition, so stale mirrors after a Width change give wrong
            // results until CalculateFlippedPositions runs.
            List<PositionInfo> sublist = (from x in PositionRequirements where x.Position == currentData.FlippedPosition select x).ToList();

            // An entry with no mirror entry counts as a difference even when all of its fields are
            // cleared.
            if (sublist.Count == 0)
            {
                return true;
            }

            // On an odd Width the middle column mirrors onto itself, so such an entry is compared
            // with itself and never differs.
            if (DoesPositionDataDiffer(currentData, sublist[0])) return true;
            
            checkedPositions.Add(currentData.Position);
            checkedPositions.Add(currentData.FlippedPosition);

        }

        // Every entry found a mirror entry with equal data.
        return false;
    }

    /// <summary>
    /// Compares every requirement and flag field; Position and FlippedPosition are not compared.
    /// </summary>
    private bool DoesPositionDataDiffer(PositionInfo refData, PositionInfo checkData)
    {
        if (refData.FloorRequirement != checkData.FloorRequirement) return true;
        if (refData.TerrainAdjustment != checkData.TerrainAdjustment) return true;
        if (refData.TerrainRequirement != checkData.TerrainRequirement) return true;
        if (refData.BlockHeight != checkData.BlockHeight) return true;
        if (refData.BlockGround != checkData.BlockGround) return true;
        if (refData.CheckBlockHeight != checkData.CheckBlockHeight) return true;
        if (refData.CheckBlockGround != checkData.CheckBlockGround) return true;

        return false;
    }

    /// <summary>
    /// Mirrors x across the middle of Width and keeps y; the result is built from x and y only, so
    /// z is always 0.
    /// </summary>
    private Vector3Int FlipPosition(Vector3Int originalPosition)
    {
        // A one-column object is its own mirror.
        if (Width == 1) return originalPosition;

        // Odd Width has a real middle column.
        if (Width % 2 != 0)
        {
            // Width 5 gives middle 2, and x 0 maps to 4, x 1 to 3, x 3 to 1.
            int middle = Width / 2;
            
            if (originalPosition.x == middle) return originalPosition;

            // Distance from the middle, taken with the opposite sign on the other side.
            int rightAmount = middle - originalPosition.x;
            
            return new Vector3Int(middle + rightAmount, originalPosition.y);
        }
        
        // Even Width mirrors across a line between two columns, e.g. 1.5 for Width 4.
        float flippingAxis = (Width - 1) / 2f;

        // Width 4: x 0 gives shift ceil(1.5)=2, x 2 gives ceil(-0.5)=0.
        int shift = Mathf.CeilToInt(flippingAxis - originalPosition.x);

        // Width 4: x 0 gives floor(1.5+2)=3, x 1 gives 2, x 2 gives 1, x 3 gives 0.
        return new Vector3Int(Mathf.FloorToInt(flippingAxis + shift), originalPosition.y);
    }
    
    
    
    /// <summary>
    /// Mirrors a whole list with the same arithmetic as FlipPosition.
    /// </summary>
    private List<Vector3Int> FlipPositions(List<Vector3Int> positions)
    {
        // For Width 1 the input list itself is returned, not a copy.
        if (Width == 1) return positions;

        List<Vector3Int> flippedPositions = new List<Vector3Int>();
        
        if (Width % 2 != 0)
        {
            int middle = Width / 2;
            
            foreach(var position in positions)
            {
                if(position.x == middle) 
                { 
                    flippedPositions.Add(position);
                    continue;
                }

                int rightAmount = middle - position.x;

                int flippedX = middle + rightAmount;
                
                flippedPositions.Add(new Vector3Int(flippedX, position.y));
            }
        }
        else
        {
            float flippingAxis = (Width - 1) / 2f;


            foreach (var position in positions)
            {
                int shift = Mathf.CeilToInt(flippingAxis - position.x);

                int flippedX = Mathf.FloorToInt(flippingAxis + shift);
                
                flippedPositions.Add(new Vector3Int(flippedX, position.y));
            }
        }

        return flippedPositions;
    }
    
    /// <summary>
    /// Mirrors the visual by negating the x scale of the first child; calling it twice restores the
    /// scale. The object needs at least one child.
    /// </summary>
    public void Flip()
    {
        Transform child = gameObject.transform.GetChild(0);

        // Only the child's x scale changes; the grid data is mirrored separately through
        // FlippedPosition.
        child.localScale = new Vector3(child.localScale.x * -1, child.localScale.y, child.localScale.z);
    }

    /// <summary>
    /// Lists cells whose CheckBlockHeight is set when isHeight is true, otherwise cells whose
    /// CheckBlockGround is set.
    /// </summary>
    public List<Vector3Int> GetBlockPositionsToCheck(bool flipped, bool isHeight)
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        
        if (isHeight)
        {
            var blockHeight = from x in PositionRequirements
                where x.CheckBlockHeight
                select x;
            
            blockHeight.ToList().ForEach(x =>
            {
                positions.Add(flipped ? x.FlippedPosition : x.Position);
            });
            
            return positions;
        }

        var blockGround = from x in PositionRequirements
            where x.CheckBlockGround
            select x;
            
        blockGround.ToList().ForEach(x =>
        {
            positions.Add(flipped ? x.FlippedPosition : x.Position);
        });
        
        return positions;
    }
    
    /// <summary>
    /// Clears both Check flags even if the cell still blocks; UpdateCheckBlockPositions would set
    /// them again.
    /// </summary>
    public void RemoveCheckBlock(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0) return;

        subList[0].CheckBlockGround = false;
        subList[0].CheckBlockHeight = false;
    }
    
    /// <summary>
    /// Marks the cell for checking on both layers without making it block.
    /// </summary>
    public void AddFullCheckBlock(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);
            
            positionData.CheckBlockGround = true;
            positionData.CheckBlockHeight = true;

            PositionRequirements.Add(positionData);

            return;
        }

        subList[0].CheckBlockGround = true;
        subList[0].CheckBlockHeight = true;
    }
    
    /// <summary>
    /// Toggles the Check flag for one layer. A new entry or an entry with neither flag gets the
    /// flag set; otherwise the flag flips, unless that layer blocks the cell.
    /// </summary>
    public void SwitchCheckBlock(Vector3Int position, bool isHeight)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);

            if (isHeight)
            {
                positionData.CheckBlockHeight = true;
            }
            else
            {
                positionData.CheckBlockGround = true;
            }
            
            PositionRequirements.Add(positionData);

            return;
        }
        
        // With neither flag set, the requested layer is simply turned on.
        if (!subList[0].CheckBlockGround && !subList[0].CheckBlockHeight)
        {
            if (isHeight)
            {
                subList[0].CheckBlockHeight = true;
                return;
            }

            subList[0].CheckBlockGround = true;
            return;
        }
        
        // A blocking layer keeps its Check flag, so the toggle is ignored while BlockHeight or
        // BlockGround is set.
        if (isHeight)
        {
            // Example: with BlockHeight true and CheckBlockHeight true, a height toggle leaves
            // both unchanged.
            if (!subList[0].BlockHeight)
            {
                subList[0].CheckBlockHeight = !subList[0].CheckBlockHeight;
            }
            
            
            return;
        }

        // Same rule for the ground layer.
        if (!subList[0].BlockGround)
        {
            subList[0].CheckBlockGround = !subList[0].CheckBlockGround;
        }
    }
    
    /// <summary>
    /// True when any entry blocks either layer.
    /// </summary>
    public bool RequiresPathCheck()
    {
        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            if (PositionRequirements[i].BlockHeight || PositionRequirements[i].BlockGround)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cells that block either layer, mirrored when flipped is true; empty for a decal or for the
    /// BlockPositions decal type.
    /// </summary>
    public List<Vector3Int> GetAllPositionsToBlock(bool flipped)
    {
        List<Vector3Int> blockedPositions = new List<Vector3Int>();

        // Either condition alone returns the empty list.
        if(PlaceAsDecal || decalPositionType == DecalPositions.BlockPositions) return blockedPositions;
        
        var positions = from x in PositionRequirements
            where x.BlockHeight ||
                  x.BlockGround
            select x;

        positions.ToList().ForEach(x =>
        {
            blockedPositions.Add(flipped ? x.FlippedPosition : x.Position);
        });

        return blockedPositions;
    }
    
    /// <summary>
    /// Like GetAllPositionsToBlock but for one layer: height when isHeight is true, otherwise
    /// ground.
    /// </summary>
    public List<Vector3Int> GetPositionsToBlock(bool flipped, bool isHeight)
    {
        List<Vector3Int> positionsToBlock = new List<Vector3Int>();

        if (PlaceAsDecal || decalPositionType == DecalPositions.BlockPositions) return positionsToBlock;
        
        var positions = isHeight ? (from x in PositionRequirements where x.BlockHeight select x) : (from x in PositionRequirements where x.BlockGround select x);

        positions.ToList().ForEach(x =>
        {
            positionsToBlock.Add(flipped ? x.FlippedPosition : x.Position);
        });

        return positionsToBlock;
    }
    
    /// <summary>
    /// Number of cells blocking either layer, or 1 when the object is a decal of the BlockPositions
    /// type.
    /// </summary>
    public int GetBlockedTileCount()
    {
        // Both conditions must hold here.
        if (PlaceAsDecal && decalPositionType == DecalPositions.BlockPositions) return 1;

        return (from x in PositionRequirements where x.BlockGround || x.BlockHeight select x).Count();
    }
    
    /// <summary>
    /// Makes the cell block and be checked on both layers, creating the entry if needed.
    /// </summary>
    public void AddFullBlock(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count > 0)
        {
            PositionInfo positionData = subList[0];
            
            positionData.BlockGround = true;
            positionData.BlockHeight = true;
            positionData.CheckBlockGround = true;
            positionData.CheckBlockHeight = true;

            return;
        }
        
        var newPositionData = new PositionInfo(position, this);
            
        newPositionData.BlockGround = true;
        newPositionData.BlockHeight = true;
        newPositionData.CheckBlockGround = true;
        newPositionData.CheckBlockHeight = true;

        PositionRequirements.Add(newPositionData);  
    }
    
    /// <summary>
    /// Clears only the Block flags; the Check flags stay set.
    /// </summary>
    public void RemoveFullBlock(Vector3Int position)
    {
        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count > 0)
        {
            subList[0].BlockGround = false;
            subList[0].BlockHeight = false;
        }
    }
    
    /// <summary>
    /// Toggles blocking for one layer. A new entry is created blocking on that layer with its Check
    /// flag set.
    /// </summary>
    public void SwitchBlockedPosition(Vector3Int position, bool isHeight)
    {

        List<PositionInfo> subList = (from x in PositionRequirements where x.Position == position select x).ToList();

        if (subList.Count == 0)
        {
            var positionData = new PositionInfo(position, this);

            if (isHeight)
            {
                positionData.BlockHeight = true;
                positionData.CheckBlockHeight = true;
            }
            else
            {
                positionData.BlockGround = true;
                positionData.CheckBlockGround = true;
            }
            
            PositionRequirements.Add(positionData);

            return;
        }

        // Turning blocking on also sets the Check flag; turning it off leaves the Check flag as it
        // was.
        if (isHeight)
        {
            subList[0].BlockHeight = !subList[0].BlockHeight;
            
            // Keeps the rule that a blocked layer is also checked.
            if(subList[0].BlockHeight) subList[0].CheckBlockHeight = true;
            
            return;
        }
        
        subList[0].BlockGround = !subList[0].BlockGround;

        if (subList[0].BlockGround)
        {
            subList[0].CheckBlockGround = true;
        }
    }
    
    /// <summary>
    /// Sets any Check flag whose Block flag is set and returns true if at least one flag changed;
    /// extra Check flags are left alone.
    /// </summary>
    public bool UpdateCheckBlockPositions()
    {
        bool changed = false;

        for (int i = 0; i < PositionRequirements.Count; i++)
        {
            PositionInfo position = PositionRequirements[i];

            if (position.BlockHeight && !position.CheckBlockHeight)
            {
                position.CheckBlockHeight = true;
                changed = true;
            }

            if (position.BlockGround && !position.CheckBlockGround)
            {
                position.CheckBlockGround = true;
                changed = true;
            }
        }
        
        return changed;
    }
    
    /// <summary>
    /// Makes every Check flag equal its Block flag, dropping checks on cells that do not block.
    /// </summary>
    public void ResetBlockCheckPositions()
    {
        PositionRequirements.ForEach(x =>
        {
            x.CheckBlockGround = x.BlockGround;
            x.CheckBlockHeight = x.BlockHeight;
        });
    }
    
    /// <summary>
    /// Rotates the reference cell inside the Width by Height box. Example: Width 3, Height 2,
    /// reference (1,0): 90 gives (0,0), 180 gives (1,1), 270 gives (2,1).
    /// </summary>
    public Vector3Int GetReferencePosition(bool flipped, int gridRotation = 0)
    {
        // Positive rotations take this branch even when flipped and ignore the flip; 0 and
        // negative rotations with flipped skip it.
        if (!flipped || gridRotation > 0)
        {
            // Each negative angle uses the same formula as the positive angle 360 degrees apart:
            // -270 as 90, -180 as 180, -90 as 270.
            switch (gridRotation)
            {
                // Same result as case 90.
                case -270:
                    return new Vector3Int(0, Height - 1, 0) + new Vector3Int(ReferencePosition.y, -1 * ReferencePosition.x, 0);

                case -180:
                    return new Vector3Int(Width - 1, Height - 1, 0) + new Vector3Int(-1 * ReferencePosition.x, -1 * ReferencePosition.y, 0);

                case -90:
                    return new Vector3Int(Width - 1, 0, 0) + new Vector3Int(-1 * ReferencePosition.y, ReferencePosition.x, 0);
                
                case 0:
                    return ReferencePosition;

                // Takes y as the new x and counts the new y down from Height - 1.
                case 90:
                    return new Vector3Int(0, Height - 1, 0) + new Vector3Int(ReferencePosition.y, -1 * ReferencePosition.x, 0);
                    

                // Mirrors both axes within the box.
                case 180:
                    return new Vector3Int(Width - 1, Height - 1, 0) + new Vector3Int(-1 * ReferencePosition.x, -1 * ReferencePosition.y, 0);
                    

                // Counts the new x down from Width - 1 and takes x as the new y.
                case 270:
                    return new Vector3Int(Width - 1, 0, 0) + new Vector3Int(-1 * ReferencePosition.y, ReferencePosition.x, 0);
                    

                // Angles not listed here return the reference cell unrotated.
                default:
                    return ReferencePosition;
            }
        }

        // With no rotation argument, overload resolution picks the single-parameter overload, so
        // this is not a recursive call.
        return GetReferencePosition(flipped);
    }

    /// <summary>
    /// Returns the reference cell, mirrored across Width when flipped is true.
    /// </summary>
    public Vector3Int GetReferencePosition(bool flipped)
    {
        if (!flipped) return ReferencePosition;

        // Computed on each call, so it always reflects the current Width.
        return FlipPosition(ReferencePosition);
    }

    /// <summary>
    /// Cells with a terrain adjustment or a terrain requirement; empty unless the decal type is
    /// TerrainAffectingPositions.
    /// </summary>
    public List<Vector3Int> GetAllTerrainRelatedPositions(bool flipped)
    {
        List<Vector3Int> positions = new List<Vector3Int>();

        if (decalPositionType != DecalPositions.TerrainAffectingPositions) return positions;
        
        // TerrainRequirement is tested through its implicit bool conversion.
        var details = from x in PositionRequirements
            where x.TerrainAdjustment != null || x.TerrainRequirement
            select x;

        details.ToList().ForEach(x =>
        {
            positions.Add(flipped ? x.FlippedPosition : x.Position);
        });
        
        return positions;
    }

    /// <summary>
    /// Returns distinct cells for decal placement, chosen by decalPositionType.
    /// </summary>
    public HashSet<Vector3Int> GetAllDecalPositions(bool flipped)
    {
        switch (decalPositionType)
        {
            case DecalPositions.TerrainAffectingPositions:
                // Only terrain adjustments count here; cells with just a terrain requirement are
                // left out.
                return new HashSet<Vector3Int>(GetAllTerrainAdjustments(flipped).Keys);
            case DecalPositions.BlockPositions:
                // Cells blocking either layer, even when PlaceAsDecal is set.
                return new HashSet<Vector3Int>(GetBlockedPositions(flipped, true, true));
            default:
                return new HashSet<Vector3Int>();
        }
    }

    /// <summary>
    /// Data for one local cell; every field except Position and FlippedPosition can be cleared
    /// while the entry stays in the list.
    /// </summary>
    [Serializable]
    public class PositionInfo
    {
        //Defining Info
        public Vector3Int Position;
        /// <summary>
        /// Cached mirror of Position, computed with the owner's Width when the entry is made or
        /// when CalculateFlippedPositions runs.
        /// </summary>
        public Vector3Int FlippedPosition;
        
        //Floor Requirement
        public PositionRequirement FloorRequirement;
        
        //Terrain adjustment
        public TilemapTerrain TerrainAdjustment;
        /// <summary>
        /// Terrain the cell must have, as opposed to TerrainAdjustment, which the object applies.
        /// </summary>
        public TilemapTerrain TerrainRequirement;
        
        //Block data
        public bool BlockHeight;
        public bool BlockGround;
        /// <summary>
        /// The Check flags mark cells to be tested; the block editors set them whenever the
        /// matching Block flag is set.
        /// </summary>
        public bool CheckBlockHeight;
        public bool CheckBlockGround;

        /// <summary>
        /// The owner is needed only to compute the mirror with its current Width.
        /// </summary>
        public PositionInfo(Vector3Int position, PlacementRequirement requirements)
        {
            Position = position;
            // FlipPosition is private, but a nested class can call it.
            FlippedPosition = requirements.FlipPosition(position);
        }
    }

    /// <summary>
    /// Floor rule for a cell; None means no rule, and a cell with no entry reads as None too.
    /// </summary>
    public enum PositionRequirement
    {
        None,
        GroundOrHeight,
        Water,
        Ground,
        Height,
        SameLevel,
        IAHeight,
        HeightOrIAHeight,
        AccessibleSameLevel,
        NotWater
    }

    /// <summary>
    /// Selects the source for GetAllDecalPositions and which other queries return empty; set only
    /// through the serialized field.
    /// </summary>
    private enum DecalPositions { TerrainAffectingPositions, BlockPositions }
}
