/*
 * Holds a labelled sequence of cutscene path points and draws lines between consecutive points in
 * the scene view, using GizmoColor.
 */
using UnityEngine;

[System.Serializable]
public class CutscenePathPoint
{
    public Transform Point;
    public float WaitTime;
}

public class CutscenePath : MonoBehaviour
{
    public string Label;
    public CutscenePathPoint[] PathPoints;
    public Color GizmoColor;
    public bool StartFromCurrentPosition;

    private void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor;
        // Starting at 1 pairs each point with the one before it, so fewer than two points draws
        // nothing.
        for (int i = 1; i < PathPoints.Length; i++)
        {
            if (PathPoints[i] != null && PathPoints[i - 1] != null)
            {
                Gizmos.DrawLine(PathPoints[i - 1].Point.position, PathPoints[i].Point.position);
            }
        }
    }
}
