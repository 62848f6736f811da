/*
 * Holds a named polyline of grid points and spaces prop positions along it, so that each prop plus
 * a set gap fits before the next one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TilemapPropGrid
{
    public Vector3Int Distance;
    public string GridName = "Grid";

    public List<Vector3Int> Path = new List<Vector3Int>();

    /// <summary>
    /// Path is assigned by reference, so the copy and the source share one list.
    /// </summary>
    public TilemapPropGrid(TilemapPropGrid grid)
    {
        GridName = grid.GridName;
        Path = grid.Path;
        Distance = grid.Distance;
    }

    public TilemapPropGrid()
    {
    }

    /// <summary>
    /// Walks each segment of Path in turn, stepping a fixed distance and rounding each point to a
    /// cell. For example, a segment (0,0) to (10,0) with prop width 2 and Distance.x 3 steps 5 and
    /// gives (0,0), (5,0), (10,0). A Path with fewer than two points returns an empty list.
    /// </summary>
    public List<Vector3Int> GetPropPositions(Vector3Int propSize, bool rotated = false)
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        for (int i = 0; i < Path.Count - 1; i++)
        {
            var nextPos = Path[i + 1];
            var currentPos = Path[i];
            var direction = Vector3.Normalize(nextPos - currentPos);
            float distance = Vector3.Distance(nextPos, currentPos);

            // Dividing by the direction's x share turns the spacing along x into a distance along
            // the segment; for axis-aligned segments the unused quotient is not read.
            float distanceBetweenXintersects =
                ((rotated ? propSize.y : propSize.x) + Distance.x) / Mathf.Abs(direction.x);
            float distanceBetweenYintersects =
                ((rotated ? propSize.x : propSize.y) + Distance.y) / Mathf.Abs(direction.y);
            float distancePerIteration = 0;
            if (direction.x != 0)
            {
                if (direction.y != 0)
                {
                    // On a diagonal the smaller step is used, so whichever axis spacing is reached
                    // first is the one kept.
                    distancePerIteration = Mathf.Min(distanceBetweenXintersects, distanceBetweenYintersects);
                }
                else
                {
                    distancePerIteration = distanceBetweenXintersects;
                }
            }
            else if (direction.y != 0)
            {
                distancePerIteration = distanceBetweenYintersects;
            }

            int maxSteps = Mathf.FloorToInt(distance / distancePerIteration);
            // Later segments start at step 1 because step 0 is the previous segment's end point,
            // which would otherwise be added twice.
            for (var iteration = (i == 0 ? 0 : 1); iteration <= maxSteps; iteration++)
            {
                var globalTestPos = currentPos + (iteration * distancePerIteration * direction);
                var localTestPos = new Vector3Int(Mathf.RoundToInt(globalTestPos.x),
                    Mathf.RoundToInt(globalTestPos.y), 0);
                positions.Add(localTestPos);
            }
        }

        return positions;
    }
}
