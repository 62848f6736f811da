/*
 * Holds one chunk of map positions belonging to a subbiome. The constructor copies the given
 * position sets into lists. It then marks as edges every position that has at least one of its
 * eight surrounding cells outside the chunk.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilemapChunk
{
    public List<Vector3Int> AllChunkPositions;
    public List<Vector3Int> PlaceablePositions;
    public List<Vector3Int> EdgePositions = new List<Vector3Int>();
    public TilemapSubbiome Biome;

	public TilemapChunk(HashSet<Vector3Int> allPositions, HashSet<Vector3Int> placeablePositions, TilemapSubbiome biome)
    {
        AllChunkPositions = new List<Vector3Int>(allPositions);
        PlaceablePositions = new List<Vector3Int>(placeablePositions);
        Biome = biome;
        DetermineEdgePositions();
    }

    private void DetermineEdgePositions()
    {
        List<Vector3Int> offset = new List<Vector3Int>()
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

        // Each position is checked against all eight offsets and is added once, at its first
        // missing neighbour. For a 3x3 square of positions, the eight outer cells are edges and
        // only the centre is not. List.Contains makes the whole pass quadratic in chunk size.
        for (int i = 0; i < AllChunkPositions.Count; i++)
        {
            Vector3Int position = AllChunkPositions[i];
            foreach (var v in offset)
            {
                if (!AllChunkPositions.Contains(position + v))
                {
                    EdgePositions.Add(position);
                    break;
                }
            }
        }
    }
}
