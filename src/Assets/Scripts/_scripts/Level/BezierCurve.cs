/*
 * Turns a list of integer grid points into the grid cells along a path through them, either as
 * straight segments or as cubic Bezier segments. Each segment is sampled 1001 times as t goes from
 * 0 to 1. Only x and y are interpolated, and samples are cut to integers by truncation toward
 * zero, so -0.5 becomes 0 rather than -1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BezierCurve : MonoBehaviour
{


    public List<Vector3Int> DrawStraightPath(List<Vector3Int> positions)
    {
        List<Vector3Int> PositionList = new List<Vector3Int>();
        for (int i = 0; i < positions.Count - 1; ++i)
        {
            for (float time = 0; time <= 1000; ++time)
            {
                var t = time / 1000;


                Vector3 lerp = LerpVectors(positions[i], positions[i + 1], t);
                Vector3Int position = new((int)lerp.x, (int)lerp.y);
                PositionList.Add(position);
            }
        }
        // Distinct keeps first-occurrence order, so the cell shared by consecutive segments
        // appears once; (0,0),(3,0) gives (0,0),(1,0),(2,0),(3,0). Fewer than two points give an
        // empty list.
        return PositionList.Distinct().ToList();
    }



    #region Cubic Bezier

    public List<Vector3Int> DrawCubicBezier(List<Vector3Int> positions)
    {
        // With two points, both neighbours equal the endpoints themselves, so the control points
        // collapse onto them and the curve is a straight line.
        if (positions.Count == 2)
        {
            return DrawCubicBezier(positions[0], positions[1], positions[0], positions[1]);
        }

        List<Vector3Int> PositionList = new List<Vector3Int>();
        for (int i = 0; i < positions.Count - 1; ++i)
        {
            // End segments use their own endpoint as the missing neighbour, which puts that
            // control point on the endpoint. With three points, i = 1 is already the last segment,
            // so i + 2 is never read out of range. Segments are not deduplicated against each
            // other, so a joining cell appears twice.
            if (i == 0) // The first point
            {
                PositionList.AddRange(DrawCubicBezier(positions[i], positions[i + 1], positions[i], positions[i + 2]));
                continue;
            }
            if (i == positions.Count - 2) // The last point
            {
                PositionList.AddRange(DrawCubicBezier(positions[i], positions[i + 1], positions[i - 1], positions[i + 1]));
                continue;
            }
            PositionList.AddRange(DrawCubicBezier(positions[i], positions[i + 1], positions[i - 1], positions[i + 2]));

        }
        return PositionList;
    }


    private List<Vector3Int> RemoveDuplicates(List<Vector3Int> positions)
    {
        List<int> duplicatedListIndexes = new List<int>();
        List<Vector3Int> processedPositions = new List<Vector3Int>(positions);
        for (int i = 0; i < positions.Count - 1; ++i)
        {
            if (positions[i] == positions[i + 1])
            {
                duplicatedListIndexes.Add(i);
            }
        }

        // Removing from the highest index down keeps the lower indices valid; each run of equal
        // neighbours keeps only its last entry, so [a,a,a,b] becomes [a,b].
        duplicatedListIndexes.Reverse();
        for (int i = 0; i < duplicatedListIndexes.Count; ++i)
        {
            processedPositions.RemoveAt(duplicatedListIndexes[i]);
        }

        return processedPositions;
    }



    private List<Vector3Int> DrawCubicBezier(Vector3 pointA, Vector3 pointB, Vector3 previousPoint, Vector3 nextPoint)
    {

        Vector3 point0 = pointA;
        // Control points lie a quarter of the neighbour offset beyond each endpoint: previous
        // (0,0) and A (4,0) give point1 (5,0); B (8,0) and next (12,0) give point2 (7,0).
        Vector3 point1 = pointA + ((pointA - previousPoint) / 4);
        Vector3 point2 = pointB + ((pointB - nextPoint) / 4);
        Vector3 point3 = pointB;

        List<Vector3Int> PositionList = new List<Vector3Int>();
        for (float time = 0; time <= 1000; ++time)
        {
            var t = time / 1000;

            Vector3 Q0 = LerpVectors(point0, point1, t);
            Vector3 Q1 = LerpVectors(point1, point2, t);
            Vector3 Q2 = LerpVectors(point2, point3, t);

            Vector3 R0 = LerpVectors(Q0, Q1, t);
            Vector3 R1 = LerpVectors(Q1, Q2, t);

            Vector3 lerp = LerpVectors(R0, R1, t);
            Vector3Int position = new((int)lerp.x, (int)lerp.y);
            if (!PositionList.Contains(position))
            {
                PositionList.Add(position);
            }
        }
        return PositionList;
    }

    #endregion
    private Vector3 LerpVectors(Vector3 v1, Vector3 v2, float t)
    {
        return new Vector3(Mathf.Lerp(v1.x, v2.x, t), Mathf.Lerp(v1.y, v2.y, t));
    }



}
