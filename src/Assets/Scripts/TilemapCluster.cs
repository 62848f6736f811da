/*
 * Takes the tile positions that make up one region of a generated map, finds its rim tiles, and
 * splits that rim into ordered lines of transitions toward neighbouring regions. The constructor
 * stores the positions and fills EdgePositions. DetermineEdgeClusters then runs three stages: it
 * groups rim tiles by the accessible neighbouring cluster they touch, splits each group into
 * deadend and continuous tiles, and walks lines from deadend to deadend. The walk changes the two
 * working lists it is given and uses up tiles as it claims them. Every lookup is a List.Contains
 * call, so each check scans the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TilemapCluster
{
    public List<Vector3Int> Positions = new List<Vector3Int>();
    public List<Vector3Int> PathPoints = new List<Vector3Int>();
    public List<Vector3Int> EdgePositions = new List<Vector3Int>();
    public List<TilemapArea> Areas = new List<TilemapArea>();
    public int Level;
    public int SmallestTilemapAreaIndex;

    public TilemapCluster(List<Vector3Int> positions)
    {
        // The list is kept by reference, not copied, so later changes the caller makes to it also
        // show up in Positions.
        this.Positions = positions;

        // Determine edge positions
        List<Vector3Int> surroundingPositions = new List<Vector3Int> { Vector3Int.up, Vector3Int.up + Vector3Int.right, Vector3Int.right, Vector3Int.right + Vector3Int.down,	Vector3Int.down,	Vector3Int.down + Vector3Int.left,	Vector3Int.left,	Vector3Int.left + Vector3Int.up };

        // A tile counts as an edge when any of its eight neighbours, diagonals included, lies
        // outside the cluster. In a solid 3x3 block, for example, only the centre tile is not an
        // edge.
        foreach (var position in positions)
        {
            bool isEdge = false;
            for (int i = 0; i < surroundingPositions.Count; i++)
            {
                Vector3Int neighbourPosition = position + surroundingPositions[i];
                if (!Positions.Contains(neighbourPosition))
                {
                    isEdge = true;
                    break;
                }
            }
            if (isEdge)
            {
                EdgePositions.Add(position);
            }
        }
    }

    /// <summary>
    /// Returns one list per walked line, each running from one deadend toward another along the
    /// rim. Rim tiles that touch no qualifying neighbour cluster are dropped before the split, so
    /// they never appear in any line.
    /// </summary>
    public List<List<Vector3Int>> DetermineEdgeClusters(GeneratedMap map)
    {
        Dictionary<TilemapCluster, List<Vector3Int>> edgeClusters = RemoveInaccessibleTransitions(EdgePositions, map);
        DivideIntoSections(edgeClusters, out List<Vector3Int> deadends, out List<Vector3Int> continuousLine);

        return DetermineClusters(deadends, continuousLine);
    }

    /// <summary>
    /// Checks the eight neighbours clockwise, starting at up, and returns the first one that is
    /// inside the cluster but is not itself an edge. When there is none, it returns false and a
    /// zero vector.
    /// </summary>
    public bool GetNonEdgeNeighbour(Vector3Int edgePosition, out Vector3Int neighbourPosition)
    {
        List<Vector3Int> surroundingPositions = new List<Vector3Int> { Vector3Int.up, Vector3Int.up + Vector3Int.right, Vector3Int.right, Vector3Int.right + Vector3Int.down, Vector3Int.down, Vector3Int.down + Vector3Int.left, Vector3Int.left, Vector3Int.left + Vector3Int.up };

        for (int i = 0; i < surroundingPositions.Count; i++)
        {
            Vector3Int neighbourPos = surroundingPositions[i];
            if (Positions.Contains((edgePosition + neighbourPos)) && !EdgePositions.Contains((edgePosition + neighbourPos)))
            {
                neighbourPosition = edgePosition + neighbourPos;
                return true;
            }
        }

        neighbourPosition = Vector3Int.zero;
        return false;
    }

    /// <summary>
    /// Builds a map from each neighbouring cluster to the rim tiles that lead into it. For each rim
    /// tile it picks one set of four probe offsets. The first probe that lands outside this
    /// cluster, on accessible data that belongs to a cluster of more than two tiles, claims the
    /// tile for that cluster.
    /// </summary>
    private Dictionary<TilemapCluster, List<Vector3Int>> RemoveInaccessibleTransitions(List<Vector3Int> positions, GeneratedMap map)
    {
        var accessibleClusters = new Dictionary<TilemapCluster, List<Vector3Int>>();

        // The upward probe reaches three tiles up and the others reach one tile. The corner set is
        // used only when all four direct neighbours of the tile are height tiles.
        List<Vector3Int> corners = new List<Vector3Int> { (3 * Vector3Int.up + Vector3Int.right), (Vector3Int.right + Vector3Int.down), (Vector3Int.down + Vector3Int.left), (Vector3Int.left + 3 * Vector3Int.up) };
        List<Vector3Int> sides = new List<Vector3Int> { (3 * Vector3Int.up), (Vector3Int.right), (Vector3Int.down), (Vector3Int.left) };


        for (int i = 0; i < positions.Count; i++)
        {
            Vector3Int position = positions[i];

            List<Vector3Int> surroundingPositions;
            if (map.GetPositionDataViaDataPosition(position + Vector3Int.up).IsHeight(true) &&
               map.GetPositionDataViaDataPosition(position + Vector3Int.right).IsHeight(true) &&
               map.GetPositionDataViaDataPosition(position + Vector3Int.down).IsHeight(true) &&
               map.GetPositionDataViaDataPosition(position + Vector3Int.left).IsHeight(true))
            {
                surroundingPositions = corners;
            }
            else
            {
                surroundingPositions = sides;
            }

            TilemapCluster cluster = null;
            // The conditions short-circuit, so cluster holds the result of the last TryGetCluster
            // call actually reached, which can be a cluster that then failed the size check.
            // Because of the break, each rim tile is recorded under at most one cluster.
            foreach (Vector3Int surroundingPosition in surroundingPositions)
            {
                PositionData surroundingPositionData;

                if (!Positions.Contains(position + surroundingPosition) &&
                    map.TryGetPositionDataViaDataPosition(position + surroundingPosition, out surroundingPositionData) &&
                    surroundingPositionData.IsAccessible(false) &&
                    map.TryGetCluster(position + surroundingPosition, out cluster) &&
                    cluster.Positions.Count > 2)
                {
                    if (accessibleClusters.ContainsKey(cluster))
                    {
                        accessibleClusters[cluster].Add(position);
                        break;
                    }
                    else
                    {
                        accessibleClusters.Add(cluster, new List<Vector3Int> { position });
                        break;
                    }
                }
            }
            // This takes the tile back out of the cluster's list when the tile above it is ground
            // and the tile above that is inaccessible. A cluster whose list holds a single entry
            // is removed from the map altogether, rather than being left with an empty list.
            if (cluster != null &&
                map.GetPositionDataViaDataPosition(position + Vector3Int.up).IsGround() &&
                map.GetPositionDataViaDataPosition((position + 2 * Vector3Int.up)).IsInaccessible() &&
                accessibleClusters.ContainsKey(cluster))
            {
                // If to the up is a ground type, and two up is inaccessible, decrease transition count by 1
                if (accessibleClusters[cluster].Count == 1)
                {
                    accessibleClusters.Remove(cluster);
                }
                else
                {
                    accessibleClusters[cluster].Remove(position);
                }
            }
        }

        return accessibleClusters;
    }

    /// <summary>
    /// Both outputs are flat lists spanning every group. A tile with at most one orthogonal
    /// neighbour inside its own group is a deadend; any other tile is continuous. A straight run of
    /// four tiles, for example, gives two deadends at the ends and two continuous tiles between
    /// them.
    /// </summary>
    private void DivideIntoSections(Dictionary<TilemapCluster, List<Vector3Int>> accessibleEdgeClusters, out List<Vector3Int> deadends, out List<Vector3Int> continuousLine)
    {
        deadends = new List<Vector3Int>();
        continuousLine = new List<Vector3Int>();

        List<Vector3Int> surroundingPositions = new List<Vector3Int> { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left };

        foreach (var accessibleCluster in accessibleEdgeClusters.Values)
        {
            int deadEndCount = 0;
            for (int i = 0; i < accessibleCluster.Count; i++)
            {
                Vector3Int position = accessibleCluster[i];
                int neighbourCount = 0;
                foreach (Vector3Int surroundingPosition in surroundingPositions)
                {
                    if (accessibleCluster.Contains(position + surroundingPosition))
                    {
                        neighbourCount++;
                    }
                }

                if (neighbourCount <= 1)
                {
                    deadEndCount++;
                    deadends.Add(position);
                }
                else
                {
                    continuousLine.Add(position);
                }

                // This runs once per group, after its last tile. A group with no deadends, such as
                // a closed ring, has its first tile and that tile's first orthogonal neighbour
                // (checked up, right, down, left) moved into the deadends, so the walk has ends to
                // start and stop at. Every tile in such a group has at least two neighbours, so
                // the two picks always differ.
                if (i == accessibleCluster.Count - 1 && deadEndCount == 0)
                {
                    // Two deadends are needed per cluster
                    Vector3Int secondDeadend = accessibleCluster[0];
                    Vector3Int firstDeadend = accessibleCluster[0];
                    foreach (Vector3Int surroundingPosition in surroundingPositions)
                    {
                        if (accessibleCluster.Contains(secondDeadend + surroundingPosition))
                        {
                            firstDeadend = secondDeadend + surroundingPosition;
                            break;
                        }
                    }

                    continuousLine.Remove(secondDeadend);
                    continuousLine.Remove(firstDeadend);

                    deadends.Add(secondDeadend);
                    deadends.Add(firstDeadend);
                }
            }
        }
    }

    /// <summary>
    /// Each pass starts a walk at the first remaining deadend, then removes every tile of the
    /// returned line from both lists so that no later pass reuses them. The loop is capped at the
    /// starting deadend count and stops early once no deadends are left. Continuous tiles that no
    /// deadend reaches are never returned.
    /// </summary>
    private List<List<Vector3Int>> DetermineClusters(List<Vector3Int> deadends, List<Vector3Int> continousLine)
    {
        List<List<Vector3Int>> clusters = new List<List<Vector3Int>>();

        int deadendCount = deadends.Count;
        for (int i = 0; i < deadendCount; i++)
        {
            if (deadends.Count == 0)
            {
                break;
            }
            Vector3Int position = deadends[0];
            var cluster = GetLine(position, null, deadends, continousLine);
            clusters.Add(cluster);
            deadends.RemoveAll(p => cluster.Contains(p));
            continousLine.RemoveAll(p => cluster.Contains(p));
        }

        return clusters;
    }

    /// <summary>
    /// Recursive walk over orthogonal neighbours. The first call, with currentLine null, seeds the
    /// line with the start tile and removes it from both lists. Each step collects the neighbours
    /// not yet on the line that are still deadends or continuous tiles. With none, the walk ends.
    /// With one, the walk continues there, or appends it and ends if it is a deadend. With two, it
    /// takes the less connected one. With three or more, it stops without appending the current
    /// tile.
    /// </summary>
    private List<Vector3Int> GetLine(Vector3Int startPosition, List<Vector3Int> currentLine, List<Vector3Int> deadends, List<Vector3Int> continousLine)
    {
        List<Vector3Int> surroundingPositions = new List<Vector3Int> { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left };

        if (currentLine == null)
        {
            currentLine = new List<Vector3Int> { startPosition };
            deadends.Remove(startPosition);
            continousLine.Remove(startPosition);
        }

        bool containsDeadend = false;
        List<Vector3Int> foundNeighbours = new List<Vector3Int>();
        foreach (Vector3Int surroundingPosition in surroundingPositions)
        {
            Vector3Int neighbourPosition = startPosition + surroundingPosition;
            if (!currentLine.Contains(neighbourPosition))
            {
                if (deadends.Contains(neighbourPosition))
                {
                    foundNeighbours.Add(neighbourPosition);
                    containsDeadend = true;
                    continue;
                }
                else if (continousLine.Contains(neighbourPosition))
                {
                    foundNeighbours.Add(neighbourPosition);
                }
            }
        }

        // Check if the deadend should be added to the path
        if (foundNeighbours.Count == 0)
        {
            // Last added was the other deadend
            if (!currentLine.Contains(startPosition))
            {
                currentLine.Add(startPosition);
            }
            return currentLine;
        }
        else if (foundNeighbours.Count == 1)
        {
            // Retain endpath when end is encountered, or include path and retain deadend when not
            if (containsDeadend)
            {
                currentLine.Add(startPosition);
                currentLine.Add(foundNeighbours[0]);
                return currentLine;
            }

            // Continuous tiles are removed from their list as the walk passes them, so a later
            // step cannot return to them. Deadends stay in their list until DetermineClusters
            // strips them out.
            currentLine.Add(startPosition);
            continousLine.Remove(startPosition);
            return GetLine(foundNeighbours[0], currentLine, deadends, continousLine);
        }
        else if (foundNeighbours.Count == 2)
        {
            // Picking the neighbour with fewer connections favours the thinner path. With counts
            // of 1 and 3 the walk goes to the first neighbour, and a tie sends it to the second.
            int neigh1Count = GetNeighbourCount(foundNeighbours[0], currentLine, deadends, continousLine);
            int neigh2Count = GetNeighbourCount(foundNeighbours[1], currentLine, deadends, continousLine);

            Vector3Int closesNeighbour = neigh1Count < neigh2Count ? foundNeighbours[0] : foundNeighbours[1];

            currentLine.Add(startPosition);
            continousLine.Remove(startPosition);
            return GetLine(closesNeighbour, currentLine, deadends, continousLine);
        }
        else
        {
            return currentLine;
        }
    }

    /// <summary>
    /// Counts the orthogonal neighbours that are on the line or still in either working list, so
    /// the result is between 0 and 4.
    /// </summary>
    private int GetNeighbourCount(Vector3Int position, List<Vector3Int> line, List<Vector3Int> deadends, List<Vector3Int> continousLine)
    {
        List<Vector3Int> surroundingPositions = new List<Vector3Int> { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left };

        int foundNeighbours = 0;
        for (int i = 0; i < surroundingPositions.Count; i++)
        {
            Vector3Int newPosition = position + surroundingPositions[i];

            if (line.Contains(newPosition) || deadends.Contains(newPosition) || continousLine.Contains(newPosition))
            {
                foundNeighbours++;
            }
        }

        return foundNeighbours;
    }
}
