using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound emitter of one map chunk. It is kept on the point of the chunk's edge nearest to the listener,
/// so the chunk's sound comes from the direction of the chunk.
/// </summary>
public class SoundSphere : MonoBehaviour
{
    public TilemapChunk Chunk { get; private set; }

    private List<Vector3> edgeWorldPositions = new List<Vector3>();

    public void AssignChunk(TilemapChunk chunk)
    {
        Chunk = chunk;

        edgeWorldPositions.Clear();
        foreach (Vector3Int edgePosition in chunk.EdgePositions)
        {
            edgeWorldPositions.Add(LevelGenerator.Instance.Map.DataPositionToWorldPosition(edgePosition));
        }
    }

    public void UpdatePosition(Vector3 listenerPosition)
    {
        if (edgeWorldPositions.Count == 0)
        {
            return;
        }

        Vector3 nearest = edgeWorldPositions[0];
        float nearestDistance = (nearest - listenerPosition).sqrMagnitude;
        for (int i = 1; i < edgeWorldPositions.Count; i++)
        {
            float distance = (edgeWorldPositions[i] - listenerPosition).sqrMagnitude;
            if (distance < nearestDistance)
            {
                nearest = edgeWorldPositions[i];
                nearestDistance = distance;
            }
        }

        transform.position = new Vector3(nearest.x, nearest.y, transform.position.z);
    }
}
