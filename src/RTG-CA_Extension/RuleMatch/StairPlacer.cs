/*
 * Groups the ground and height positions of a generated map into flood-filled clusters, marks the
 * height clusters as level 1 and places grappling-hook prefabs along their edges. GenerateStair
 * has to run first. ClusterUsingFill paints each position onto clusterMap with one of two marker
 * tiles, and GetCluster joins only orthogonal neighbours that carry the same marker, so ground and
 * height never merge into one cluster. FilterHeightClusters then sets Level before the map builds
 * its cluster data. GenerateGrapplingInteractibles reads the level-1 clusters back from
 * map.AllClusters and passes the chosen positions to the level generator's prop generator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Class used for generating the grappling hooks on the level
/// </summary>
public class StairPlacer : MonoBehaviour
{
    /// <summary>
    /// Scratch tilemap that holds the marker tiles; the flood fill compares tiles read back from
    /// it.
    /// </summary>
    public Tilemap clusterMap;
    /// <summary>
    /// Needs at least two entries: index 0 marks ground positions and index 1 marks height
    /// positions.
    /// </summary>
    public List<Tile> clusterTiles;
    public TileBase TileToUse;
    public GameObject StairPrefab;
    /// <summary>
    /// Prefab that every hook placement in this class passes to PlacePrefabs.
    /// </summary>
    public GameObject GrapplingHookInteractible;
    public List<GameObject> StairPrefabs;
    [Header("RequirementTiles")]
    public TileBase Prefab;
    public TileBase IsL0;
    public TileBase IsL1;
    public TileBase IsNotL0;
    public TileBase IsNotL1;
    [Header("ExtraTiles")]
    public TileBase Terrain;
    public TileBase StairTop;
    public TileBase StairMiddle;
    public TileBase StairGround;
    
    /// <summary>
    /// The order matters: clusters must exist before FilterHeightClusters can assign levels, and
    /// GenerateClusterData runs only after those levels are set.
    /// </summary>
    public void GenerateStair(GeneratedMap map)
    {
        ClusterUsingFill(map);
        FilterHeightClusters(map);
        map.GenerateClusterData();
    }

    /// <summary>
    /// Called when the grappling hooks are to be generated manually an not procedurally generated
    /// </summary>
    /// <param name="map">The generated map</param>
    public void GenerateManualGrapplingHooks(GeneratedMap map) 
    {
        // Makes one PlacePrefabs call per stored position, each with a single-element list.
        for(int currentHookIndex=0; currentHookIndex<map.GrapplingHookPositions.Count; currentHookIndex++)
        {
            Vector3Int currentHookPosition = map.GrapplingHookPositions[currentHookIndex];
            LevelGenerator.Instance.PropGenerator.PlacePrefabs(new List<Vector3Int> { currentHookPosition }, GrapplingHookInteractible, 1);
        }
    }

    /// <summary>
    /// Called to generate the grappling hook interactables where height interactions should 
    /// </summary>
    /// <param name="map">The generated map</param>
    public void GenerateGrapplingInteractibles(GeneratedMap map)
    {
        LevelGenerator gen = GetComponent<LevelGenerator>();
        for(int currentClusterIndex=0; currentClusterIndex<map.AllClusters.Count; currentClusterIndex++)
        {
            TilemapCluster currentCluster = map.AllClusters[currentClusterIndex];
            // Only clusters that FilterHeightClusters marked as level 1 get hooks.
            if(currentCluster.Level == 1)
            {
                List<List<Vector3Int>> possibleHookPositions = currentCluster.DetermineEdgeClusters(map);
                for(int possibleHookIndex=0; possibleHookIndex<possibleHookPositions.Count; possibleHookIndex++)
                {
                    List<Vector3Int> currentPossibleHookPositions = possibleHookPositions[possibleHookIndex];

                    // Keeps only the positions of this edge group whose four orthogonal neighbours
                    // are all height.
                    List<Vector3Int> possiblePositions = currentPossibleHookPositions.FindAll(x => IsPositionVisiblyOnHeight(x, map));
                    // When no position qualifies, the group's first position is nudged one step
                    // into the cluster interior instead.
                    if(possiblePositions.Count == 0)
                    {
                        gen.PropGenerator.PlacePrefabs(MovePositionToInside(currentPossibleHookPositions[0]), GrapplingHookInteractible, 1, true);
                    }
                    else if(currentPossibleHookPositions.Count<5)
                    {
                        gen.PropGenerator.PlacePrefabs(new List<Vector3Int> { possiblePositions[Mathf.Clamp(possiblePositions.Count/2, 0, possiblePositions.Count-1)]}, GrapplingHookInteractible, 1, true);
                    }
                    else
                    {
                        // Hook count n is the group size divided by 8, clamped to 1..qualifying
                        // count. For a group of 20 with 10 qualifying positions, n = 2; hook 1
                        // takes index 1/2*10 = 5 and hook 2 takes 2/2*10 = 10, clamped to 9, so
                        // the hooks spread toward the far end.
                        for(int hookIndex=1; hookIndex<=Mathf.Clamp(currentPossibleHookPositions.Count/8, 1, possiblePositions.Count); hookIndex++)
                        {
                            gen.PropGenerator.PlacePrefabs(new List<Vector3Int> { possiblePositions[Mathf.Clamp((int)((float)hookIndex/(float)Mathf.Clamp(currentPossibleHookPositions.Count / 8, 1, possiblePositions.Count) * possiblePositions.Count), 0, possiblePositions.Count-1)]}, GrapplingHookInteractible, 1, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the up, down, left and right neighbours all report IsHeight; the position itself
    /// is not tested.
    /// </summary>
    public bool IsPositionVisiblyOnHeight(Vector3Int position, GeneratedMap map)
    {
        return map.GetPositionDataViaDataPosition(position + Vector3Int.up).IsHeight()
            && map.GetPositionDataViaDataPosition(position + Vector3Int.down).IsHeight()
            && map.GetPositionDataViaDataPosition(position + Vector3Int.left).IsHeight()
            && map.GetPositionDataViaDataPosition(position + Vector3Int.right).IsHeight();
    }

    /// <summary>
    /// Looks at the eight surrounding offsets clockwise from up and returns the first one that lies
    /// in a level-1 cluster but not on that cluster's edge. If none matches, the offset stays zero
    /// and the original position is returned. The result is always a one-element list, which is the
    /// form PlacePrefabs takes.
    /// </summary>
    public List<Vector3Int> MovePositionToInside(Vector3Int position)
    {
        List<Vector3Int> positions = new List<Vector3Int>()
        {
            Vector3Int.up,
            Vector3Int.up + Vector3Int.right,
            Vector3Int.right,
            Vector3Int.right + Vector3Int.down,
            Vector3Int.down,
            Vector3Int.down + Vector3Int.left,
            Vector3Int.left,
            Vector3Int.left + Vector3Int.up
        };

        Vector3 maxPosition = Vector3.zero;
        GeneratedMap map = GetComponent<LevelGenerator>().Map;

        foreach(Vector3Int newPosition in positions)
        {
            TilemapCluster cluster = map.GetCluster(position + newPosition);
            if(cluster != null && cluster.Level == 1 && !cluster.EdgePositions.Contains(position + newPosition))
            {
                maxPosition = newPosition;
                return new List<Vector3Int> { position + RoundToVector3Int(maxPosition) };
            }
        }

        return new List<Vector3Int> { position + RoundToVector3Int(maxPosition) };
    }

    /// <summary>
    /// The returned vector comes from the input clamped to -1..1 on each axis and truncated toward
    /// zero, with z set to 0. For the unit offsets used here, such as (1,-1,0), it returns the same
    /// offset.
    /// </summary>
    private Vector3Int RoundToVector3Int(Vector3 vector)
    {
        Vector3Int newVector = Vector3Int.zero;
        if(vector.x < 0)
        {
            newVector.x = Mathf.FloorToInt(vector.x);
        }
        else if(vector.x > 0)
        {
            newVector.x = Mathf.CeilToInt(vector.x);
        }

        if (vector.y < 0)
        {
            newVector.y = Mathf.FloorToInt(vector.y);
        }
        else if (vector.y > 0)
        {
            newVector.y = Mathf.CeilToInt(vector.y);
        }

        return new Vector3Int((int)Mathf.Clamp(vector.x, -1, 1), (int)Mathf.Clamp(vector.y, -1, 1), 0);
    }

    /// <summary>
    /// Returns the clusters whose position count is at least minSize, in their original order,
    /// without changing the input list.
    /// </summary>
    private List<TilemapCluster> GetClusterOfMinSize(List<TilemapCluster> clusters, int minSize)
    {
        List<TilemapCluster> newClusters = new List<TilemapCluster>();
        foreach(TilemapCluster cluster in clusters)
        {
            if(cluster.Positions.Count >= minSize)
            {
                newClusters.Add(cluster);
            }
        }
        return newClusters;
    }

    /// <summary>
    /// Builds the clusters and appends them to whatever map.AllClusters already holds, then returns
    /// that same list.
    /// </summary>
    public List<TilemapCluster> ClusterUsingFill(GeneratedMap map)
    {
        // Slot 0 collects ground positions and slot 1 collects height positions; the slot index
        // also selects the marker tile from clusterTiles.
        List<HashSet<Vector3Int>> filteredPositions = new List<HashSet<Vector3Int>>();
        HashSet<Vector3Int> allPositions = new HashSet<Vector3Int>();
        filteredPositions.Add(new HashSet<Vector3Int>());     
        filteredPositions.Add(new HashSet<Vector3Int>());

        // The data positions are copied into a HashSet, so a position that occurs more than once
        // is handled only once.
        foreach(Vector3Int position in new HashSet<Vector3Int>(map.GetAllDataPositions()))
        {
            PositionData positionData = map.GetPositionDataViaDataPosition(position);
            if (positionData.IsHeight())
            {
                filteredPositions[1].Add(position);
            }
            else if (positionData.IsGround())
            {
                // A ground position counts only if the cell above has data and is not
                // inaccessible. Ground with no data above it is left out.
                if (map.TryGetPositionDataViaDataPosition(position + Vector3Int.up, out PositionData abovePositionData))
                {
                    if (!abovePositionData.IsInaccessible())
                    {
                        filteredPositions[0].Add(position);
                    }
                }
            }
            else
            {
                continue;
            }
        }

        foreach (HashSet<Vector3Int> typePositions in filteredPositions)
        {
            allPositions.UnionWith(typePositions);
            // IndexOf finds the set by reference, which maps each set back to its slot 0 or 1 and
            // so to its marker tile.
            TileBase[] clusterTile = GetFilledArray(typePositions.Count, clusterTiles[filteredPositions.IndexOf(typePositions)]);
            clusterMap.SetTiles(System.Linq.Enumerable.ToArray(typePositions), clusterTile);
        }
  
        List<Vector3Int> usedPositions = new List<Vector3Int>();

        List<List<Vector3Int>> clusters = new List<List<Vector3Int>>();
        // Each position not already taken by an earlier flood fill starts a new cluster, so every
        // painted position ends up in exactly one cluster.
        foreach (Vector3Int position in allPositions)
        {
            if (!usedPositions.Contains(position))
            {
                clusters.Add(GetCluster(position, allPositions, ref usedPositions));
            }
        }

        foreach (List<Vector3Int> newCluster in clusters)
        {
            map.AllClusters.Add(new TilemapCluster(newCluster));
        }

        return map.AllClusters;
    }


    /// <summary>
    /// Breadth-first flood fill from startPosition over orthogonal neighbours that share its marker
    /// tile. Every visited position is also added to usedPositions for the caller. Returns null if
    /// no tile is painted at the start position.
    /// </summary>
    private List<Vector3Int> GetCluster(Vector3Int startPosition, HashSet<Vector3Int> allPositions, ref List<Vector3Int> usedPositions)
    {
        List<Vector3Int> newCluster = new List<Vector3Int>();
        TileBase currentTile = clusterMap.GetTile(startPosition);
        if(currentTile == null)
        {
            Debug.Log("Trying to cluster null tile");
            return null;
        }

        HashSet<Vector3Int> visitedpoistions = new HashSet<Vector3Int>();
        Queue<Vector3Int> queue = new Queue<Vector3Int>();

        queue.Enqueue(startPosition);
        while (queue.Count != 0)
        {
            var currentPos = queue.Dequeue();
            newCluster.Add(currentPos);
            visitedpoistions.Add(currentPos);
            usedPositions.Add(currentPos);

            // Passing the queue lets the neighbour filter skip positions that are already waiting,
            // so no position is enqueued twice.
            GetUnvisitedNeighbours(currentPos, currentTile, allPositions, visitedpoistions, queue).ForEach(pos => queue.Enqueue(pos));
        }

        return newCluster;
    }

    private List<Vector3Int> GetUnvisitedNeighbours(Vector3Int position, TileBase tile, HashSet<Vector3Int> possiblePositions, HashSet<Vector3Int> visitedPositions, Queue<Vector3Int> queue)
    {
        List<Vector3Int> neighbours = new List<Vector3Int>()
        {
            position + Vector3Int.up,
            position + Vector3Int.right,
            position + Vector3Int.down,
            position + Vector3Int.left
        };

        // A neighbour qualifies only if it was painted in this pass, has not been visited, carries
        // the same marker tile and is not already queued.
        return neighbours.FindAll(x => possiblePositions.Contains(x) && !visitedPositions.Contains(x) && clusterMap.GetTile(x) == tile && !queue.Contains(x));
    }

    /// <summary>
    /// Checks only each cluster's first position. Clusters whose first position has height get
    /// Level 1 and are returned; all other clusters keep their Level unchanged.
    /// </summary>
    private List<TilemapCluster> FilterHeightClusters(GeneratedMap map)
    {
        List<TilemapCluster> possibleClusters = new List<TilemapCluster>();
        foreach(TilemapCluster cluster in map.AllClusters)
        {
            List<Vector3Int> positions = cluster.Positions;
            if(map.GetPositionDataViaDataPosition(positions[0]).HasHeight())
            {
                cluster.Level = 1;
                possibleClusters.Add(cluster);
            }
        }
        return possibleClusters;
    }

    /// <summary>
    /// Groups the positions of each height cluster that touch ground. The key is the sum of the
    /// first positions of the height cluster and of the cluster holding the touching ground cell.
    /// For each key created while handling a height cluster, the non-edge cluster cells that are
    /// 8-way adjacent to the grouped positions but not in the group are appended to innerClusters;
    /// the same cell can appear more than once. Returns one position list per key.
    /// </summary>
    private List<List<Vector3Int>> FilterEdges(List<TilemapCluster> heightClusters, List<TilemapCluster> clusters, GeneratedMap map, ref List<List<Vector3Int>> innerClusters)
    {
        List<List<Vector3Int>> edgePosititons = new List<List<Vector3Int>>();

        Dictionary<Vector3Int, List<Vector3Int>> filteredPositions = new Dictionary<Vector3Int, List<Vector3Int>>();
        foreach (TilemapCluster heightCluster in heightClusters)
        {
            List<Vector3Int> keyPositions = new List<Vector3Int>();
            foreach(Vector3Int position in heightCluster.Positions)
            {
                if(CheckEdges(position, map, out Vector3Int neighbourPosition))
                {
                    foreach (TilemapCluster cluster in clusters)
                    {
                        if (cluster.Positions.Contains(neighbourPosition))
                        {
                            if (filteredPositions.ContainsKey(heightCluster.Positions[0] + cluster.Positions[0]))
                            {
                                filteredPositions[heightCluster.Positions[0] + cluster.Positions[0]].Add(position);
                            }
                            else
                            {
                                Vector3Int key = heightCluster.Positions[0] + cluster.Positions[0];
                                // keyPositions holds only the keys first created for this height
                                // cluster, so the inner-cell pass below skips keys that an earlier
                                // height cluster created.
                                keyPositions.Add(key);
                                filteredPositions.Add(key, new List<Vector3Int> { position });
                            }
                        }
                    }
                }
            }

            foreach(Vector3Int key in keyPositions)
            {
                List<Vector3Int> directions = new List<Vector3Int>()
                {
                    Vector3Int.up,
                    Vector3Int.up + Vector3Int.right,
                    Vector3Int.right,
                    Vector3Int.right + Vector3Int.down,
                    Vector3Int.down,
                    Vector3Int.down + Vector3Int.left,
                    Vector3Int.left,
                    Vector3Int.left + Vector3Int.up
                };

                List<Vector3Int> newList = new List<Vector3Int>();

                foreach(Vector3Int position in filteredPositions[key])
                {
                    foreach(Vector3Int directionPosition in directions) 
                    {
                        Vector3Int checkPosition = position + directionPosition;
                        if(!filteredPositions[key].Contains(checkPosition) && heightCluster.Positions.Contains(checkPosition) && !heightCluster.EdgePositions.Contains(checkPosition))
                        {
                            newList.Add(checkPosition);
                        }
                    }
                }

                innerClusters.Add(newList);
            }
        }

        foreach(Vector3Int key in filteredPositions.Keys)
        {
            edgePosititons.Add(filteredPositions[key]);
        }

        return edgePosititons;
    }

    /// <summary>
    /// Tests the four orthogonal neighbours first and then the four diagonals, and reports the
    /// first ground cell it finds. If none is found it returns false with Vector3Int.zero.
    /// </summary>
    private bool CheckEdges(Vector3Int position, GeneratedMap map, out Vector3Int neighbourPosition)
    {
        Vector3Int[] positionsToCheck = new Vector3Int[] 
        { 
            position + Vector3Int.up, 
            position + Vector3Int.left, 
            position + Vector3Int.right, 
            position + Vector3Int.down, 
            position + Vector3Int.up + Vector3Int.left,
            position + Vector3Int.up + Vector3Int.right,
            position + Vector3Int.down + Vector3Int.left,
            position + Vector3Int.down + Vector3Int.right
        }; 

        foreach(Vector3Int pos in positionsToCheck)
        {
            if(map.GetPositionDataViaDataPosition(pos).IsGround())
            {
                neighbourPosition = pos;  
                return true;
            }
        }
        neighbourPosition = Vector3Int.zero;
        return false;
    }

    /// <summary>
    /// Returns an array in which every slot holds the same tile, matching SetTiles'
    /// one-tile-per-position form; a size of 0 gives an empty array.
    /// </summary>
    private TileBase[] GetFilledArray(int size, TileBase tile)
    {
        TileBase[] basetiles = new TileBase[size];
        for(int i=0; i<size; i++)
        {
            basetiles[i] = tile;
        }
        return basetiles;
    }
}
