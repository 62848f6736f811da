/*
 * Builds the level's 2D physics colliders from the generated tile map. It gathers sets of cells
 * (inaccessible cells, the outer border, raised clusters), splits them into 4-connected clusters
 * with a two-pass labelling, and turns each cluster into an outline: every exposed cell side
 * becomes an edge, and the edges are chained into a point list. GenerateColliders drives a fixed
 * order: fetch collider references, empty them, fill the inner, fence and border colliders, build
 * the raised top and ground colliders, then scale. All work stays in tile units until that final
 * scaling. Smoothing exclusion lists match points by exact equality on that grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ColliderGenerator : MonoBehaviour
{
    /// <summary>
    /// Holds whichever instance ran Awake last, and stays null until any Awake has run.
    /// </summary>
    public static ColliderGenerator Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void GenerateColliders()
    {
        // GetColliders must run first, because it replaces every collider field with the colliders
        // HeightColliderSwitch exposes; the following steps fill those, not whatever the inspector
        // held.
        GetColliders();

        // Clearing is needed because the height steps append paths by incrementing pathCount;
        // without it a second run would stack new paths on top of the old ones.
        ResetColliders();
        
        // GetInaccessiblePositions picks the cells for each call. With onlyHeights it takes
        // inaccessible cells that HasHeight and ignores the fence flag; otherwise it takes cells
        // without height whose IsPropFence equals includeFence. Each call also overwrites
        // InnerTransitionCollider, and only calls with includeFence false collect transitions, so
        // the last call, for InnerCollider, decides what that collider holds.
        GenerateInnerColliders(heightTopFenceCollider, true, true, true, 0.2f);
        GenerateInnerColliders(PropFenceCollider, true, false, true);
        GenerateInnerColliders(InnerCollider, true, false, false);
        GenerateBorderColliders(true);
        
        GenerateHeightColliders();
        // Scaling comes last because every step above works in tile units and matches smoothing
        // exclusions by exact grid coordinates; each run regenerates all paths first, so the scale
        // is applied once.
        ScaleColliders();
    }
    
    /// <summary>
    /// The explicit casts throw InvalidCastException if HeightColliderSwitch hands out a collider
    /// of another type.
    /// </summary>
    private void GetColliders()
    {
        heightGroundCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.HeightGroundCollider;
        heightTopCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.HeightTopCollider;
        heightTopFenceCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.HeightTopFenceCollider;
        InnerCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.InnerCollider;
        PropFenceCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.PropFenceCollider;
        InnerTransitionCollider = (PolygonCollider2D) HeightColliderSwitch.Instance.InnerTransitionCollider;
        BorderCollider = (EdgeCollider2D) HeightColliderSwitch.Instance.BorderCollider;
        BorderStartCollider = (EdgeCollider2D) HeightColliderSwitch.Instance.BorderStartCollider;
        DuplicateBorderCollider = (EdgeCollider2D) HeightColliderSwitch.Instance.BorderColliderDuplicate;
        DuplicateBorderStartCollider = (EdgeCollider2D) HeightColliderSwitch.Instance.BorderStartColliderDuplicate;
    }

    /// <summary>
    /// Polygons are emptied by dropping all their paths, and edge colliders by assigning an empty
    /// point array. InnerTransitionCollider is left out because GenerateInnerColliders sets its
    /// pathCount outright.
    /// </summary>
    private void ResetColliders()
    {
        InnerCollider.pathCount = 0;
        PropFenceCollider.pathCount = 0;
        BorderCollider.points = new Vector2[0];
        BorderStartCollider.points = new Vector2[0];
        heightGroundCollider.pathCount = 0;
        heightTopCollider.pathCount = 0;
        heightTopFenceCollider.pathCount = 0;
        DuplicateBorderCollider.points = new Vector2[0];
        DuplicateBorderStartCollider.points = new Vector2[0];
    }

    /// <summary>
    /// Builds the outer boundary as an open chain of half-tile edges plus a three-point bridge over
    /// one removed cell. It keeps the largest 4-connected cluster of outer border cells, drops
    /// cells with no 4-neighbour, removes a straight one-cell-wide piece found by
    /// GetStartNeighbour, traces the rest, and bridges the gap.
    /// </summary>
    private void GenerateBorderColliders(bool smoothColliders)
    {
        HashSet<Vector3Int> outerBorderPositions = LevelGenerator.Instance.Map.GetOuterBorderPositions();
        List<HashSet<Vector3Int>> clusters = ConnectedComponentLabeling(outerBorderPositions, false);
        // clusters[0] throws when the border set is empty. The loop keeps the largest cluster; on
        // a tie the earlier one stays, because only a strictly larger count replaces it.
        outerBorderPositions = clusters[0];
        if (clusters.Count > 1)
        {
            for (int i = 1; i < clusters.Count; i++)
            {
                if (clusters[i].Count > outerBorderPositions.Count)
                {
                    outerBorderPositions = clusters[i];
                }
            }
        }

        outerBorderPositions =  FilterBorder(outerBorderPositions);

        // In a closed ring of cells, removing one cell leaves a chain with two loose ends, which
        // SortEdges needs when it is asked for custom starting points. If no cell qualifies,
        // GetStartNeighbour returns (0,0,0), and the removal changes nothing unless that cell is
        // in the set.
        Vector3Int startNeighbourPosition = GetStartNeighbour(outerBorderPositions);
        outerBorderPositions.Remove(startNeighbourPosition);
        BorderCollider.points = GenerateTileCollider(new List<Vector3Int> { startNeighbourPosition }).ToArray();

        List<Vector2> borderColliderPoints = GenerateBorderTileCollider(outerBorderPositions);

        // Because SortEdges was asked for custom starting points, the first and last entries are
        // the two loose ends of the chain.
        Vector2 startIndex = borderColliderPoints[0];
        Vector2 endIndex = borderColliderPoints[borderColliderPoints.Count - 1];
        
        // The bridge runs from one chain end through the start cell's integer position, which is
        // its bottom-left corner in tile units, to the other end.
        BorderStartCollider.points = new Vector2[]{startIndex, new Vector2(startNeighbourPosition.x, startNeighbourPosition.y), endIndex};
        DuplicateBorderStartCollider.points = BorderStartCollider.points;

        BorderCollider.points = borderColliderPoints.ToArray();
        DuplicateBorderCollider.points = borderColliderPoints.ToArray();

        if (smoothColliders)
        {
            // The start cell's unit outline is the exclusion list, so chain points on its four
            // corners keep their position. The edge overload smooths with its default factor 0.4
            // and treats the first and last points as neighbours. BorderStartCollider is not
            // smoothed.
            SmoothColliders(DuplicateBorderCollider, GenerateTileCollider(new List<Vector3Int> { startNeighbourPosition }));
            SmoothColliders(BorderCollider, GenerateTileCollider(new List<Vector3Int> { startNeighbourPosition }));
        }
    }

    /// <summary>
    /// Turns one selection of inaccessible cells into a polygon collider with one path per
    /// 4-connected cluster. It also writes the cells where such clusters meet height cells into
    /// InnerTransitionCollider.
    /// </summary>
    private void GenerateInnerColliders(PolygonCollider2D collider, bool smoothCollider, bool onlyHeights, bool includeFence, float smoothFactor = 0.4f)
    {
        HashSet<Vector3Int> inaccessiblePositions = GetInaccessiblePositions(LevelGenerator.Instance.Map, onlyHeights, includeFence);
        List<HashSet<Vector3Int>> clusters = ConnectedComponentLabeling(inaccessiblePositions, false);
        HashSet<Vector3Int> heightTransitions = new HashSet<Vector3Int>();
        
        // Transitions are only gathered when fences are excluded. For the other calls the set
        // stays empty, and labelling an empty set yields no clusters, so InnerTransitionCollider
        // gets zero paths from those calls.
        if (!includeFence)
        {
            for (int i = 0; i < clusters.Count; i++)
            { 
                heightTransitions.UnionWith(GetHeightTransitions(LevelGenerator.Instance.Map, clusters[i]));
            }
        }

        if (includeFence)
        {
            // The loop below starts at index 1 and writes cluster i to path i-1, so this empty
            // placeholder at index 0 lets every real cluster get a path; without the placeholder,
            // clusters[0] is not written.
            clusters.Insert(0, new HashSet<Vector3Int>());
        }
        
        collider.pathCount = clusters.Count;
        for (int i = 1; i < clusters.Count; i++)
        { 
            // SortEdges follows a single closed loop, so for a cluster that encloses a hole only
            // the loop containing the first edge becomes the path.
            collider.SetPath(i-1, GenerateTileCollider(clusters[i]));
        }

        List<HashSet<Vector3Int>> transitionClusters = ConnectedComponentLabeling(heightTransitions, false);
        // pathCount is set outright rather than grown, so each call replaces what the previous
        // call wrote here.
        InnerTransitionCollider.pathCount = transitionClusters.Count;
        for (int i = 0; i < transitionClusters.Count; i++)
        {
            InnerTransitionCollider.SetPath(i, GenerateTileCollider(transitionClusters[i]));
        }
        
        // The polygon overload smooths with the biome's ColliderSmoothingFactor and no exclusions,
        // so every corner of these paths is rounded.
        if (smoothCollider)
        {
            SmoothColliders(collider);
            SmoothColliders(InnerTransitionCollider);
        }
    }

    /// <summary>
    /// Only clusters with Level 1 are raised. Both ignore lists accumulate over all such clusters
    /// and are applied once, after every cluster has appended its paths.
    /// </summary>
    private void GenerateHeightColliders()
    {
        List<Vector2> ignoreSmoothingPositions = new List<Vector2>();
        List<Vector2> groundIgnoreSmoothingPositions = new List<Vector2>();

        for (int i = 0; i < LevelGenerator.Instance.Map.AllClusters.Count; i++)
        {
            if (LevelGenerator.Instance.Map.AllClusters[i].Level == 1)
            {
                TilemapCluster cluster = LevelGenerator.Instance.Map.AllClusters[i];
                // topBlocks, the connected rim pieces of the top surface, feeds the ground step:
                // with more than one piece, the ground is cut into strips.
                GenerateHeightTopCollider(cluster, ref ignoreSmoothingPositions, out List<HashSet<Vector3Int>> topBlocks);
                GenerateHeightGroundCollider(cluster, topBlocks, ref groundIgnoreSmoothingPositions);
            }
        }

        // Points on the lists keep their exact grid position; every other point that is not on a
        // straight horizontal or vertical run moves toward its neighbours.
        SmoothColliders(heightGroundCollider, groundIgnoreSmoothingPositions);
        SmoothColliders(heightTopCollider, ignoreSmoothingPositions); 
    }
    
    /// <summary>
    /// Builds the top outline of one raised cluster, drawn two cells above it. Rim cells are
    /// cluster cells shifted up two whose eight neighbours are not all in the cluster. Each
    /// connected rim piece becomes a half-tile-wide band path plus a separate path for its lowest,
    /// leftmost cell. The bottom row, taken at offsets 0 and 1, forms side columns, whose outlines
    /// are appended as more paths.
    /// </summary>
    private void GenerateHeightTopCollider(TilemapCluster cluster, ref List<Vector2> ignoreSmoothingPositions,  out List<HashSet<Vector3Int>> topPositionBlocks)
    {
        List<Vector3Int> heightPositions = new List<Vector3Int>();
        
        List<Vector3Int> heightGroundPositions = new List<Vector3Int>();
        HashSet<Vector3Int> sideColumnPositions = new HashSet<Vector3Int>();

        for (int i = 0; i < cluster.Positions.Count; i++)
        {
            Vector3Int currentPosition = cluster.Positions[i];
            // heightGroundPositions ends up holding the whole cluster shifted up two. It serves as
            // the filled area, so a rim cell's side counts as empty only where it faces outside
            // the shifted cluster.
            heightGroundPositions.Add(currentPosition + 2 * Vector3Int.up);

            if (!cluster.Positions.Contains(currentPosition + Vector3Int.down))
            {
                // With 2..2, AddHeightPositions adds just the cell two above. Every branch below
                // adds that same cell, so a cell joins the rim if any of its eight neighbours is
                // missing from the cluster. The continue statements do not change the result.
                // Example: a 3x3 cluster at x 0..2, y 0..2 gives a rim of 8 cells at y 2..4, all
                // except (1,3).
                heightPositions = AddHeightPositions(heightPositions, currentPosition, 2, 2);
                
                // A bottom-row cell at (4,0) adds (4,0) and (4,1), just below its rim cell (4,2),
                // so the side columns sit under the rim's bottom row.
                sideColumnPositions = AddHeightPositions(sideColumnPositions, currentPosition, 0, 1);
            }

            if (!cluster.Positions.Contains(currentPosition+Vector3Int.up) && !heightPositions.Contains(currentPosition + 2 * Vector3Int.up))
            {
                heightPositions.Add(currentPosition + 2 * Vector3Int.up);
            }

            if (!cluster.Positions.Contains(currentPosition + Vector3Int.left) || !cluster.Positions.Contains(currentPosition + Vector3Int.right))
            {
                heightPositions = AddHeightPositions(heightPositions, currentPosition, 2, 2);
                continue;
            }
            
            if (!cluster.Positions.Contains(currentPosition + Vector3Int.down + Vector3Int.left) || !cluster.Positions.Contains(currentPosition + Vector3Int.down + Vector3Int.right))
            {
                heightPositions = AddHeightPositions(heightPositions, currentPosition, 2, 2);
                continue;
            }
            
            if (!cluster.Positions.Contains(currentPosition + Vector3Int.up + Vector3Int.left) || !cluster.Positions.Contains(currentPosition + Vector3Int.up + Vector3Int.right))
            {
                heightPositions = AddHeightPositions(heightPositions, currentPosition, 2, 2);
            }
        }
        
        List<HashSet<Vector3Int>> sideBlocks = ConnectedComponentLabeling(sideColumnPositions, false);
        
        // The rim set is labelled, so a rim made of several disconnected pieces gives several
        // blocks; the out parameter hands them to the ground step.
        topPositionBlocks = ConnectedComponentLabeling(new HashSet<Vector3Int>(heightPositions), false);
        // Collects every point of this cluster's rim band paths, so the side outlines below can
        // tell which of their points touch the rim.
        List<Vector2> outerCornerBorderPositions = new List<Vector2>();
        
        for (int i = 0; i < topPositionBlocks.Count; i++)
        { 
            List<Vector3Int> block = topPositionBlocks[i].ToList();
            heightTopCollider.pathCount++;
            
            // Taking the lowest, then leftmost, rim cell out of the block turns a closed ring into
            // a strip whose half-tile outline is one loop. SortEdges traces only one loop, so a
            // ring would lose one of its two outlines. The removed cell becomes its own path
            // below.
            Vector3Int startPosition = ChooseStartPosition(block);
            block.Remove(startPosition);
            heightGroundPositions.Add(startPosition);

            // With the whole shifted cluster counted as filled, each rim cell keeps only the
            // quarters along its outer sides, which gives a band half a tile wide.
            List<Vector2> colliderPoints = GenerateSmallTileCollider(block, heightGroundPositions);
            
            // pathCount only grows here, so these paths are appended after those of earlier
            // clusters.
            heightTopCollider.SetPath(heightTopCollider.pathCount - 1, colliderPoints);
            outerCornerBorderPositions.AddRange(colliderPoints);
            
            heightTopCollider.pathCount++;
            List<Vector3Int> cornerPosition = new List<Vector3Int> { startPosition };
            // The corner cell is divided the same way, and its outline points go on the ignore
            // list, so smoothing leaves them on the grid.
            List<Vector2> cornerPoints = GenerateSmallTileCollider(cornerPosition, heightGroundPositions);
            ignoreSmoothingPositions.AddRange(cornerPoints);
            heightTopCollider.SetPath(heightTopCollider.pathCount - 1, cornerPoints);
        }

        foreach (HashSet<Vector3Int> sideBlock in sideBlocks)
        {
            heightTopCollider.pathCount++;
            
            // IncreaseResolution adds a midpoint to every side of the side outline; on straight
            // runs those midpoints are never moved by smoothing.
            List<Vector2> colliderPoints = IncreaseResolution(GenerateTileCollider(sideBlock));
            // Side points that coincide with a rim band point go on the ignore list. That list
            // applies to every path of heightTopCollider, so the shared points stay fixed on both
            // the side paths and the rim paths.
            ignoreSmoothingPositions.AddRange(colliderPoints.FindAll(x => outerCornerBorderPositions.Contains(x)));
            heightTopCollider.SetPath(heightTopCollider.pathCount - 1, colliderPoints);
        }
    }

    // The bottom left corner of a block: the collider of the block is traced from there
    private Vector3Int ChooseStartPosition(List<Vector3Int> block)
    {
        // block[0] seeds the search, so an empty block throws. Ties on y go to the smaller x:
        // (3,1) wins over (5,1), while (9,0) beats both.
        Vector3Int start = block[0];
        foreach (Vector3Int position in block)
        {
            if (position.y < start.y || (position.y == start.y && position.x < start.x))
            {
                start = position;
            }
        }
        return start;
    }

    /// <summary>
    /// Applies the single-path version to each path and returns new lists; the input lists are not
    /// changed.
    /// </summary>
    private List<List<Vector2>> IncreaseResolution(List<List<Vector2>> blocks)
    {
        List<List<Vector2>> returnBlocks = new List<List<Vector2>>();

        foreach (List<Vector2> block in blocks)
        {
            returnBlocks.Add(IncreaseResolution(block));
        }

        return returnBlocks;
    }
    
    /// <summary>
    /// Returns twice as many points: each point followed by the midpoint to the next, with the last
    /// point wrapping to the first. [(0,0),(2,0),(2,2)] becomes
    /// (0,0),(1,0),(2,0),(2,1),(2,2),(1,1). On axis-aligned sides the midpoints are collinear with
    /// their neighbours, so SmoothLine leaves them in place. A corner is then pulled toward points
    /// half a side away instead of a full side away.
    /// </summary>
    private List<Vector2> IncreaseResolution(List<Vector2> block)
    {
        List<Vector2> returnBlock = new List<Vector2>();

        for (int i = 0; i < block.Count; i++)
        {
            Vector2 currentPosition = block[i];
            if (i == block.Count - 1)
            {
                returnBlock.AddRange(new List<Vector2>
                {
                    currentPosition,
                    currentPosition + 0.5f * (block[0] - currentPosition)
                });
            }
            else
            {
                returnBlock.AddRange(new List<Vector2>
                {
                    currentPosition,
                    currentPosition + 0.5f * (block[i+1] - currentPosition)
                });
            }
        }

        return returnBlock;
    }

    /// <summary>
    /// For each point of path pathToExtend that also lies on path pathToExtendInto, it records that
    /// point and looks two steps back and two steps forward in the bigger path. It then collects
    /// the far neighbour, the point two beyond the connecting one, and the connecting point.
    /// Afterwards the collider keeps one path, and smallCollider and both duplicate border
    /// colliders receive the collected points.
    /// </summary>
    private void ExtendSmallCollider(PolygonCollider2D collider, int pathToExtend, int pathToExtendInto, PolygonCollider2D smallCollider)
    {
        List<Vector2> extensionPoints = new List<Vector2>();
        
        List<Vector2> littleCollider = new List<Vector2>(collider.GetPath(pathToExtend));
        List<Vector2> bigCollider = new List<Vector2>(collider.GetPath(pathToExtendInto));
        
        for (int i = 0; i < littleCollider.Count; i++)
        {
            Vector2 position = littleCollider[i];
            if (bigCollider.Contains(position))
            {
                extensionPoints.Add(position);
                int indexOfHeight = bigCollider.IndexOf(position);

                // The point two back wraps to Count-2 when the index is below 2. The point two
                // forward becomes index 0 once index+2 reaches Count-2. With 10 points, index 1
                // gives pre 8 and index 6 gives post 0.
                int preIndex = indexOfHeight - 2 >= 0 ? indexOfHeight - 2 : bigCollider.Count - 2;
                int postIndex = indexOfHeight + 2 < bigCollider.Count - 2? indexOfHeight + 2 : 0;
                
                Vector2 preIndexPosition = bigCollider[preIndex];
                Vector2 postIndexPosition = bigCollider[postIndex];


                Vector2 nextPosition;
                Vector2 connectingPosition;
                int adderAndSubtractor;
                // If the point two back also lies on the small path, it becomes the connecting
                // point: the far point is the one two forward, and the step direction is
                // backwards. Otherwise the roles swap.
                if (littleCollider.Contains(preIndexPosition))
                {
                    connectingPosition = preIndexPosition;
                    nextPosition = postIndexPosition;
                    adderAndSubtractor = -2;
                }
                else
                {
                    connectingPosition = postIndexPosition;
                    nextPosition = preIndexPosition;
                    adderAndSubtractor = 2;
                }
                
                extensionPoints.Add(nextPosition);

                int indexOfConnectingPosition = bigCollider.IndexOf(connectingPosition);
                // A negative result wraps to Count-1 plus that value, so with 10 points, stepping
                // back two from index 1 gives 8.
                int indexTwo = indexOfConnectingPosition + adderAndSubtractor >= 0
                    ? indexOfConnectingPosition + adderAndSubtractor
                    : bigCollider.Count - 1 + indexOfConnectingPosition + adderAndSubtractor;
                extensionPoints.Add(bigCollider[indexTwo]);
                
                extensionPoints.Add(connectingPosition);
                // The extra increment skips the next small-path point after a match.
                i++;
            }
        }
        
        collider.SetPath(pathToExtend, bigCollider);
        // Setting pathCount to 1 keeps only path 0.
        collider.pathCount = 1;
        smallCollider.pathCount = 1;
        smallCollider.SetPath(0, extensionPoints);

        DuplicateBorderCollider.points = extensionPoints.ToArray();
        DuplicateBorderStartCollider.points = extensionPoints.ToArray();
    }

    /// <summary>
    /// Builds the ground outline of one raised cluster from its cells plus a copy shifted up one
    /// row. With a single rim block, the whole cluster becomes one path with enclosed gaps filled.
    /// With several rim blocks, the cluster is first cut into vertical strips, and each strip
    /// becomes a path.
    /// </summary>
    private void GenerateHeightGroundCollider(TilemapCluster cluster, List<HashSet<Vector3Int>> topBlocks, ref List<Vector2> ignoreSmoothingPositions)
    {
        if (topBlocks.Count == 1)
        {
            heightGroundCollider.pathCount++;
            
            List<Vector3Int> clusterPositions = new List<Vector3Int>(cluster.Positions);
            for (int i = 0; i < cluster.Positions.Count; i++)
            {
                Vector3Int currentPosition = cluster.Positions[i];
                Vector3Int newPosition = currentPosition + Vector3Int.up;
                clusterPositions.Add(newPosition);
            }
            
            // Enclosed gaps are filled so the set has no holes. Distinct then drops the overlap
            // between the cluster and its shifted copy; for example, (1,1) arrives both as a
            // cluster cell and as (1,0) moved up.
            clusterPositions = GetFilledHeightGroundPositions(clusterPositions);
        
            heightGroundCollider.SetPath(heightGroundCollider.pathCount - 1,
                GenerateTileCollider(clusterPositions.Distinct().ToList()));
        }
        else
        {
            // Every rim block except the first in the list contributes a cut column at its
            // smallest x plus 1. Blocks starting at x 4 and x 10 give cuts at 5 and 11.
            List<int> topEdgeValues = new List<int>();
            int borderPaddingPosition = 1;
            for (int i = 1; i < topBlocks.Count; i++)
            { 
                HashSet<Vector3Int> block = topBlocks[i];
                int blockMinValue = block.First().x;
                foreach (Vector3Int position in block)
                {
                    blockMinValue = Mathf.Min(position.x, blockMinValue);
                }
                topEdgeValues.Add(blockMinValue + borderPaddingPosition);
            }
            
            // Sorted ascending so that each cut only takes the remaining cells left of it.
            topEdgeValues.Sort((position, position1) => position.CompareTo(position1));
            List<Vector3Int> clusterPositions = new List<Vector3Int>(cluster.Positions);
            List<List<Vector3Int>> groundBlocks = new List<List<Vector3Int>>();
            
            HashSet<Vector3Int> outsidePoss = new HashSet<Vector3Int>();
            // Each cut moves every remaining cell with x up to the cut into new ground blocks, one
            // per 4-connected piece. Cut-column cells are then put back, so a column belongs both
            // to the strip on its left and to the next one. With a cluster at x 0..8 and a cut at
            // 5, the first pieces cover x 0..5 and the remainder covers x 5..8.
            for (int i = 0; i < topEdgeValues.Count; i++)
            {
                int border = topEdgeValues[i];
                List<Vector3Int> groundBlockOld = new List<Vector3Int>();
                outsidePoss = new HashSet<Vector3Int>();
                for (int j = 0; j < clusterPositions.Count; j++)
                {
                    Vector3Int position = clusterPositions[j];
                    if (position.x < border)
                    {
                        groundBlockOld.Add(position);
                    }
                    else if (position.x == border)
                    {
                        groundBlockOld.Add(position);
                        outsidePoss.Add(position);
                        // Cut-column cells are stored as integer points, which are the left-edge
                        // corners of the next strip; smoothing leaves those points in place.
                        ignoreSmoothingPositions.Add(new Vector2(position.x, position.y));
                    }
                }

                ConnectedComponentLabeling(groundBlockOld.ToHashSet(), false).ForEach(x => groundBlocks.Add(x.ToList()));
                clusterPositions.RemoveAll(x => groundBlockOld.Contains(x));
                clusterPositions.AddRange(outsidePoss);
            }

            // Cells right of the last cut, including the re-added last cut column, form the final
            // block and are not split by connectivity.
            if (clusterPositions.Count > 0)
            {
                groundBlocks.Add(clusterPositions);
            }

            for (int i = 0; i < groundBlocks.Count; i++)
            {
                List<Vector3Int> groundBlock = groundBlocks[i];
                heightGroundCollider.pathCount++;
                
                // Each block is extended one row upward as in the single-block case, but gaps are
                // not filled; the set removes the overlap.
                List<Vector3Int> height = new List<Vector3Int>(groundBlock);
                List<Vector3Int> heightBlock = new List<Vector3Int>();
                
                for (int j = 0; j < height.Count; j++)
                {
                    Vector3Int position = height[j] + Vector3Int.up;
                    heightBlock.Add(position);
                }
                height.AddRange(heightBlock);
                
                HashSet<Vector3Int> heightBlocksClean = height.ToHashSet();
                
                heightGroundCollider.SetPath(heightGroundCollider.pathCount - 1, 
                    GenerateTileCollider(heightBlocksClean.ToList()));
            }

            // Each ignored corner also gets copies one and two units higher to cover the raised
            // rows, so a cut cell at (5,3) protects (5,3), (5,4) and (5,5).
            List<Vector2> additionalSmoothIgnorePositions = new List<Vector2>();
            ignoreSmoothingPositions.ForEach(x => additionalSmoothIgnorePositions.AddRange(new List<Vector2>
                { x + Vector2.up, x + 2*Vector2.up }));
            ignoreSmoothingPositions.AddRange(additionalSmoothIgnorePositions);
        }
    }

    /// <summary>
    /// Fills enclosed gaps. It builds the bounding box grown by one cell on each side, removes the
    /// given cells and labels what is left. minY and maxY hold the x range, and minX and maxX the y
    /// range. The grown frame keeps all outside cells connected, and clusters[0] is taken to be
    /// that outside region. A 3x3 ring without (1,1) leaves 17 cells: the 16-cell outside and the
    /// gap (1,1), which is appended.
    /// </summary>
    private List<Vector3Int> GetFilledHeightGroundPositions(List<Vector3Int> heightGroundPositions)
    {
        // The min and max seeds below read the first entry, so an empty list is returned as is.
        if (heightGroundPositions.Count == 0)
        {
            return heightGroundPositions;
        }
        
        int minY = heightGroundPositions[0].x;
        int maxY = minY;
        int minX = heightGroundPositions[0].y;
        int maxX = minX;
        for (int i = 0; i < heightGroundPositions.Count; i++)
        {
            Vector3Int position = heightGroundPositions[i];
            minY = Mathf.Min(minY, position.x);
            maxY = Mathf.Max(maxY, position.x);
            minX = Mathf.Min(minX, position.y);
            maxX = Mathf.Max(maxX, position.y);
        }
        
        HashSet<Vector3Int> borderPositions = new HashSet<Vector3Int>();
        for (int x = minY-1; x <= maxY+1; x++)
        {
            for (int y = minX-1; y <= maxX+1; y++)
            {
                borderPositions.Add(new Vector3Int(x, y, 0));
            }
        }
        
        for (int i = 0; i < heightGroundPositions.Count; i++)
        {
            borderPositions.Remove(heightGroundPositions[i]);
        }

        List<HashSet<Vector3Int>> clusters = ConnectedComponentLabeling(borderPositions, false);
        
        // A single cluster means only the outside remains, so there is nothing to fill.
        if (clusters.Count == 1)
        {
            return heightGroundPositions;
        }

        for (int i = 1; i < clusters.Count; i++)
        {
            // A gap that the map reports as accessible is logged as an error but still filled;
            // only the first cell of each gap is checked.
            if (LevelGenerator.Instance.Map
                    .TryGetPositionDataViaDataPosition(clusters[i].First(), out PositionData positionData)
                && !positionData.IsInaccessible())
            {
                Debug.LogError(
                    "Potential generation issue: Cluster in height filled with accessible position to avoid collider issues");
            }

            heightGroundPositions.AddRange(clusters[i]);
        }
        
        return heightGroundPositions;
    }

    /// <summary>
    /// Returns a new list: the positions plus sidePosition shifted up by every step from iMin to
    /// iMax inclusive, with duplicates removed. The copy and Distinct make each call cost the full
    /// list length.
    /// </summary>
    private List<Vector3Int> AddHeightPositions(List<Vector3Int> positions, Vector3Int sidePosition, int iMin, int iMax)
    {
        List<Vector3Int> returnList = new List<Vector3Int>(positions);
        
        for (int i = iMin; i <= iMax; i++)
        {
            returnList.Add(sidePosition + i * Vector3Int.up);
        }

        return returnList.Distinct().ToList();
    }
    
    /// <summary>
    /// Set version with the same shifts; the input set is copied, not changed, and the set itself
    /// keeps out duplicates.
    /// </summary>
    private HashSet<Vector3Int> AddHeightPositions(HashSet<Vector3Int> positions, Vector3Int sidePosition, int iMin, int iMax)
    {
        HashSet<Vector3Int> returnList = new HashSet<Vector3Int>(positions);
        
        for (int i = iMin; i <= iMax; i++)
        {
            returnList.Add(sidePosition + i * Vector3Int.up);
        }

        return returnList;
    }

    //Creation of the height colliders
    public List<HashSet<Vector3Int>> ConnectedComponentLabeling(HashSet<Vector3Int> inaccessiblePositions, bool mergeNeighbours = false)
    {
        // FirstPass scans the bounding box from the top row down, left to right. It labels each
        // cell from its up and left neighbours and notes labels that meet. SecondPass resolves
        // each label to its smallest equivalent and groups the cells. Only z = 0 cells are found,
        // because the scan probes with z 0, and an empty set gives an empty list. Example:
        // (0,1),(2,1),(0,0),(1,0),(2,0) form a U; (2,0) joins labels 0 and 1, so one cluster
        // results.
        List<HashSet<Vector3Int>> clusters;
        
        //get exact Border
        GetBorderPositions(inaccessiblePositions, out Vector3Int topLeft, out Vector3Int bottomRight);

        //Pass 1
        FirstPass(inaccessiblePositions, topLeft, bottomRight, out Dictionary<Vector3Int, int> labels, out Dictionary<int, int> equivalency);
        
        //Pass 2
        clusters = SecondPass(labels, equivalency);

        // Every call in this class passes false, so the clusters returned are purely 4-connected.
        if (mergeNeighbours)
        {
            clusters = MergeNeighbourClusters(clusters);
        }
        
        return clusters;
    }

    /// <summary>
    /// Joins clusters that touch through any of the eight directions, but each cluster pairs with
    /// at most one other. dict keeps the first neighbour found, and a cluster already used as a key
    /// is skipped as a partner. In the output, untouched clusters pass through, and each key
    /// cluster is replaced by a new union with its partner. Clusters that were only partners are
    /// left out and appear just inside those unions.
    /// </summary>
    private List<HashSet<Vector3Int>> MergeNeighbourClusters(List<HashSet<Vector3Int>> input)
    {
        List<Vector3Int> neighboursOffsets = new List<Vector3Int> 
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
        
        List<HashSet<Vector3Int>> output = new List<HashSet<Vector3Int>>();
        Dictionary<HashSet<Vector3Int>, HashSet<Vector3Int>> dict = new Dictionary<HashSet<Vector3Int>, HashSet<Vector3Int>>();
        List<HashSet<Vector3Int>> toMerge = new List<HashSet<Vector3Int>>();
        
        foreach (HashSet<Vector3Int> cl in input)
        {
            // neighbourPositions becomes the ring around cl: every 8-neighbour of its cells, minus
            // cl itself.
            List<Vector3Int> neighbourPositions = new List<Vector3Int>();
            List<Vector3Int> neighbourPositionsOld = new List<Vector3Int>();
            
            foreach (Vector3Int position in cl)
            {
                for (int i = 0; i < neighboursOffsets.Count; i++)
                {
                    neighbourPositionsOld.Add(position + neighboursOffsets[i]);
                }
            }

            foreach (Vector3Int neighbourPosition in neighbourPositionsOld.Distinct().ToArray())
            {
                if (cl.Contains(neighbourPosition) || neighbourPositions.Contains(neighbourPosition))
                    continue;
                
                neighbourPositions.Add(neighbourPosition);
            }
            
            foreach (HashSet<Vector3Int> cl2 in input)
            {
                if (cl == cl2 || dict.Keys.Contains(cl2))
                    continue;

                // Any runs over cl2 with a linear Contains on the ring list, so the cost grows
                // with the product of the two sizes.
                if (cl2.Any(x => neighbourPositions.Contains(x)))
                {
                    dict.TryAdd(cl, cl2);
                    toMerge.Add(cl);
                    toMerge.Add(cl2);
                }
            }
        }

        foreach (HashSet<Vector3Int> cl in input)
        {
            if (!toMerge.Contains(cl))
            {
                output.Add(cl);
            }
            else if (dict.ContainsKey(cl))
            {
                HashSet<Vector3Int> cl2 = cl.ToHashSet();
                cl2.UnionWith(dict[cl]);
                output.Add(cl2);
            }
        }

        return output;
    }
    
    /// <summary>
    /// Resolves each cell's provisional label to the smallest label it is equivalent to, then
    /// groups cells by that root. Clusters come out in the order in which each root is first met
    /// while the labelled cells are enumerated.
    /// </summary>
    private List<HashSet<Vector3Int>> SecondPass(Dictionary<Vector3Int, int> labels, Dictionary<int, int> equivalency)
    {
        List<HashSet<Vector3Int>> clusters = new List<HashSet<Vector3Int>>();

        Dictionary<Vector3Int, int> newLabels = new Dictionary<Vector3Int, int>();
        
        foreach (Vector3Int position in labels.Keys)
        {
            int smallestEquivalent = GetSmallestEquivalent(equivalency, labels[position]);
            newLabels.Add(position, smallestEquivalent);
        }

        Dictionary<int, HashSet<Vector3Int>> newLabelClusters = new Dictionary<int, HashSet<Vector3Int>>();
        
        foreach (Vector3Int position2 in newLabels.Keys)
        {
            int currentLabel = newLabels[position2];
            if (newLabelClusters.ContainsKey(currentLabel))
            {
                newLabelClusters[currentLabel].Add(position2);
            }
            else
            {
                newLabelClusters.Add(currentLabel, new HashSet<Vector3Int> { position2 } );
            }
        }

        foreach (int label in newLabelClusters.Keys)
        {
            clusters.Add(newLabelClusters[label]);    
        }

        return clusters;
    }

    //determine labels
    private void FirstPass(HashSet<Vector3Int> inaccessiblePositions, Vector3Int topLeft, Vector3Int bottomRight, out Dictionary<Vector3Int, int> labels, out Dictionary<int, int> equivalency)
    {
        // Labels are handed out from 0 in scan order. Rows run from the top y downward and columns
        // from the left x rightward, so a cell's up and left neighbours are labelled before it is
        // reached.
        int currentClusterLabel = 0;
        labels = new Dictionary<Vector3Int, int>();
        equivalency = new Dictionary<int, int>();
        for (int y = topLeft.y; y >= bottomRight.y; y--) 
        {
            for (int x = topLeft.x; x <= bottomRight.x; x++)
            {
                Vector3Int currentPosition = new Vector3Int(x, y, 0);
                if (!inaccessiblePositions.Contains(currentPosition))
                    continue;
                
                List<Vector3Int> northWestNeighbours = new List<Vector3Int>();

                // Only up and left are checked, which makes the connectivity 4-way: cells touching
                // only diagonally never join.
                if (labels.ContainsKey(currentPosition + Vector3Int.up))
                {
                    northWestNeighbours.Add(currentPosition + Vector3Int.up);
                }

                if (labels.ContainsKey(currentPosition + Vector3Int.left))
                {
                    northWestNeighbours.Add(currentPosition + Vector3Int.left);
                }

                //We are creating a new cluster
                if (northWestNeighbours.Count == 0)
                {
                    labels.Add(currentPosition, currentClusterLabel);
                    currentClusterLabel = currentClusterLabel + 1;
                    continue;
                }

                //the cluster has a surrounding cluster
                if (northWestNeighbours.Count == 1)
                {
                    labels.Add(currentPosition, labels[northWestNeighbours[0]]);
                    continue;
                }

                //The cluster is surrounded by two clusters
                if (northWestNeighbours.Count == 2)
                {
                    int neighbourLabel1 = labels[northWestNeighbours[0]];
                    int neighbourLabel2 = labels[northWestNeighbours[1]];

                    neighbourLabel1 = GetSmallestEquivalent(equivalency, neighbourLabel1);
                    neighbourLabel2 = GetSmallestEquivalent(equivalency, neighbourLabel2);
                    
                    // When the two neighbours resolve to different roots, the larger root is
                    // linked to the smaller, so later lookups of either give the smaller. Example:
                    // up has label 1 and left has label 0, so equivalency[1] = 0 and the cell gets
                    // 0.
                    if (neighbourLabel1 != neighbourLabel2)
                    {
                        int smallerNeighbour = Mathf.Min(neighbourLabel1, neighbourLabel2);
                        int biggerNeighbour = Mathf.Max(neighbourLabel1, neighbourLabel2);

                        if (equivalency.ContainsKey(smallerNeighbour))
                        {
                            equivalency[biggerNeighbour] = equivalency[smallerNeighbour];
                        }
                        else
                        {
                            equivalency[biggerNeighbour] = smallerNeighbour;
                        }
                    }
                
                    labels.Add(currentPosition, Mathf.Min(neighbourLabel1, neighbourLabel2));
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Follows equivalency links until it reaches a label with no entry, which is the root. Every
    /// link points to a smaller label, so the walk ends; {3→1, 1→0} gives 0 for 3.
    /// </summary>
    private int GetSmallestEquivalent(Dictionary<int, int> equivalents, int label)
    {
        if (equivalents.ContainsKey(label))
        {
            return GetSmallestEquivalent(equivalents, equivalents[label]);
        }
        else
        {
            return label;
        }
    }

    /// <summary>
    /// y grows upward, so topLeft ends with the minimum x and maximum y, and bottomRight with the
    /// maximum x and minimum y. The seeds start inverted, so an empty set leaves the box inverted
    /// and FirstPass runs no iterations.
    /// </summary>
    private void GetBorderPositions(HashSet<Vector3Int> inaccessiblePositions, out Vector3Int topLeft, out Vector3Int bottomRight)
    {
        topLeft = new Vector3Int(9999, -9999);
        bottomRight = new Vector3Int(-9999, 9999);
        
        foreach (Vector3Int position in inaccessiblePositions)
        {
            if (position.x < topLeft.x)
            {
                topLeft.x = position.x;
            }
            if (position.x > bottomRight.x)
            {
                bottomRight.x = position.x;
            }

            if (position.y < bottomRight.y)
            {
                bottomRight.y = position.y;
            }
            if (position.y > topLeft.y)
            {
                topLeft.y = position.y;
            }
        }
    }

    /// <summary>
    /// Walks every map data position and drops cells that are IsAccessible(false) or
    /// IsHeight(false). Because &amp;&amp; binds tighter than ||, the test below reads: heightOnly
    /// and HasHeight, or not heightOnly, no height, and IsPropFence equal to includeFence.
    /// </summary>
    private HashSet<Vector3Int> GetInaccessiblePositions(GeneratedMap map, bool heightOnly = false, bool includeFence = false)
    {
        HashSet<Vector3Int> positions = new HashSet<Vector3Int>();

        foreach (Vector3Int position in map.GetAllDataPositions())
        {
            PositionData positionData = map.GetPositionDataViaDataPosition(position);
            
            //Only positions that are not accessible and have no height
            if (positionData.IsAccessible(false) || positionData.IsHeight(false))
                continue;

            //this is the only case that the position is legit
            if (heightOnly && positionData.HasHeight() || !heightOnly && !positionData.HasHeight() && (includeFence && positionData.IsPropFence() || !includeFence && !positionData.IsPropFence()))
            {
                positions.Add(position);
            }
        }

        return positions;
    }

    /// <summary>
    /// For each given cell, looks at its eight neighbours. When a neighbour exists in the map, is
    /// IsHeight(false) and is outside the given set, both that neighbour and the given cell are
    /// added, so the result mixes cells from both sides of the contact.
    /// </summary>
    private HashSet<Vector3Int> GetHeightTransitions(GeneratedMap map, HashSet<Vector3Int> inaccessiblePositions)
    {
        Vector3Int[] neighboursOffsets = new Vector3Int[]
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
        
        HashSet<Vector3Int> positions = new HashSet<Vector3Int>();

        foreach (Vector3Int position in inaccessiblePositions)
        {
            for (int i = 0; i < neighboursOffsets.Length; i++)
            {
                Vector3Int offset = neighboursOffsets[i];
                if (map.TryGetPositionDataViaDataPosition(position + offset, out PositionData positionData))
                {
                    bool isHeight = positionData.IsHeight(false);

                    if (isHeight && !inaccessiblePositions.Contains(position + offset) && !positions.Contains(position + offset))
                    {
                        if (isHeight)
                        {
                            positions.Add(position+offset);
                            positions.Add(position);
                        }
                        
                    }
                }
            }
        }
        
        return positions;
    }

    //Reduce jaggedness of height colliders
    private void SmoothColliders(PolygonCollider2D borderCollider, List<Vector2> positionsToExclude = null)
    {
        // Each path is smoothed on its own with the biome's ColliderSmoothingFactor, and the same
        // exclusion list applies to every path.
        for (int i = 0; i < borderCollider.pathCount; i++)
        {
            Vector2[] path = borderCollider.GetPath(i);
            path = SmoothLine(path, positionsToExclude, LevelGenerator.Instance.Map.LevelBiome.ColliderSmoothingFactor);
            borderCollider.SetPath(i, path);
        }
    }

    /// <summary>
    /// Edge points are smoothed with the given factor, which every call here leaves at its default
    /// of 0.4.
    /// </summary>
    private void SmoothColliders(EdgeCollider2D borderCollider, List<Vector2> positionsToExclude = null, float factor = 0.4f)
    {
        borderCollider.points = SmoothLine(borderCollider.points, positionsToExclude, factor);
    }

    /// <summary>
    /// Rounds corners in place on the passed array and returns that array. Paths of four points or
    /// fewer are returned unchanged, so a plain rectangle keeps its corners. The path wraps, so the
    /// first and last points count as neighbours.
    /// </summary>
    private Vector2[] SmoothLine(Vector2[] oldPath, List<Vector2> positionsToExclude = null, float factor = 0.4f)
    {
        if (oldPath.Length <= 4)
        {
            return oldPath;
        }
        
        HashSet<int> positionIndicesToSmooth = new HashSet<int>();
        for (int j = 0; j < oldPath.Length; j++)
        {
            if (positionsToExclude != null && positionsToExclude.Contains(oldPath[j])) continue;
            
            Vector2 point = oldPath[j];
            Vector2 preceedingPoint;
            Vector2 succeedingPoint;
            if (j == 0)
            {
                preceedingPoint = oldPath[oldPath.Length - 1];
                succeedingPoint = oldPath[j + 1];
            }
            else if (j == oldPath.Length - 1)
            {
                preceedingPoint = oldPath[j - 1];
                succeedingPoint = oldPath[0];
            }
            else
            {
                preceedingPoint = oldPath[j - 1];
                succeedingPoint = oldPath[j + 1];
            }
            // A point is skipped only when both of its neighbours lie on the same vertical or the
            // same horizontal line through it. Midpoints on straight sides stay put, while corners
            // and diagonal bends are marked.
            if (!(point.x == preceedingPoint.x && point.x == succeedingPoint.x) &&
                !(point.y == preceedingPoint.y && point.y == succeedingPoint.y))
            {
                positionIndicesToSmooth.Add(j);
            }
        }

        // Each marked point moves to p + factor·((prev−p)+(next−p)); with factor 0.4, the corner
        // (1,0) between (0,0) and (1,1) goes to (0.6,0.4). Points are overwritten as the loop
        // goes, so a point whose neighbour has already moved uses the moved position.
        foreach (int j in positionIndicesToSmooth)
        {
            Vector2 smoothedVector;
            if (j == 0)
            {
                smoothedVector = oldPath[j] + factor * (oldPath[oldPath.Length - 1] - oldPath[j] + oldPath[j + 1] - oldPath[j]);
            }
            else if (j == oldPath.Length - 1)
            {
                smoothedVector = oldPath[j] + factor * (oldPath[j - 1] - oldPath[j] + oldPath[0] - oldPath[j]);
            }
            else
            {
                
                smoothedVector = oldPath[j] + factor * (oldPath[j - 1] - oldPath[j] + oldPath[j + 1] - oldPath[j]);
            }
            
            oldPath[j] = smoothedVector;
            
        }

        return oldPath;
    }

    /// <summary>
    /// Removes cells with no 4-neighbour in the set and returns the same, modified set. One pass is
    /// enough: a removed cell was no other cell's 4-neighbour, so no remaining cell loses a
    /// neighbour.
    /// </summary>
    private HashSet<Vector3Int> FilterBorder(HashSet<Vector3Int> border)
    {
        List<Vector3Int> negativeElements = new List<Vector3Int>();
        Vector3Int[] neighbourOffsets = new Vector3Int[]
        {
            Vector3Int.up, Vector3Int.left, Vector3Int.down, Vector3Int.right
        };
        foreach (Vector3Int borderPosition in border)
        {
            bool isOneOff = false;
            for (int i = 0; i < neighbourOffsets.Length; i++)
            {
                if (border.Contains(borderPosition + neighbourOffsets[i]))
                {
                    isOneOff = true;
                    break;
                }
            }
            
            if (!isOneOff)
                negativeElements.Add(borderPosition);
        }
        
        border.RemoveWhere(x => negativeElements.Contains(x));

        return border;
    }

    /// <summary>
    /// For each border cell and each 4-neighbour that is IsHeight(false) and not a border cell,
    /// adds two points on the side facing that neighbour, as offsets from the cell. Up gives (0,1)
    /// and (0.5,1), right (1,0) and (1,0.5), down (0,-0.5) and (0.5,-0.5), and left (-0.5,0) and
    /// (-0.5,0.5).
    /// </summary>
    private List<Vector3> GetBorderExtention(GeneratedMap map, List<Vector3Int> border)
    {
        List<Vector3Int> neighbourOffsets = new List<Vector3Int> { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left};
        List<Vector3> newBorders = new List<Vector3>();
        
        for (int i = 0; i < border.Count; i++)
        {
            Vector3Int borderPosition = border[i];

            for (int j = 0; j < neighbourOffsets.Count; j++)
            {
                Vector3Int offset = neighbourOffsets[j];
                if (map.TryGetPositionDataViaDataPosition(borderPosition + offset, out PositionData positionData))
                {
                    if (positionData.IsHeight(false) && !border.Contains(borderPosition + offset) && !newBorders.Contains(borderPosition+offset) && positionData.IsHeight(false))
                    {
                        if (offset == Vector3Int.up)
                        {
                            newBorders.AddRange(new List<Vector3>
                            {
                                borderPosition + new Vector3(0, 1),
                                borderPosition + new Vector3(0.5f, 1)
                            });
                        }else if (offset == Vector3.right)
                        {
                            newBorders.AddRange(new List<Vector3>
                            {
                                borderPosition + new Vector3(1, 0),
                                borderPosition + new Vector3(1, 0.5f)
                            });
                        }else if (offset == Vector3Int.down)
                        {
                            newBorders.AddRange(new List<Vector3>
                            {
                                borderPosition + new Vector3(0, -0.5f),
                                borderPosition + new Vector3(0.5f, -0.5f)
                            });
                        }else if (offset == Vector3Int.left)
                        {
                            newBorders.AddRange(new List<Vector3>
                            {
                                borderPosition + new Vector3(-0.5f, 0),
                                borderPosition + new Vector3(-0.5f, 0.5f)
                            });
                        }
                    }
                }
            }
        }

        return newBorders;
    }
    
    /// <summary>
    /// Returns the first cell, in set order, that forms a one-cell-wide straight run: up and down
    /// are in the set while left, right and all four diagonals are not, or the same turned
    /// sideways. Both flanking map cells must be non-height, and at least one must be
    /// IsInaccessible. Without a match it returns (0,0,0).
    /// </summary>
    private Vector3Int GetStartNeighbour(HashSet<Vector3Int> positions)
    {
        GeneratedMap map = LevelGenerator.Instance.Map;
        
        foreach (Vector3Int position in positions)
        {
            if (positions.Contains(position + Vector3Int.up) && positions.Contains(position + Vector3Int.down) &&
                !positions.Contains(position + Vector3Int.left) && !positions.Contains(position + Vector3Int.right) &&
                !positions.Contains(position + Vector3Int.left + Vector3Int.up) && !positions.Contains(position + Vector3Int.left + Vector3Int.down) &&
                !positions.Contains(position + Vector3Int.right + Vector3Int.up) && !positions.Contains(position + Vector3Int.right + Vector3Int.down))
            {
                PositionData left = map.GetPositionDataViaDataPosition(position + Vector3Int.left);
                PositionData right = map.GetPositionDataViaDataPosition(position + Vector3Int.right);

                if (!left.IsHeight(false) && !right.IsHeight(false))
                {
                    if (left.IsInaccessible() || right.IsInaccessible())
                    {
                        return position;
                    }
                }
            }

            if (positions.Contains(position + Vector3Int.left) && positions.Contains(position + Vector3Int.right) &&
                !positions.Contains(position + Vector3Int.up) && !positions.Contains(position + Vector3Int.down) &&
                !positions.Contains(position + Vector3Int.up + Vector3Int.left) && !positions.Contains(position + Vector3Int.up + Vector3Int.right) &&
                !positions.Contains(position + Vector3Int.down + Vector3Int.left) && !positions.Contains(position + Vector3Int.down + Vector3Int.right))
            {
                PositionData up = map.GetPositionDataViaDataPosition(position + Vector3Int.up);
                PositionData down = map.GetPositionDataViaDataPosition(position + Vector3Int.down);

                if (up.IsHeight(false) == false && down.IsHeight(false) == false)
                {
                    if (up.IsInaccessible() || down.IsInaccessible())
                    {
                        return position;
                    }
                }
            }
        }

        return new Vector3Int();
    }
    
    /// <summary>
    /// Converts the cells to Vector3 and forwards them to the float overload, where size is the
    /// cell side length.
    /// </summary>
    List<Vector2> GenerateTileCollider(HashSet<Vector3Int> positions, int size = 1)
    {
        List<Vector3> convPositions = new List<Vector3>();
        
        foreach (Vector3Int position in positions)
        {
            convPositions.Add(position);
        }
        
        return GenerateTileCollider(convPositions, size);
    }

    /// <summary>
    /// Emits each exposed cell side as an edge, then chains the edges into a single outline.
    /// </summary>
    List<Vector2> GenerateTileCollider(List<Vector3> positions, float size = 1f)
    {
        return SortEdges(GenerateEdges(positions, size));
    }

    /// <summary>
    /// Splits every cell into four half-size cells and builds half-unit edges. Because
    /// includeOuterBorder is false, any edge whose facing cell is in the map's inaccessible list is
    /// dropped. The remaining sides form open chains, and SortEdges with custom starting points
    /// walks from one loose end to another.
    /// </summary>
    List<Vector2> GenerateBorderTileCollider(HashSet<Vector3Int> allPositions)
    {
        List<Vector3> outlinePositions = new List<Vector3>();
        
        foreach (Vector3Int outerBorderPosition in allPositions)
        {
            outlinePositions.AddRange(new Vector3[]
            {
                new Vector3(outerBorderPosition.x, outerBorderPosition.y),
                new Vector3(outerBorderPosition.x + 0.5f, outerBorderPosition.y),
                new Vector3(outerBorderPosition.x, outerBorderPosition.y + 0.5f),
                new Vector3(outerBorderPosition.x + 0.5f, outerBorderPosition.y + 0.5f)
            });
        }

        // A half-size cell at (x+0.5,y) tests its right side against floored (x,y) plus right,
        // which is cell (x+1,y), so the check always refers to the whole neighbouring cell.
        HashSet<List<Vector2>> edgeList = GenerateEdges(outlinePositions, 0.5f, false);

        List<Vector2> borderPositions = SortEdges(edgeList, true);
        
        return borderPositions;
    }

    /// <summary>
    /// Same as the Vector3 overload with a side length of 1.
    /// </summary>
    List<Vector2> GenerateTileCollider(List<Vector3Int> positions)
    {
        List<Vector3> convPositions = new List<Vector3>();
        
        foreach (Vector3Int position in positions)
        {
            convPositions.Add(position);
        }
        
        return SortEdges(GenerateEdges(convPositions));
    }
    
    /// <summary>
    /// For each cell, each side with no same-size cell next to it yields an edge with side length
    /// s. Top runs (x,y+s) to (x+s,y+s), right (x+s,y) to (x+s,y+s), bottom (x+s,y) to (x,y), and
    /// left (x,y+s) to (x,y). Sides shared by two cells emit nothing, so only the outline remains.
    /// Contains uses exact float equality, which works because coordinates are multiples of 0.5 and
    /// floats store those exactly.
    /// </summary>
    HashSet<List<Vector2>> GenerateEdges(List<Vector3> positions, float size = 1f, bool includeOuterBorder = true)
    {
        // Above 20 cells, the HashSet version with constant-time lookups is used instead of
        // scanning this list for every neighbour test; it produces the same edges, possibly in a
        // different order.
        if (positions.Count > 20)
        {
            return GetEdges(new HashSet<Vector3>(positions), size, includeOuterBorder);
        }
        
        HashSet<List<Vector2>> edgeLists = new HashSet<List<Vector2>>();
        // When includeOuterBorder is false, a side is dropped if the whole cell it faces, found by
        // flooring this cell's position, is in this list.
        List<Vector2> outerBorderPositions = LevelGenerator.Instance.Map.GetAllInaccessiblePositions();
        
        for (int i = 0; i < positions.Count; i++)
        {
            Vector3 position = positions[i];
            Vector2 convPosition = new Vector2(position.x, position.y);
            
            Vector2 flooredConvPosition = new Vector2(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));

            //up
            if (!positions.Contains(position + size * Vector3.up))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.up))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.up),
                        (convPosition + size * (Vector2.up + Vector2.right))
                    });
                }
            }

            //right
            if (!positions.Contains(position + size * Vector3.right))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.right))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.right),
                        (convPosition + size * (Vector2.up + Vector2.right))
                    });
                }
            }
            
            //down
            if (!positions.Contains(position + size * Vector3.down))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.down))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.right),
                        (convPosition)
                    });
                }
            }

            //left
            if (!positions.Contains(position + size * Vector3.left))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.left))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.up),
                        (convPosition)
                    });
                }
            }
        }
        
        return edgeLists;
    }
    
    /// <summary>
    /// Same rules as GenerateEdges; the set also drops duplicate input cells.
    /// </summary>
    HashSet<List<Vector2>> GetEdges(HashSet<Vector3> positions, float size = 1f, bool includeOuterBorder = true)
    {
        HashSet<List<Vector2>> edgeLists = new HashSet<List<Vector2>>();
        List<Vector2> outerBorderPositions = LevelGenerator.Instance.Map.GetAllInaccessiblePositions();
        
        foreach (Vector3 position in positions)
        {
            Vector2 convPosition = new Vector2(position.x, position.y);
            Vector2 flooredConvPosition = new Vector2(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));

            //up
            if (!positions.Contains(position + size * Vector3.up))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.up))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.up),
                        (convPosition + size * (Vector2.up + Vector2.right))
                    });
                }
            }

            //right
            if (!positions.Contains(position + size * Vector3.right))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.right))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.right),
                        (convPosition + size * (Vector2.up + Vector2.right))
                    });
                }
            }
            
            //down
            if (!positions.Contains(position + size * Vector3.down))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.down))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.right),
                        (convPosition)
                    });
                }
            }

            //left
            if (!positions.Contains(position + size * Vector3.left))
            {
                if (includeOuterBorder || !outerBorderPositions.Contains(flooredConvPosition + Vector2.left))
                {
                    edgeLists.Add(new List<Vector2>
                    {
                        (convPosition + size * Vector2.up),
                        (convPosition)
                    });
                }
            }
        }
        
        return edgeLists;
    }

    /// <summary>
    /// Splits full cells into four half-size cells, adds the given half-size cells, and traces
    /// their outline as an open chain, with edges facing inaccessible cells removed as in
    /// GenerateBorderTileCollider.
    /// </summary>
    List<Vector2> GenerateMergeTileCollider(List<Vector3Int> fullTilePositions, List<Vector3> quarterTilePositions)
    {
        List<Vector3> allPositions = new List<Vector3>(quarterTilePositions);

        foreach (Vector3Int position in fullTilePositions)
        {
            allPositions.Add(new Vector3(position.x, position.y));
            allPositions.Add(new Vector3(position.x + 0.5f, position.y));
            allPositions.Add(new Vector3(position.x, position.y + 0.5f));
            allPositions.Add(new Vector3(position.x + 0.5f, position.y + 0.5f));
        }

        HashSet<List<Vector2>> edgeList = GenerateEdges(allPositions, 0.5f, false);

        return SortEdges(edgeList, true);
    }
    
    /// <summary>
    /// Splits rim cells into quarters and traces them with half-unit edges; like every SortEdges
    /// result, it follows only one loop.
    /// </summary>
    private List<Vector2> GenerateSmallTileCollider(List<Vector3Int> positions, List<Vector3Int> innerPositions)
    {
        List<Vector3> smallPositions = DivideIntoSmallerPositions(positions, innerPositions);

        return GenerateTileCollider(smallPositions, 0.5f);
    }
    
    /// <summary>
    /// A side counts as empty when neither the rim block nor innerPositions holds the neighbour.
    /// totalPositions, the two lists together, serves the diagonal checks for cells with no empty
    /// side.
    /// </summary>
    private List<Vector3> DivideIntoSmallerPositions(List<Vector3Int> positions, List<Vector3Int> innerPositions)
    {
        List<Vector3> smallerPositions = new List<Vector3>();
        List<Vector3Int> totalPositions = new List<Vector3Int>(positions);
        totalPositions.AddRange(innerPositions);

        for (int i = 0; i < positions.Count; i++)
        {
            Vector3Int currentPosition = positions[i];

            bool leftEmpty = !innerPositions.Contains(currentPosition + Vector3Int.left) &&
                         !positions.Contains(currentPosition + Vector3Int.left);
            bool rightEmpty = !innerPositions.Contains(currentPosition + Vector3Int.right) &&
                         !positions.Contains(currentPosition + Vector3Int.right);
            bool topEmpty = !innerPositions.Contains(currentPosition + Vector3Int.up) &&
                        !positions.Contains(currentPosition + Vector3Int.up);
            bool downEmpty = !innerPositions.Contains(currentPosition + Vector3Int.down) &&
                         !positions.Contains(currentPosition + Vector3Int.down);
            
            smallerPositions.AddRange(GetDividedPositions(currentPosition, leftEmpty, rightEmpty, topEmpty, downEmpty, totalPositions));
        }

        return smallerPositions;
    }
    
    /// <summary>
    /// Chooses which quarters of a cell to keep, each given by its bottom-left point. One empty
    /// side keeps the two quarters along that side: cell (4,6) with only its left side empty keeps
    /// (4,6) and (4,6.5). Two adjacent empty sides keep the three quarters of an L along them.
    /// </summary>
    private List<Vector3> GetDividedPositions(Vector3Int position, bool leftEmpty, bool rightEmpty, bool topEmpty, bool downEmpty, List<Vector3Int> occupiedPositions)
    {
        List<Vector3> returnVector = new List<Vector3>();
        
        int neighbourAmount = 0;

        if (leftEmpty)
        {
            neighbourAmount++;
        }
        if (rightEmpty)
        {
            neighbourAmount++;
        }
        if (topEmpty)
        {
            neighbourAmount++;
        }
        if (downEmpty)
        {
            neighbourAmount++;
        }

        if (neighbourAmount == 1)
        {
            if (leftEmpty)
            {
                return new List<Vector3> { position, position + 0.5f * Vector3.up};
            }else if (rightEmpty)
            {
                return new List<Vector3> { position + 0.5f * Vector3.right, position + 0.5f * (Vector3.right + Vector3.up)};
            }else if (topEmpty)
            {
                return new List<Vector3> { position+ 0.5f * Vector3.up, position + 0.5f * (Vector3.up +Vector3.right)};
            }else if (downEmpty)
            {
                return new List<Vector3> { position, position + 0.5f * Vector3.right};
            }
        }else if (neighbourAmount == 2)
        {
            // Two opposite empty sides, left and right or top and bottom, match no branch and fall
            // through to the empty list, so such a cell contributes nothing.
            if (leftEmpty)
            {
                if (topEmpty)
                {
                    return new List<Vector3>
                        { position, position + 0.5f * Vector3.up, position + 0.5f * (Vector3.up + Vector3.right) };
                }
                else if(downEmpty)
                {
                    return new List<Vector3>
                        { position, position + 0.5f * Vector3.up, position + 0.5f * (Vector3.right) };
                }
            }else if (rightEmpty)
            {
                if (topEmpty)
                {
                    return new List<Vector3>
                        { position + 0.5f * Vector3.up, position + 0.5f * (Vector3.up + Vector3.right), position + 0.5f * (Vector3.right) };
                }
                else if(downEmpty)
                {
                    return new List<Vector3>
                        { position , position + 0.5f * (Vector3.right), position + 0.5f * (Vector3.right+ Vector3.up) };
                }
            }
        }
        else
        {
            // Any other count lands here: zero, three or four empty sides. The first diagonal
            // missing from occupiedPositions, checked up-left, up-right, down-right, then
            // down-left, keeps only the quarter in that corner; with all four diagonals present,
            // the whole cell is kept.
            if (!occupiedPositions.Contains(position + Vector3Int.up + Vector3Int.left))
            {
                return new List<Vector3>
                {
                    position + 0.5f * Vector3.up
                };
            }

            if (!occupiedPositions.Contains(position + Vector3Int.up + Vector3Int.right))
            {
                return new List<Vector3>
                {
                    position + 0.5f * (Vector3.up+ Vector3.right)
                };
            }
            
            if (!occupiedPositions.Contains(position + Vector3Int.down + Vector3Int.right))
            {
                return new List<Vector3>
                {
                    position + 0.5f * Vector3.right
                };
            }
            
            if (!occupiedPositions.Contains(position + Vector3Int.down + Vector3Int.left))
            {
                return new List<Vector3>
                {
                    position
                };
            }
            
            return new List<Vector3>
            {
                position, position + 0.5f * Vector3.up, position + 0.5f * (Vector3.up + Vector3.right) , position + 0.5f * (Vector3.right) 
            };

        }

        return returnVector;

    }
    
    /// <summary>
    /// Chains edges into a point list by repeatedly finding another edge that shares the current
    /// point and stepping to its other end, until the target point is reached. By default it starts
    /// at the first edge's first point and targets its second point, so a closed loop is walked the
    /// long way round. Example with the four sides of cell (2,3), top first: (2,4), (2,3), (3,3),
    /// (3,4).
    /// </summary>
    private List<Vector2> SortEdges(HashSet<List<Vector2>> edgeList, bool customStartingPoints = false)
    {
        // ElementAt(0) throws on an empty edge set, so every caller must pass cells with at least
        // one exposed side.
        Vector2 currentPoint = edgeList.ElementAt(0)[0];

        Vector2 startPoint = edgeList.ElementAt(0)[1];
        
        //get Start
        if (customStartingPoints)
        {
            List<int> indices;

            // The walk runs between the first two points that belong to only one edge, which are
            // the loose ends of an open chain; fewer than two such points make the indexing below
            // throw.
            List<List<Vector2>> newStartingPoints = GetEdgesWithOneConnection(edgeList, out indices);
            currentPoint = newStartingPoints[0][indices[0]];
            startPoint = newStartingPoints[1][indices[1]];
        }

        List<Vector2> outline = new List<Vector2>();
        outline.Add(currentPoint);
        

        Vector2 previousPoint = currentPoint;

        var currentList = edgeList.ElementAt(0);
        // The edge-count bound ends the walk even when no connecting edge is found; a round
        // without a connection adds no point.
        for (int i = 0; i < edgeList.Count; i++)
        {
            if (previousPoint == startPoint)
            {
                break;
            }
            List<Vector2> newConnection = GetConnectingEdge(currentList, previousPoint, edgeList);

            if (newConnection != null)
            {
                outline.Add(GetNewPoint(previousPoint, newConnection, ref currentList, ref previousPoint));
            }
        }
        
        return outline;
    }

    /// <summary>
    /// Flattens the edges into one point list with two entries per edge and keeps the points that
    /// occur once. The index of each such point splits into the edge, index / 2, and the end, index
    /// % 2; index 7 is the second point of edge 3. ElementAt on a HashSet walks from the start each
    /// time, so both loops take quadratic time.
    /// </summary>
    private List<List<Vector2>> GetEdgesWithOneConnection(HashSet<List<Vector2>> list, out List<int> indices)
    {
        List<List<Vector2>> tempList = new List<List<Vector2>>();
        indices = new List<int>();

        List<Vector2> positionList = new List<Vector2>();
        for (int i = 0; i < list.Count; i++)
        {
            positionList.AddRange(list.ElementAt(i));
        }

        foreach (Vector2 element in positionList.Select(x => x).Distinct().ToList())
        {
            List<Vector2> posWithOneConnection = positionList.FindAll(x => x == element);

            if (posWithOneConnection.Count == 1)
            {
                int indexInList = positionList.IndexOf(posWithOneConnection[0]);
            
                int indexOfPath = indexInList % 2;
                int indexOfBlock = (indexInList - indexOfPath) / 2;
                tempList.Add(list.ElementAt(indexOfBlock));
                indices.Add(indexOfPath);
            }
        }

        return tempList;
    }
    
    /// <summary>
    /// Linear search for the first edge other than the current one that contains the point,
    /// compared by reference. Where four edges meet, as when cells touch only diagonally, the first
    /// match in set order wins. Returns null when no edge matches.
    /// </summary>
    private List<Vector2> GetConnectingEdge(List<Vector2> edgeToConnect, Vector2 pointToConnect, HashSet<List<Vector2>> edges)
    {
        foreach (List<Vector2> edge in edges)
        {
            if (edge == edgeToConnect)
                continue;

            for (int i = 0; i < edge.Count; i++)
            {
                if (edge[i] == pointToConnect)
                    return edge;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Returns the end of the new edge that differs from the previous point and moves both ref
    /// arguments onto it; SortEdges passes previousPoint as the value argument and as the ref
    /// point. An edge with both ends equal to the previous point logs an error and yields (0,0).
    /// </summary>
    private Vector2 GetNewPoint(Vector2 previousPoint, List<Vector2> newConnection, ref List<Vector2> currentEdge, ref Vector2 currentPoint)
    {
        for (int i = 0; i < newConnection.Count; i++)
        {
            if (newConnection[i] != previousPoint)
            {
                currentPoint = newConnection[i];
                currentEdge = newConnection;
                return newConnection[i];
            }
        }

        Debug.LogError("Problem finding new Point");
        return new Vector2();
    }

    private void ScaleColliders()
    {
        ScaleCollider(heightGroundCollider);
        ScaleCollider(heightTopCollider);
        ScaleCollider(heightTopFenceCollider);
        ScaleCollider(InnerTransitionCollider);
        ScaleCollider(InnerCollider);
        ScaleCollider(PropFenceCollider);
        ScaleCollider(BorderCollider);
        ScaleCollider(BorderStartCollider);
        ScaleCollider(DuplicateBorderCollider);
        ScaleCollider(DuplicateBorderStartCollider);
    }

    /// <summary>
    /// Multiplies every path point by the map's integer scale, so (3,4) with scale 2 becomes (6,8);
    /// shape and point count stay the same.
    /// </summary>
    void ScaleCollider(PolygonCollider2D collider)
    {
        int scale = LevelGenerator.Instance.Map.scale;
        for (int i = 0; i < collider.pathCount; i++)
        {
            Vector2[] path = collider.GetPath(i);
            List<Vector2> newPath = new List<Vector2>();
            for (int j = 0; j < path.Length; j++)
            {
                newPath.Add(path[j] * scale);
            }
            collider.SetPath(i, newPath.ToArray());
        }
    }
    
    /// <summary>
    /// Scales the edge points the same way and assigns them back as one new array.
    /// </summary>
    void ScaleCollider(EdgeCollider2D collider)
    {
        int scale = LevelGenerator.Instance.Map.scale;
        List<Vector2> newPath = new List<Vector2>();
        for (int j = 0; j < collider.pointCount; j++)
        {
            newPath.Add(collider.points[j] * scale);
        }
        collider.points = newPath.ToArray();
        
    }

    public bool generateHeight;
    
    /// <summary>
    /// GetColliders replaces these fields at the start of each GenerateColliders run, so the
    /// colliders filled are the ones HeightColliderSwitch supplies.
    /// </summary>
    [SerializeField]
    PolygonCollider2D heightGroundCollider;
    
    [SerializeField]
    private PolygonCollider2D heightTopCollider;
    
    [SerializeField]
    private PolygonCollider2D heightTopFenceCollider;

    [Space]
    [SerializeField]
    private PolygonCollider2D InnerCollider;
    [SerializeField]
    private PolygonCollider2D InnerTransitionCollider;

    [SerializeField]
    private PolygonCollider2D PropFenceCollider;
    
    [SerializeField]
    private EdgeCollider2D BorderCollider;

    [SerializeField]
    private EdgeCollider2D BorderStartCollider;
    
    public List<Vector3Int> heightPositions = new List<Vector3Int>();
    public List<Vector3Int> stairPositions = new List<Vector3Int>();

    /// <summary>
    /// The duplicates receive the same points as BorderCollider and BorderStartCollider and the
    /// same smoothing, so each pair ends up with equal points.
    /// </summary>
    [Header("Temporary Duplicates")]
    [SerializeField]
    private EdgeCollider2D DuplicateBorderCollider;
    [SerializeField]
    private EdgeCollider2D DuplicateBorderStartCollider;
}
