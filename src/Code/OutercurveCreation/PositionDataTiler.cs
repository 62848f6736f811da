/*
 * Turns the per-position data of a generated map into tiles spread over many tilemaps.
 * GenerateTiles classifies every data position (edgecase outer wall, outer wall, water outer wall,
 * inaccessible biome, premade area, ground or height) and records each chosen tile in the
 * tilemapFills buffer. It then runs passes for extra height terrain, edgecase water and fences,
 * and shadows, writes the whole buffer with one SetTiles call per tilemap, and only then places
 * filler props and copies shader data, since those steps read or follow the written tiles.
 * GenerateOnlyShadows repeats only the shadow part, while PlacePath, GeneratePropFences and
 * CreateInternalTerrain write to tilemaps directly instead of through the buffer. The helpers rely
 * on waterTile and fenceTile, which GenerateTiles caches first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;

public class PositionDataTiler : MonoBehaviour
{
    /// <summary>
    /// Each source gets CopyCustomData called as the last step of GenerateTiles, after every
    /// buffered tile has been written.
    /// </summary>
    public List<CustomTilemapDataSource> ShaderDataSources = new List<CustomTilemapDataSource>();
    public LevelGenerator Generator;
    /// <summary>
    /// Edgecase outer wall positions that have at least one edgecase neighbour. SetEdgecaseTile
    /// collects them during the main loop and SetEdgecaseWaterAndFences decides later whether each
    /// becomes fence or water.
    /// </summary>
    private List<Vector3Int> EdgecasePositions = new List<Vector3Int>();
    /// <summary>
    /// Border positions of FullBlocked subbiomes mapped to their subbiome. TryAdd keeps the first
    /// subbiome stored for a position. PlaceFillerProps reads these after the tiles are written.
    /// </summary>
    private Dictionary<Vector3Int, TilemapSubbiome> PotentialFillerPropPositions = new Dictionary<Vector3Int, TilemapSubbiome>();

    // temporary placeholders
    public TileBase PlaceholderA;
    public TileBase PlaceholderB;
    public TileBase PlaceholderC;
    public TileBase PlaceholderD;
    public TileBase PlaceholderE;
    public TileBase PlaceholderF;

    /// <summary>
    /// Cached from the level biome at the start of GenerateTiles. SetEdgecaseTile,
    /// SetOuterWallTiles and SetEdgecaseWaterAndFences read these fields, so those helpers need
    /// GenerateTiles to have set them first.
    /// </summary>
    private TileBase waterTile;
    private TileBase fenceTile;

    /// <summary>
    /// Buffer of pending tiles, keyed by tilemap and then by position. A later write to the same
    /// position replaces an earlier one, so the order of the passes in GenerateTiles decides which
    /// tile wins. SetTiles flushes it.
    /// </summary>
    Dictionary<Tilemap, Dictionary<Vector3Int, TileBase>> tilemapFills = new Dictionary<Tilemap, Dictionary<Vector3Int, TileBase>>();

    // terrain
    [Header("Shadow Terrain")]
    public TileBase ShadowBorder;
    /// <summary>
    /// ShadowFill marks shadowed inaccessible positions. ShadowBorder is used for accessible
    /// borders and for every position the shadow passes leave empty.
    /// </summary>
    public TileBase ShadowFill;

    private void Awake()
    {
        Generator = gameObject.GetComponent<LevelGenerator>();
    }

    /// <summary>
    /// The passes after the loop depend on its results: SetEdgecaseWaterAndFences needs
    /// EdgecasePositions, and the shadow passes need the ShadowFill entries written here. Changing
    /// their order changes which tile wins at a shared position.
    /// </summary>
    public void GenerateTiles(GeneratedMap map)
    {
        LevelGenerator.Instance.StabilizeGeneration(7);
        waterTile = LevelGenerator.Instance.Map.LevelBiome.WaterTile;
        fenceTile = LevelGenerator.Instance.Map.LevelBiome.FenceTile;

        // Reset on every call so positions and tiles from an earlier map do not carry over into
        // this one.
        EdgecasePositions = new List<Vector3Int>();
        PotentialFillerPropPositions = new Dictionary<Vector3Int, TilemapSubbiome>();
        tilemapFills = new Dictionary<Tilemap, Dictionary<Vector3Int, TileBase>>();

        // The HashSet drops duplicate positions, so each position is classified only once.
        HashSet<Vector3Int> positionDataPoints = new HashSet<Vector3Int>(map.GetAllDataPositions());
        foreach (Vector3Int position in positionDataPoints)
        {
            PositionData data = map.GetPositionDataViaDataPosition(position);

            // The order of these branches matters. An edgecase outer wall is tested first, then
            // IsValidOuterWall(false), then IsValidOuterWall(true). Only the first branch that
            // matches runs, so the water variant is reached only when the plain outer wall test
            // fails.
            if (data.IsInaccessible())
            {
                if (data.IsEdgecaseOuterWall)
                {
                    SetEdgecaseTile(position, map);
                }
                else if (data.IsValidOuterWall(false))
                {
                    SetOuterWallTiles(position, map);
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
                else if (data.IsValidOuterWall(true))
                {
                    AddToTileDictionary(map.GroundTilemap, position, waterTile);
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
                else if (data.IsInaccessibleBiome())
                {
                    SetInaccessibleBiomeTile(position, data, map);
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
            }
            // Custom inaccessible positions always get ShadowFill, whichever branch above ran.
            if (data.IsCustomInaccessible)
            {
                AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
            }

            // A premade area copies its tiles from the prefab's template tilemaps, read at this
            // position translated into template coordinates. Wall tiles shift by (1,-1,0), and
            // height tiles are read 3 rows higher in the template and placed at (1,2,z).
            if (data.Area.IsPremadeArea)
            {
                Vector3Int templatePositon = map.WorldPositionToTilemapPosition(data.Position, data.Area.position);
                PremadeArea areaComponent = data.Area.AreaPrefab.GetComponent<PremadeArea>();
                TileBase groundTile = areaComponent.TerrainTilemap.GetTile(templatePositon);

                AddToTileDictionary(map.Wall2Tilemap, data.Position + new Vector3Int(1, -1, 0), areaComponent.Walls2Tilemap.GetTile(templatePositon));
                AddToTileDictionary(map.Wall1Tilemap, data.Position + new Vector3Int(1, -1, 0), areaComponent.Walls1Tilemap.GetTile(templatePositon));

                PositionData frontTile;
                // The z layer is 1 when the right neighbour exists and is ground, and 2 otherwise.
                // For example, a missing right neighbour or one with height gives z = 2.
                int edge = map.TryGetPositionDataViaDataPosition(data.Position + Vector3Int.right, out frontTile) && frontTile.IsGround() ? 1 : 2;
                AddToTileDictionary(map.HeightTilemap, data.Position + new Vector3Int(1, 2, edge), areaComponent.HeightEdgeTilemap.GetTile(templatePositon + 3 * Vector3Int.up));
                AddToTileDictionary(map.HeightTerrainTilemap, data.Position + new Vector3Int(1, 2, 2), areaComponent.HeightTerrainTilemap.GetTile(templatePositon + 3 * Vector3Int.up));
                // When the template has a ground tile, continue skips the generic ground and
                // height placement below. Otherwise the position falls through and is tiled as if
                // it were not premade.
                if (groundTile != null)
                {
                    AddToTileDictionary(map.GroundTilemap, data.Position, groundTile);
                    // The terrain is overridden only when the biome maps this ground tile to a
                    // terrain. Later, CanPlaceInternalTile refuses any position that has an
                    // adjusted terrain.
                    TilemapTerrain adjustedTerrain = map.LevelBiome.DetermineTerrain(groundTile);
                    if (adjustedTerrain != null)
                    {
                        data.AdjustedTerrain = adjustedTerrain;
                    }
                    continue;
                }
            }

            // Ground outside inaccessible biomes gets flat terrain. A height position that is
            // still accessible gets its top tiles, its front walls and wall ground underneath.
            if (data.IsGround() && !data.IsInaccessibleBiome())
            {
                AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
            }
            else if (data.HasHeight() && !data.IsInaccessible())
            {
                PlaceHeightTerrainTiles(position, map);
                PlaceHeightFrontTiles(position, map, data);
                AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().Wall.WallGround);
            }
        }

        AddAdditionalTerrainTiles(map);

        SetEdgecaseWaterAndFences(map);

        // This writes over any ShadowFill already buffered at the same accessible border position.
        AddToTileDictionary(map.GroundShadowTilemap, map.GetAccessibleBorderDataPositions(), ShadowBorder);

        map.NonheightEdgecaseClusters.ForEach(x =>
        {
            AddToTileDictionary(map.GroundShadowTilemap, x, ShadowBorder);
        });

        // The shadow passes run in a fixed order. Outer wall shadows are removed first.
        // AddMissingShadowTiles then gives every data position still lacking an entry a
        // ShadowBorder, and CorrectForCustomShadows finally spreads ShadowFill between
        // neighbouring custom inaccessible positions.
        RemoveInaccessibleHeightShadows(map);
        AddMissingShadowTiles(map);
        CorrectForCustomShadows(map);

        SetTiles();

        // Runs after SetTiles because PlaceFillerProps checks the sprites actually present on
        // OuterWallEdgecaseTilemap.
        PlaceFillerProps(map, PotentialFillerPropPositions);

        foreach (var item in ShaderDataSources)
        {
            item.CopyCustomData();
        }
    }

    /// <summary>
    /// Only the shadow buffer is rebuilt, so SetTiles writes only GroundShadowTilemap here. The
    /// accessible border and outer wall removal passes are not run, so the valid outer walls keep
    /// their ShadowFill, and everything else without an entry ends up as ShadowBorder.
    /// </summary>
    public void GenerateOnlyShadows(GeneratedMap map)
    {
        tilemapFills = new Dictionary<Tilemap, Dictionary<Vector3Int, TileBase>>();

        HashSet<Vector3Int> positionDataPoints = new HashSet<Vector3Int>(map.GetAllDataPositions());
        foreach (Vector3Int position in positionDataPoints)
        {
            PositionData data = map.GetPositionDataViaDataPosition(position);

            if (data.IsInaccessible())
            {
                if (data.IsEdgecaseOuterWall)
                {
                    // This is the same four-neighbour test as SetEdgecaseTile, but nothing is
                    // recorded. An edgecase with no edgecase neighbour gets no shadow entry here
                    // and is later filled with ShadowBorder.
                    if ((map.TryGetPositionDataViaDataPosition(position + Vector3Int.up, out PositionData up) && up.IsEdgecaseOuterWall) ||
                        (map.TryGetPositionDataViaDataPosition(position + Vector3Int.down, out PositionData down) && down.IsEdgecaseOuterWall) ||
                        (map.TryGetPositionDataViaDataPosition(position + Vector3Int.left, out PositionData left) && left.IsEdgecaseOuterWall) ||
                        (map.TryGetPositionDataViaDataPosition(position + Vector3Int.right, out PositionData right) && right.IsEdgecaseOuterWall))
                    {
                        AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                    }
                }
                else if (data.IsValidOuterWall(false))
                {
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
                else if (data.IsValidOuterWall(true))
                {
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
                else if (data.IsInaccessibleBiome())
                {
                    AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
                }
            }
            if (data.IsCustomInaccessible)
            {
                AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
            }
        }

        AddMissingShadowTiles(map);
        CorrectForCustomShadows(map);

        SetTiles();
    }

    /// <summary>
    /// Writes directly to the tilemaps without using the buffer. Ground fences go onto
    /// OuterWallEdgecaseTilemap as given. Height fences move two rows up with z kept, for example
    /// (5,3,0) becomes (5,5,0), to sit on top of the raised terrain.
    /// </summary>
    public void GeneratePropFences(Dictionary<TileBase, List<Vector3Int>> groundPositions, Dictionary<TileBase, List<Vector3Int>> heightPositions)
    {
        GeneratedMap map = LevelGenerator.Instance.Map;
        foreach (TileBase tile in groundPositions.Keys)
        {
            map.OuterWallEdgecaseTilemap.SetTiles(groundPositions[tile].ToArray(), GetTileArray(groundPositions[tile].Count, tile));
        }


        foreach (TileBase tile in heightPositions.Keys)
        {
            List<Vector3Int> positions = new List<Vector3Int>();
            for (int i = 0; i < heightPositions[tile].Count; i++)
            {
                positions.Add(heightPositions[tile][i] + 2 * Vector3Int.up);
            }

            map.HeightFenceTilemap.SetTiles(positions.ToArray(), GetTileArray(positions.Count, tile));
        }
    }

    /// <summary>
    /// For every edge position of each level 1 cluster, this collects the neighbours to the left,
    /// up-left and up. For example, edge (4,4) yields (3,4), (3,5) and (4,5). Flat terrain is then
    /// placed at each collected position offset by (0,2,2) on HeightTerrainTilemap, skipping
    /// premade areas. Duplicates just write the same entry again.
    /// </summary>
    private void AddAdditionalTerrainTiles(GeneratedMap map)
    {
        List<TilemapCluster> heightClusters = map.AllClusters.Where(x => x.Level == 1).ToList();
        List<Vector3Int> additionalPositions = new List<Vector3Int>();
        for (int j = 0; j < heightClusters.Count; j++)
        {
            TilemapCluster cluster = heightClusters[j];
            for (int i = 0; i < cluster.EdgePositions.Count; i++)
            {
                Vector3Int position = cluster.EdgePositions[i];
                additionalPositions.Add(position + Vector3Int.left);
                additionalPositions.Add(position + Vector3Int.left + Vector3Int.up);
                additionalPositions.Add(position + Vector3Int.up);
            }

            // RemoveAll scans the whole list gathered so far, so positions added for an earlier
            // cluster are also dropped if they lie on this cluster's edge.
            additionalPositions.RemoveAll(x => cluster.EdgePositions.Contains(x));

        }

        bool hasCustomHeightTerrain = map.LevelBiome.UseCustomHeightTerrain;
        for (int i = 0; i < additionalPositions.Count; i++)
        {
            Vector3Int position = additionalPositions[i];
            if (map.GetPositionDataViaDataPosition(position).Area.IsPremadeArea) { continue; }
            // With custom height terrain, the terrain is sampled one column right and one row
            // down, for example (3,5) reads terrain at (4,4).
            Vector3Int terrainPosition = hasCustomHeightTerrain ? position + new Vector3Int(1, -1, 0) : position;
            AddToTileDictionary(map.HeightTerrainTilemap, position + new Vector3Int(0, 2, 2), map.GetTerrain(terrainPosition, true).FlatTerrain);
        }
    }

    /// <summary>
    /// Spreads ShadowFill between custom inaccessible positions. For every buffered shadow position
    /// that is custom inaccessible, each of its four neighbours that is also custom inaccessible is
    /// set to ShadowFill. The keys are snapshotted first, so neighbours added here can be written
    /// but are not themselves used as sources in the same pass.
    /// </summary>
    private void CorrectForCustomShadows(GeneratedMap map)
    {
        Dictionary<Vector3Int, TileBase> shadowPositions = tilemapFills[map.GroundShadowTilemap];
        List<Vector3Int> positions = new List<Vector3Int>(shadowPositions.Keys);

        List<Vector3Int> checks = new List<Vector3Int>() { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right };

        foreach (Vector3Int position in positions)
        {
            if (map.TryGetPositionDataViaDataPosition(position, out PositionData data))
            {
                if (data.IsCustomInaccessible)
                {
                    for (int i = 0; i < checks.Count; i++)
                    {
                        Vector3Int currentCheck = position + checks[i];
                        // A neighbour that already holds ShadowFill needs no change.
                        if (positions.Contains(currentCheck) && shadowPositions[currentCheck] == ShadowFill) { continue; }
                        if (map.TryGetPositionDataViaDataPosition(currentCheck, out PositionData checkData))
                        {
                            if (checkData.IsCustomInaccessible)
                            {
                                shadowPositions[currentCheck] = ShadowFill;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the shadow entry of every position that passes IsValidOuterWall(false).
    /// AddMissingShadowTiles runs next and refills those positions with ShadowBorder, so in
    /// GenerateTiles plain outer walls end up with ShadowBorder, not ShadowFill.
    /// </summary>
    private void RemoveInaccessibleHeightShadows(GeneratedMap map)
    {
        Dictionary<Vector3Int, TileBase> shadowPositions = new Dictionary<Vector3Int, TileBase>(tilemapFills[map.GroundShadowTilemap]);
        HashSet<Vector3Int> possibleShadowBorderPositions = new HashSet<Vector3Int>();
        // remove all height positions that dont have an accessible match
        new List<Vector3Int>(shadowPositions.Keys).ForEach(x =>
        {
            if (map.TryGetPositionDataViaDataPosition(x, out PositionData data) && data.IsValidOuterWall(false))
            {
                tilemapFills[map.GroundShadowTilemap].Remove(x);
            }
        });

        // check for up right shadow borders
        Dictionary<Vector3Int, TileBase> positions = tilemapFills[map.GroundShadowTilemap];
        foreach (Vector3Int position in possibleShadowBorderPositions)
        {
            if (positions.ContainsKey(position + Vector3Int.right))
            {
                positions.Add(position, ShadowBorder);
            }
        }
    }


    /// <summary>
    /// Works on a snapshot split into border and non-border sets. For a border position B where
    /// B+(1,1) is a border and B+(1,0) is not, B+(0,1) becomes a border. For example, B=(2,2), with
    /// (3,3) a border and (3,2) a fill, makes (2,3) a border. Additions are not fed back into the
    /// sets, so the pass does not cascade.
    /// </summary>
    private void AddMissingShadowTiles(GeneratedMap map)
    {
        Dictionary<Vector3Int, TileBase> shadowPositions = new Dictionary<Vector3Int, TileBase>(tilemapFills[map.GroundShadowTilemap]);
        HashSet<Vector3Int> shadowBorderPositions = new HashSet<Vector3Int>();
        HashSet<Vector3Int> shadowPositionsHashSet = new HashSet<Vector3Int>();

        foreach (Vector3Int position in shadowPositions.Keys)
        {
            if (shadowPositions[position] == ShadowBorder)
            {
                shadowBorderPositions.Add(position);
            }
            else
            {
                shadowPositionsHashSet.Add(position);
            }
        }

        // check for up right shadow borders
        foreach (Vector3Int position in shadowBorderPositions)
        {
            if (shadowBorderPositions.Contains(position + Vector3Int.up + Vector3Int.right) && shadowPositionsHashSet.Contains(position + Vector3Int.right))
            {
                AddToTileDictionary(map.GroundShadowTilemap, position + Vector3Int.up, ShadowBorder);
            }
        }

        // After this loop, every data position has exactly one shadow entry.
        foreach (Vector3Int position in map.GetAllDataPositions())
        {
            // fill rest of the positions with shadow tiles
            if (!tilemapFills[map.GroundShadowTilemap].ContainsKey(position))
            {
                tilemapFills[map.GroundShadowTilemap].Add(position, ShadowBorder);
            }
        }
    }

    /// <summary>
    /// Applies the same tile to every listed position; a null tile adds nothing.
    /// </summary>
    private void AddToTileDictionary(Tilemap tilemap, List<Vector3Int> positions, TileBase tile)
    {
        for (int i = 0; i < positions.Count; i++)
        {
            AddToTileDictionary(tilemap, positions[i], tile);
        }
    }

    /// <summary>
    /// A null tile is ignored, so a missing template or terrain tile never clears an entry buffered
    /// earlier. The first write to a tilemap creates its inner dictionary.
    /// </summary>
    private void AddToTileDictionary(Tilemap tilemap, Vector3Int position, TileBase tile)
    {
        if (tile == null) { return; }
        if (tilemapFills.ContainsKey(tilemap))
        {
            tilemapFills[tilemap][position] = tile;
            return;
        }

        Dictionary<Vector3Int, TileBase> dict = new Dictionary<Vector3Int, TileBase>();
        dict.Add(position, tile);
        tilemapFills.Add(tilemap, dict);
    }

    /// <summary>
    /// Keys and Values of an unmodified Dictionary enumerate in matching order, so positions[i]
    /// pairs with tiles[i]. Each tilemap receives a single batched SetTiles call. The buffer is
    /// left as it is after the flush.
    /// </summary>
    private void SetTiles()
    {
        List<Tilemap> tilemaps = new List<Tilemap>(tilemapFills.Keys);
        for (int i = 0; i < tilemaps.Count; i++)
        {
            Tilemap tilemap = tilemaps[i];
            Vector3Int[] positions = tilemapFills[tilemap].Keys.ToArray();
            TileBase[] tiles = tilemapFills[tilemap].Values.ToArray();
            tilemap.SetTiles(positions, tiles);
        }
    }

    /// <summary>
    /// A border with a border tile and any type other than FullBlocked is tiled by type. Blocked
    /// puts the border on the edgecase tilemap over flat ground. Water uses the border as the
    /// ground tile. MixedWaterBlocked picks a random MixedBorder entry. Any other type also uses
    /// the border as ground. FullBlocked applies whether or not the position is a border.
    /// </summary>
    private void SetInaccessibleBiomeTile(Vector3Int position, PositionData data, GeneratedMap map)
    {
        if (data.IsBorder && data.Biome.Border != null && data.Biome.borderType != TilemapSubbiome.BorderType.FullBlocked)
        {
            if (data.Biome.borderType == TilemapSubbiome.BorderType.Blocked)
            {
                AddToTileDictionary(map.OuterWallEdgecaseTilemap, position, data.GetBiome().Border);
                AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
            } else if (data.Biome.borderType == TilemapSubbiome.BorderType.Water)
            {
                AddToTileDictionary(map.GroundTilemap, position, data.GetBiome().Border);
            }
            else if (data.Biome.borderType == TilemapSubbiome.BorderType.MixedWaterBlocked)
            {
                AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
                // The random index scales Random.value by the list size. For example, with 4
                // entries a value of 0.6 gives index 2.
                int random = (int)(Random.value * data.Biome.MixedBorder.Count);
                if (random == 0)
                {
                    // Index 0 goes onto GroundTilemap and replaces the flat terrain just buffered
                    // at the same key. Any other index is placed above flat ground.
                    AddToTileDictionary(map.GroundTilemap, position, data.Biome.MixedBorder[random]);
                }
                else
                {
                    AddToTileDictionary(map.OuterWallEdgecaseTilemap, position, data.Biome.MixedBorder[random]);
                    AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
                }
            }
            else
            {
                AddToTileDictionary(map.GroundTilemap, position, data.GetBiome().Border);
            }
        }
        else if(data.Biome.borderType == TilemapSubbiome.BorderType.FullBlocked)
        {
            if (data.IsBorder)
            {
                // add to candidates for filler prop spawning
                PotentialFillerPropPositions.TryAdd(position, data.Biome);
            }
            // If the subbiome's Border is null, nothing lands on OuterWallEdgecaseTilemap.
            // PlaceFillerProps later sees the empty sprite there and places a prop at such border
            // positions.
            AddToTileDictionary(map.OuterWallEdgecaseTilemap, position, data.GetBiome().Border);
            AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
        }
        else
        {
            AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().FlatTerrain);
        }
    }

    /// <summary>
    /// Every recorded edgecase is shadowed. Members of fence chains get terrain, a fence and a
    /// blocked position. The rest become inaccessible water unless they belong to an inaccessible
    /// biome.
    /// </summary>
    private void SetEdgecaseWaterAndFences(GeneratedMap map)
    {
        List<Vector3Int> fencePositions = SelectFencePositions(EdgecasePositions);
        for (int i = 0; i < EdgecasePositions.Count; i++)
        {
            Vector3Int current = EdgecasePositions[i];
            AddToTileDictionary(map.GroundShadowTilemap, current, ShadowFill);
            if (fencePositions.Contains(current)) 
            {
                // place these fences on top of areas where the ground tile would otherwise be water
                // replace with biome nature terrain
                
                // dirty solution to get base terrain on these places
                if (map.TryGetPositionDataViaDataPosition(current, out PositionData positionData))
                {
                    AddToTileDictionary(map.GroundTilemap, current, positionData.GetTerrain().FlatTerrain);
                } else
                {
                    // Without position data, the flat terrain of the first terrain of the first
                    // area's subbiome is used.
                    AddToTileDictionary(map.GroundTilemap, current, map.AllAreas[0].Subbiome.Terrain[0].FlatTerrain);
                }

                AddToTileDictionary(map.OuterWallEdgecaseTilemap, current, fenceTile);
                map.GetPositionDataViaDataPosition(current).BlockPosition(true, true);
            }
            else if(!map.GetPositionDataViaDataPosition(current).IsInaccessibleBiome())
            {
                map.GetPositionDataViaDataPosition(current).TurnIntoInaccessibleWater();
                AddToTileDictionary(map.GroundTilemap, current, waterTile);
            }
        }
    }

    /// <summary>
    /// Groups edgecases into 4-connected chains. A chain is fenced only if no member has more than
    /// 2 edgecase neighbours and at least one member has exactly 1, an open end. A straight line of
    /// 3 (1,2,1) is fenced. A T-shape, whose centre has 3, is not. A 2x2 square (all 2s) has no end
    /// and is not fenced.
    /// </summary>
    private List<Vector3Int> SelectFencePositions(List<Vector3Int> edgecases)
    {
        List<Vector3Int> fencePositions = new List<Vector3Int>();
        List<Vector3Int> checkedPositions = new List<Vector3Int>();

        for (int i = 0; i < edgecases.Count; i++)
        {
            Vector3Int position = edgecases[i];
            // Positions already reached while walking an earlier chain are skipped, so each chain
            // is judged once.
            if (!checkedPositions.Contains(position))
            {
                List<Vector3Int> edgecaseChain = new List<Vector3Int> { position };
                GetSurroundingEdgecases(position, EdgecasePositions, ref edgecaseChain, ref checkedPositions);

                bool isOver3Wide = false;
                bool hasSingleEntrance = false;
                foreach (Vector3Int chainPosition in edgecaseChain)
                {
                    int neighbours = CountNeighbours(chainPosition, EdgecasePositions); 
                    if (neighbours > 2)
                    {
                        isOver3Wide = true;
                    } else if (!hasSingleEntrance && neighbours == 1)
                    {
                        hasSingleEntrance = true;
                    }
                }

                if (!isOver3Wide & hasSingleEntrance)
                {
                    fencePositions.AddRange(edgecaseChain);
                }
            }
        }

        return fencePositions;
    }

    /// <summary>
    /// A recursive depth-first walk. The caller seeds group with the start position. A neighbour is
    /// collected only if it is in possiblePositions and not yet in group. Every position walked is
    /// added to checkedPositions, which is how SelectFencePositions skips chain members later.
    /// Recursion depth grows with chain length.
    /// </summary>
    private void GetSurroundingEdgecases(Vector3Int position, List<Vector3Int> possiblePositions, ref List<Vector3Int> group, ref List<Vector3Int> checkedPositions)
    {
        checkedPositions.Add(position);

        List<Vector3Int> neighbours = new List<Vector3Int>();
        neighbours.Add(position + Vector3Int.up);
        neighbours.Add(position + Vector3Int.right);
        neighbours.Add(position + Vector3Int.down);
        neighbours.Add(position + Vector3Int.left);

        List<Vector3Int> unvisited = new List<Vector3Int>();
        foreach (Vector3Int neighbour in neighbours)
        {
            if (possiblePositions.Contains(neighbour) && !group.Contains(neighbour))
            {
                checkedPositions.Add(position);
                unvisited.Add(neighbour);
            }
        }

        for (int i = 0; i < unvisited.Count; i++)
        {
            Vector3Int pos = unvisited[i];
            group.Add(pos);
            GetSurroundingEdgecases(pos, possiblePositions, ref group, ref checkedPositions);
        }
    }

    /// <summary>
    /// Counts the four orthogonal neighbours present in the list, giving a value from 0 to 4.
    /// </summary>
    private int CountNeighbours(Vector3Int position, List<Vector3Int> possiblePositions)
    {
        int neighbours = 0;
        if (possiblePositions.Contains(position + Vector3Int.up)) { neighbours++; };
        if (possiblePositions.Contains(position + Vector3Int.right)) { neighbours++; };
        if (possiblePositions.Contains(position + Vector3Int.down)) { neighbours++; };
        if (possiblePositions.Contains(position + Vector3Int.left)) { neighbours++; };

        return neighbours;
    }

    /// <summary>
    /// An edgecase with an edgecase neighbour is recorded for the later fence or water decision and
    /// shadowed. An isolated one becomes inaccessible water right away.
    /// </summary>
    private void SetEdgecaseTile(Vector3Int position, GeneratedMap map)
    {
        if ((map.TryGetPositionDataViaDataPosition(position + Vector3Int.up, out PositionData up) && up.IsEdgecaseOuterWall) ||
            (map.TryGetPositionDataViaDataPosition(position + Vector3Int.down, out PositionData down) && down.IsEdgecaseOuterWall) ||
            (map.TryGetPositionDataViaDataPosition(position + Vector3Int.left, out PositionData left) && left.IsEdgecaseOuterWall) ||
            (map.TryGetPositionDataViaDataPosition(position + Vector3Int.right, out PositionData right) && right.IsEdgecaseOuterWall))
        {
            EdgecasePositions.Add(position);
            AddToTileDictionary(map.GroundShadowTilemap, position, ShadowFill);
        }
        else
        {
            map.TryGetPositionDataViaDataPosition(position, out PositionData data);
            map.GetPositionDataViaDataPosition(position).TurnIntoInaccessibleWater();
            AddToTileDictionary(map.GroundTilemap, position, waterTile);
        }
    }


    /// Edgecases
    /// 
    private void FillEdgecaseClusters(GeneratedMap map)
    {
        int total = 0;
        foreach (var cluster in map.NonheightEdgecaseClusters)
        {
            foreach (var position in cluster)
            {
                map.GroundTilemap.SetTile(position, waterTile);
            }
            total++;
        }
    }

    /// Path
    /// 
    public void PlacePath()
    {
        List<List<Vector3Int>> pathPositions = Generator.Map.GetPathPositions();
        BezierCurve curve = GetComponent<BezierCurve>();
        bool curvedPath = LevelGenerator.Instance.Map.LevelBiome.CurvedPath;
        for (int i = 0; i < pathPositions.Count; i++)
        {
            List<Vector3Int> pathTilePositions = curvedPath ? curve.DrawCubicBezier(pathPositions[i]) : curve.DrawStraightPath(pathPositions[i]);
            PlacePathTiles(pathTilePositions);
        }
    }

    /// <summary>
    /// Writes directly to the tilemaps. Only accessible positions whose area has a subbiome are
    /// used. Each one is marked as a path with the path terrain as its adjusted terrain, so
    /// CanPlaceInternalTile refuses it if CreateInternalTerrain runs afterwards.
    /// </summary>
    private void PlacePathTiles(List<Vector3Int> pathPositions)
    {
        GeneratedMap map = Generator.Map;

        List<Vector3Int> flatPositions = new List<Vector3Int>();
        List<Vector3Int> stairsPositions = new List<Vector3Int>();
        List<TileBase> flatTiles = new List<TileBase>();
        List<TileBase> stairsTiles = new List<TileBase>();

        for (int i = 0; i < pathPositions.Count; i++)
        {
            Vector3Int tilePosition = pathPositions[i];
            if (map.GetPositionDataViaDataPosition(tilePosition).IsAccessible(false) && map.GetPositionDataViaDataPosition(tilePosition).Area.Subbiome != null)
            {
                PositionData data = map.GetPositionDataViaDataPosition(tilePosition);
                data.IsPath = true;
                data.AdjustedTerrain = data.Area.Subbiome.Path;
                if (!data.IsGround() && data.IsHeight(false))
                {
                    // A height position that is not ground draws its path on the raised layer, two
                    // rows up on z 2. For example, (4,6,0) becomes (4,8,2).
                    tilePosition = new Vector3Int(tilePosition.x, tilePosition.y + 2, 2);
                    stairsPositions.Add(tilePosition);

                    stairsTiles.Add(data.Area.Subbiome.Path.FlatTerrain);
                }
                else
                {
                    flatPositions.Add(tilePosition);
                    flatTiles.Add(map.GetPositionDataViaDataPosition(tilePosition).Area.Subbiome.Path.FlatTerrain);
                }

            }
        }

        map.GroundTilemap.SetTiles(flatPositions.ToArray(), flatTiles.ToArray());
        map.HeightTerrainTilemap.SetTiles(stairsPositions.ToArray(), stairsTiles.ToArray());
    }

    // Height
    public void PlaceHeight(Vector3Int position, PositionData data, int height, Tilemap tilemap, string direction, GeneratedMap map, bool isOuterWall, bool isEdge)
    {
        if (data.Area == null) { return; }
        Vector3Int compensation = new Vector3Int(0, 1, 1);
        List<TileBase> wallTiles = GetWallTiles(direction, data.Area.Subbiome.Terrain[0], height, isEdge);
        // The list is empty only for a direction string other than left, right or straight.
        if (wallTiles.Count > 0) { map.WallFrontPositions.Add(data.Position); }

        for (int i = 0; i < wallTiles.Count; i++)
        {
            Vector3Int wallFrontPosition = position + i * compensation;
            PositionData frontData = map.GetPositionDataViaDataPosition(wallFrontPosition);
            // Both the tile's row and the row above get wall ground on z 0.
            AddToTileDictionary(map.GroundTilemap, new Vector3Int(wallFrontPosition.x, wallFrontPosition.y, 0), data.GetTerrain().Wall.WallGround);
            AddToTileDictionary(map.GroundTilemap, new Vector3Int(wallFrontPosition.x, wallFrontPosition.y + 1, 0), data.GetTerrain().Wall.WallGround);
            Tilemap chosenTilemap;
            // Every tile except the last goes to the wall layer matching its z. The last one goes
            // to OuterWallTilemap for outer walls and HeightTilemap otherwise.
            if (i < wallTiles.Count - 1)
            {
                chosenTilemap = ChooseHeightTilemap(wallFrontPosition, map);
            }
            else
            {
                chosenTilemap = isOuterWall ? map.OuterWallTilemap : map.HeightTilemap;
            }
            // A z outside 0 to 3 has no wall layer, so the tilemap passed in is used instead.
            if (chosenTilemap != null)
            {
                AddToTileDictionary(chosenTilemap, wallFrontPosition, wallTiles[i]);
            }
            else
            {
                AddToTileDictionary(tilemap, wallFrontPosition, wallTiles[i]);
            }

            if (frontData != null) { frontData.IsWall = true; }
        }

        if (isEdge)
        {
            data.IsWall = true;
            if (isOuterWall)
            {
                if (direction == "right")
                {
                    // For outer walls the top piece sits three rows up with z unchanged. The inner
                    // edge branch below uses two rows up and two z layers higher.
                    Vector3Int topWallPosition = position + 3 * new Vector3Int(compensation.x, compensation.y, 0);
                    AddToTileDictionary(map.OuterWallTilemap, topWallPosition, data.GetTerrain().Wall.EdgeRightWallTop);
                }
                else if (direction == "left")
                {
                    Vector3Int topWallPosition = position + 3 * new Vector3Int(compensation.x, compensation.y, 0);
                    AddToTileDictionary(map.OuterWallTilemap, topWallPosition, data.GetTerrain().Wall.EdgeLeftWallTop);
                }

            }
            else
            {
                if (direction == "right")
                {
                    AddToTileDictionary(map.HeightTilemap, position + 2 * compensation, data.GetTerrain().Wall.EdgeRightWallTopTransparent);
                }
                else if (direction == "left")
                {
                    AddToTileDictionary(map.HeightTilemap, position + 2 * compensation, data.GetTerrain().Wall.EdgeLeftWallTopTransparent);
                }
            }
        }

        if (isOuterWall && data.HasHeight())
        {
            data.IsWall = true;
        }
    }

    /// <summary>
    /// Maps z 0 to 3 onto wall layers 1 to 4; any other z returns null.
    /// </summary>
    private Tilemap ChooseHeightTilemap(Vector3Int position, GeneratedMap map)
    {
        switch (position.z)
        {
            case 0: return map.Wall1Tilemap;
            case 1: return map.Wall2Tilemap;
            case 2: return map.Wall3Tilemap;
            case 3: return map.Wall4Tilemap;
            default: return null;
        }
    }

    /// <summary>
    /// Starts with a ground piece and a middle piece for the direction, using the edge variants for
    /// left and right edges; straight ignores isEdge. It then adds height minus 3 full-wall pieces,
    /// with straight repeating its middle piece. For example, right, height 4 and edge gives
    /// [EdgeRightWallGround, EdgeRightWallMiddle, EdgeRightWallFullWall]. A height of 3 or less
    /// adds none.
    /// </summary>
    private List<TileBase> GetWallTiles(string direction, TilemapTerrain terrain, int height, bool isEdge)
    {
        List<TileBase> wall = new List<TileBase>();
        switch (direction)
        {
            case ("left"):
                if (isEdge)
                {
                    wall = new List<TileBase> { terrain.Wall.EdgeLeftWallGround, terrain.Wall.EdgeLeftWallMiddle };
                    break;
                }
                wall = new List<TileBase> { terrain.Wall.LeftWallGround, terrain.Wall.LeftWallMiddle };
                break;
            case ("right"):
                if (isEdge)
                {
                    wall = new List<TileBase> { terrain.Wall.EdgeRightWallGround, terrain.Wall.EdgeRightWallMiddle };
                    break;
                }
                wall = new List<TileBase> { terrain.Wall.RightWallGround, terrain.Wall.RightWallMiddle };
                break;
            case ("straight"):
                wall = new List<TileBase> { terrain.Wall.StraightWallGround, terrain.Wall.StraightWallMiddle };
                break;
        }

        for (int i = 0; i < height - 3; i++)
        {
            switch (direction)
            {
                case ("left"):
                    if (isEdge)
                    {
                        wall.Add(terrain.Wall.EdgeLeftWallFullWall);
                        break;
                    }
                    wall.Add(terrain.Wall.LeftWallFullWall);
                    break;
                case ("right"):
                    if (isEdge)
                    {
                        wall.Add(terrain.Wall.EdgeRightWallFullWall);
                        break;
                    }
                    wall.Add(terrain.Wall.RightWallFullWall);
                    break;
                case ("straight"):
                    wall.Add(terrain.Wall.StraightWallMiddle);
                    break;
            }
        }
        return wall;
    }

    /// <summary>
    /// The top of a height position is drawn two rows up on z 2. The accessible edge goes onto
    /// HeightTilemap, and the surface tile comes either from the custom height terrain or from the
    /// position's flat terrain. A null terrain yields a null tile, which AddToTileDictionary skips.
    /// </summary>
    public void PlaceHeightTerrainTiles(Vector3Int position, GeneratedMap map)
    {
        Vector3Int terrainPosition = new Vector3Int(0, 2, 2);
        AddToTileDictionary(map.HeightTilemap, position + terrainPosition, map.GetTerrain(position).Wall.AccessibleEdgeTile);
        if (map.LevelBiome.UseCustomHeightTerrain)
        {
            TileBase terrainTile = map.GetTerrainTile(position);
            AddToTileDictionary(map.HeightTerrainTilemap, position + terrainPosition, terrainTile);
        }
        else
        {
            AddToTileDictionary(map.HeightTerrainTilemap, position + terrainPosition, map.GetPositionDataViaDataPosition(position).GetTerrain()?.FlatTerrain);
        }
    }

    /// <summary>
    /// A front wall is built only when the position below lacks height. Left is tested before
    /// right, so a position open on both sides gets a left wall. Height 3 gives two wall tiles.
    /// </summary>
    public void PlaceHeightFrontTiles(Vector3Int position, GeneratedMap map, PositionData data)
    {
        // check if position beneath is height, if not place 3 height tiles
        Vector3Int below = position + Vector3Int.down;
        Vector3Int left = position + Vector3Int.left;
        Vector3Int right = position + Vector3Int.right;
        bool front = (bool)!map.GetPositionDataViaDataPosition(below)?.HasHeight();
        bool leftSide = (bool)!map.GetPositionDataViaDataPosition(left)?.HasHeight();
        bool rightSide = (bool)!map.GetPositionDataViaDataPosition(right)?.HasHeight();
        if (front && leftSide)
        {
            PlaceHeight(position, map.GetPositionDataViaDataPosition(position), 3, map.HeightTilemap, "left", map, false, IsWallEdge(map, position, false));
        }
        else if (front && rightSide)
        {
            PlaceHeight(position, map.GetPositionDataViaDataPosition(position), 3, map.HeightTilemap, "right", map, false, IsWallEdge(map, position, false));
        }
        else if (front)
        {
            PlaceHeight(position, map.GetPositionDataViaDataPosition(position), 3, map.HeightTilemap, "straight", map, false, IsWallEdge(map, position, false));
        }

        // && binds tighter than ||, so this is two alternatives. The first needs front and left to
        // have height, down-left to lack it and two-below to have it. The second needs right to
        // have height, down-right to lack it and two-below to have it. For example, (5,4) and
        // (4,5) with height, (4,4) without and (5,3) with height meet the first.
        if (!front && !leftSide &&
            map.TryGetPositionDataViaDataPosition(position + Vector3Int.down + Vector3Int.left, out PositionData temp1) && !temp1.HasHeight() &&
            map.TryGetPositionDataViaDataPosition(position + 2 * Vector3Int.down, out PositionData temp2) && temp2.HasHeight() ||
            !rightSide &&
            map.TryGetPositionDataViaDataPosition(position + Vector3Int.down + Vector3Int.right, out PositionData temp3) && !temp3.HasHeight() &&
            map.TryGetPositionDataViaDataPosition(position + 2 * Vector3Int.down, out PositionData temp4) && temp4.HasHeight())
        {
            AddToTileDictionary(map.Wall1Tilemap, position, data.GetTerrain().Wall.StraightWallMiddle);
            AddToTileDictionary(map.Wall2Tilemap, position + Vector3Int.up, data.GetTerrain().Wall.StraightWallMiddle);
        }
    }

    /// <summary>
    /// Only the up-right and then the up-left diagonal neighbour are checked, and a missing
    /// neighbour never counts. For outer walls, an edge is a diagonal that is not an outer wall;
    /// otherwise it is a diagonal without height.
    /// </summary>
    private bool IsWallEdge(GeneratedMap map, Vector3Int position, bool isOuterWall)
    {
        if (isOuterWall)
        {
            if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.up + Vector3Int.right, out PositionData data1))
            {
                if (!data1.IsValidOuterWall(false)) { return true; }
            }

            if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.up + Vector3Int.left, out PositionData data2))
            {
                if (!data2.IsValidOuterWall(false)) { return true; }
            }
            return false;
        }

        if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.up + Vector3Int.right, out PositionData data))
        {
            if (!data.HasHeight()) { return true; }
        }

        PositionData next;
        if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.up + Vector3Int.left, out next))
        {
            if (!next.HasHeight()) { return true; }
        }
        return false;
    }

    /// <summary>
    /// isEdge stays true when every position that exists among the three below is also an outer
    /// wall. Ground becomes wall ground when the three above are all outer walls; otherwise water,
    /// or BehindWallTile when some neighbour above, left or right is ground or an inaccessible
    /// biome. A non-edge wall with open ground below gets a wall of height 4, which is three tiles.
    /// </summary>
    private void SetOuterWallTiles(Vector3Int position, GeneratedMap map)
    {
        bool isEdge = true;
        PlaceTransparentWallIntersection(map, position, Vector3Int.right, map.LevelBiome.InaccessibleDefaultSubbiome.Terrain[0].Wall.MaskRightIntersectingWall);
        PlaceTransparentWallIntersection(map, position, Vector3Int.left, map.LevelBiome.InaccessibleDefaultSubbiome.Terrain[0].Wall.MaskLeftIntersectingWall);
        for (int i = 1; i <= 3; i++)
        {
            if (map.TryGetPositionDataViaDataPosition(position + i * Vector3Int.down, out PositionData tempData))
            {
                if (!tempData.IsValidOuterWall(false))
                {
                    isEdge = false;
                    break;
                }
            }
        }

        PositionData data = map.GetPositionDataViaDataPosition(position);
        if (data.Area != null)
        {
            if (map.IsDataPositionOnMap(new List<Vector3Int> { position + Vector3Int.up, position + 2 * Vector3Int.up, position + 3 * Vector3Int.up }) && 
                map.GetPositionDataViaDataPosition(position + Vector3Int.up).IsValidOuterWall(false) &&
                map.GetPositionDataViaDataPosition(position + 2 * Vector3Int.up).IsValidOuterWall(false) &&
                map.GetPositionDataViaDataPosition(position + 3 * Vector3Int.up).IsValidOuterWall(false))
            {
                AddToTileDictionary(map.GroundTilemap, position, data.GetTerrain().Wall.WallGround);
            }
            else
            {
                TileBase tileToAdd = waterTile;
                if (map.LevelBiome.BehindWallTile != null)
                {
                    if ((map.TryGetPositionDataViaDataPosition(position + Vector3Int.up, out PositionData dataUp) && (dataUp.IsGround() || dataUp.IsInaccessibleBiome())) ||
                        (map.TryGetPositionDataViaDataPosition(position + Vector3Int.left, out PositionData dataLeft) && (dataLeft.IsGround() || dataLeft.IsInaccessibleBiome())) ||
                        (map.TryGetPositionDataViaDataPosition(position + Vector3Int.right, out PositionData dataRight) && (dataRight.IsGround() || dataRight.IsInaccessibleBiome())))
                            tileToAdd = map.LevelBiome.BehindWallTile;
                    
                }
                AddToTileDictionary(map.GroundTilemap, position, tileToAdd);
            }
        }


        if (isEdge)
        {
            // When the column ends three rows down on a height position, the edge tile and its
            // terrain both go onto z 3.
            if (map.TryGetPositionDataViaDataPosition(position + 4 * Vector3Int.down, out PositionData beneathData) && !beneathData.IsValidOuterWall(false) &&
                map.TryGetPositionDataViaDataPosition(position + 3 * Vector3Int.down, out PositionData data1) && data1.HasHeight())
            {
                position = new Vector3Int(position.x, position.y, 3);
                AddToTileDictionary(map.OuterWallTilemap, position, data.Area.Subbiome.Terrain[0].Wall.InaccessibleEdgeTile);
                AddToTileDictionary(map.OuterWallTerrainTilemap, position, map.LevelBiome.InaccessibleDefaultSubbiome.Terrain[0].FlatTerrain);
            }
            else
            {
                Vector3Int placementPosition = position + new Vector3Int(0, 0, 3);
                // This reads the live tilemap, not the buffer, so it only sees tiles written by an
                // earlier SetTiles. Here the terrain goes at the unshifted position, unlike the
                // branch above.
                if (map.OuterWallTilemap.GetTile(placementPosition) == null)
                {
                    AddToTileDictionary(map.OuterWallTilemap, placementPosition, data.Area.Subbiome.Terrain[0].Wall.InaccessibleEdgeTile);
                    AddToTileDictionary(map.OuterWallTerrainTilemap, position, map.LevelBiome.InaccessibleDefaultSubbiome.Terrain[0].FlatTerrain);
                }
            }

        }
        else
        {
            // place border
            if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.down, out PositionData beneathData) && !beneathData.IsValidOuterWall(false))
            {
                if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.left, out PositionData dataLeft) && !dataLeft.IsValidOuterWall(false))
                {
                    PlaceHeight(position, data, 4, map.OuterWallTilemap, "left", map, true, IsWallEdge(map, position, true));
                }
                else if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.right, out PositionData dataRight) && !dataRight.IsValidOuterWall(false))
                {
                    PlaceHeight(position, data, 4, map.OuterWallTilemap, "right", map, true, IsWallEdge(map, position, true));
                }
                else if (dataLeft != null && dataRight != null)
                {
                    PlaceHeight(position, data, 4, map.OuterWallTilemap, "straight", map, true, IsWallEdge(map, position, true));
                }
            }

        }
    }

    /// <summary>
    /// When the wall below continues, the side neighbour is open and the neighbour diagonally above
    /// it is wall again, mask tiles go on wall layers 2 to 4 at (x,y+1,0), (x,y+2,1) and (x,y+3,2).
    /// </summary>
    private void PlaceTransparentWallIntersection(GeneratedMap map, Vector3Int position, Vector3Int direction, TileBase maskTile)
    {
        // placing the intersection between the outer wall, colored tranparent to block the shadow camera
        for (int j = 0; j < 2; j++)
        {
            if (map.IsDataPositionOnMap(new List<Vector3Int> { position + Vector3Int.down, position + direction, position + direction + Vector3Int.up }) && 
                map.GetPositionDataViaDataPosition(position + Vector3Int.down).IsValidOuterWall(false) &&
                !map.GetPositionDataViaDataPosition(position+ direction).IsValidOuterWall(false) &&
                map.GetPositionDataViaDataPosition(position + direction + Vector3Int.up).IsValidOuterWall(false))
            {
                List<Tilemap> tempMaps = new List<Tilemap> { map.Wall2Tilemap, map.Wall3Tilemap, map.Wall4Tilemap };
                for (int i = 1; i <= 3; i++)
                {
                    AddToTileDictionary(tempMaps[i - 1], new Vector3Int(position.x, position.y + i, i - 1), maskTile);
                }
            }
        }
    }

    
    /// <summary>
    /// Five passes over the ground tilemap. A and B each run twice, first with a slower decay and a
    /// larger start chance, then with a faster decay and a smaller one. C runs once with a very
    /// slow decay. Each pass writes directly, so later passes see earlier patches.
    /// </summary>
    public void CreateInternalTerrain()
    {
        LevelGenerator.Instance.StabilizeGeneration(20);
        MapBubble mapBubble = LevelGenerator.Instance.Map.MapBubble;
        ReplaceWithInternalTerrain(mapBubble.TileToReplaceA, mapBubble.ReplacementTileA, 0.95f, 200);
        ReplaceWithInternalTerrain(mapBubble.TileToReplaceA, mapBubble.ReplacementTileA, 0.9f, 100);
        ReplaceWithInternalTerrain(mapBubble.TileToReplaceB, mapBubble.ReplacementTileB, 0.95f, 150);
        ReplaceWithInternalTerrain(mapBubble.TileToReplaceB, mapBubble.ReplacementTileB, 0.9f, 100);
        ReplaceWithInternalTerrain(mapBubble.TileToReplaceC, mapBubble.ReplacementTileC, 0.991f, 200);
    }

    /// <summary>
    /// A position becomes a candidate when its ground sprite is the target, it passes
    /// CanPlaceInternalTile, and it wins a 10% roll. A tenth of the candidates, truncated, become
    /// patch seeds, and each seed is removed so it is not reused. For example, 500 eligible
    /// positions give about 50 candidates and 5 patches; fewer than 10 candidates give none.
    /// </summary>
    private void ReplaceWithInternalTerrain(Sprite sprite, TileBase internalTerrain, float decay = 0.98f, float chance = 200f)
    {
        if (sprite == null || internalTerrain == null) { return; }
        Tilemap tilemap = Generator.Map.GroundTilemap;
        List<Vector3Int> candidatePositions = new List<Vector3Int>();
        foreach (Vector3Int position in Generator.Map.GetAllDataPositions())
        {
            Sprite tempSprite = tilemap.GetSprite(position);
            if (tempSprite == null || tempSprite != sprite) { continue; }
            if (CanPlaceInternalTile(position, tilemap, sprite, internalTerrain))
            {
                if (Random.value < 0.1f)
                    candidatePositions.Add(position);
            }
        }

        int spawnAmount = (int)(candidatePositions.Count * 0.1f);
        for (int i = 0; i < spawnAmount; i++)
        {
            var xAxis = Random.Range(0, candidatePositions.Count - 1);
            var randomPosition = candidatePositions[xAxis];
            candidatePositions.Remove(randomPosition);
            CreatePatch(randomPosition, tilemap, internalTerrain, sprite, decay, chance);
        }
    }

    /// <summary>
    /// Positions whose data forbids overwriting, or that already have an adjusted terrain such as a
    /// path or premade ground, are refused. Positions without data skip that check. All eight
    /// neighbours must show the target sprite or already hold the replacement tile, so patches stay
    /// inside one region and can merge with earlier patches.
    /// </summary>
    private bool CanPlaceInternalTile(Vector3Int position, Tilemap tilemap, Sprite sprite, TileBase tile)
    {
        if (LevelGenerator.Instance.Map.TryGetPositionDataViaDataPosition(position, out PositionData data))
        {
            if (!data.CanTerrainBeOverwritten || data.AdjustedTerrain != null) { return false; }
        }

        Vector3Int[] neighbours = new Vector3Int[]
        {
            position + Vector3Int.up + Vector3Int.left, position + Vector3Int.up, position + Vector3Int.up + Vector3Int.right,
            position + Vector3Int.left, position + Vector3Int.right,
            position + Vector3Int.down + Vector3Int.left, position + Vector3Int.down, position + Vector3Int.down + Vector3Int.right
        };

        foreach (Vector3Int neighbour in neighbours)
        {
            if (tilemap.GetSprite(neighbour) != sprite && tilemap.GetTile(neighbour) != tile) { return false; }
        }
        return true;
    }

    private void CreatePatch(Vector3Int patchStart, Tilemap tilemap, TileBase tile, Sprite sprite, float decay = 0.98f, float chance = 200)
    {
        List<Vector3Int> patchLocations = FloodFill(tilemap, patchStart, tile, sprite, decay, chance);
        // The whole patch is painted in one batched call.
        tilemap.SetTiles(patchLocations.ToArray(), GetTileArray(patchLocations.Count, tile));
    }

    /// <summary>
    /// A breadth-first walk in which each unvisited neighbour is enqueued only if Random.value*100
    /// is at most chance, and chance is multiplied by decay after every dequeue. With 200 and 0.95,
    /// chance stays above 100 for 13 dequeues (about 102.7), so every neighbour is enqueued until
    /// then, and it drops to about 97.5 at the 14th.
    /// </summary>
    private List<Vector3Int> FloodFill(Tilemap tilemap, Vector3Int startPosition, TileBase tile, Sprite sprite, float decay = 0.98f, float chance = 200)
    {
        List<Vector3Int> visitedPositions = new List<Vector3Int>();
        List<Vector3Int> candidatePositions = new List<Vector3Int>();

        Queue<Vector3Int> positionQueue = new Queue<Vector3Int>();
        positionQueue.Enqueue(startPosition);


        int infiniteLoopCheck = 0;
        while (positionQueue.Count != 0)
        {
            infiniteLoopCheck++;
            // The counter stops the walk at the 1000th dequeue, so at most 999 positions are
            // processed, and the candidates found so far are returned.
            if (infiniteLoopCheck == 1000)
            {
                Debug.Log("emergency exit");
                return candidatePositions;
            }

            Vector3Int position = positionQueue.Dequeue();
            visitedPositions.Add(position);

            if (CanPlaceInternalTile(position, tilemap, sprite, tile))
            {
                candidatePositions.Add(position);
            }


            List<Vector3Int> unvisitedNeighbours = GetUnvisitedNeighbours(position, visitedPositions);
            for (int i = 0; i < unvisitedNeighbours.Count; i++)
            {
                if (Random.value * 100 <= chance)
                {
                    positionQueue.Enqueue(unvisitedNeighbours[i]);
                }
            }

            chance *= decay;
        }
        return candidatePositions;
    }

    /// <summary>
    /// Returns the four orthogonal neighbours that are not yet in visitedPositions.
    /// </summary>
    private List<Vector3Int> GetUnvisitedNeighbours(Vector3Int position, List<Vector3Int> visitedPositions)
    {
        List<Vector3Int> neighbours = new List<Vector3Int>();
        List<Vector3Int> unvisited = new List<Vector3Int>();
        // Remove diagonal neighbours to avoid more weirdly shaped smaller tiles.
        neighbours.AddRange(new Vector3Int[] { position + Vector3Int.up, position + Vector3Int.right, position + Vector3Int.down, position + Vector3Int.left });
        foreach (Vector3Int neighbour in neighbours)
        {
            if (visitedPositions.Contains(neighbour))
            {
                unvisited.Add(neighbour);
            }
        }
        neighbours.RemoveAll(visitedPositions.Contains);
        return neighbours;
    }

    /// <summary>
    /// A prop is placed only where OuterWallEdgecaseTilemap shows no sprite after SetTiles. For
    /// each such position, one copy of the subbiome's filler border prefab is placed through the
    /// prop generator.
    /// </summary>
    private void PlaceFillerProps(GeneratedMap map, Dictionary<Vector3Int, TilemapSubbiome> potentialFillerPositions)
    {
        List<Vector3Int> positions = new List<Vector3Int>(potentialFillerPositions.Keys);
        for (int i = 0; i < positions.Count; i++)
        {
            Vector3Int position = positions[i];
            if (map.OuterWallEdgecaseTilemap.GetSprite(position) == null)
            {
                GameObject prefab = potentialFillerPositions[position].FillerBorderPrefab;
                LevelGenerator.Instance.PropGenerator.PlacePrefabs(new List<Vector3Int> { position }, prefab, 1, false);
            }
        }
    }

    /// <summary>
    /// Builds size copies of one tile to pair with a position array in a batched SetTiles call; a
    /// size of 0 gives an empty array.
    /// </summary>
    private TileBase[] GetTileArray(int size, TileBase tile)
    {
        TileBase[] tiles = new TileBase[size];

        for (int i = 0; i < size; i++)
        {
            tiles[i] = tile;
        }

        return tiles;
    }
}
