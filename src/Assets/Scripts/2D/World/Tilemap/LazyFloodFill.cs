/*
 * Grows two random tile blobs from the origin when DoFloodFill is ticked, painting TileToUse over
 * SecondTileToUse. Each blob is a breadth-first fill, and its chance of spreading to further
 * neighbours shrinks with every tile placed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class LazyFloodFill : MonoBehaviour
{
    public bool DoFloodFill;

    public Tilemap Map;

    public TileBase TileToUse;
    public TileBase SecondTileToUse;
    
    private void Update()
    {
        if (DoFloodFill)
        {
            // The flag is reset first, so each tick of the flag produces exactly one redraw.
            DoFloodFill = false;
            Map.ClearAllTiles();
            FloodFill(Map, Vector3Int.zero, SecondTileToUse);
            FloodFill(Map, Vector3Int.zero, TileToUse);
        }
    }

    private void FloodFill(Tilemap tilemap, Vector3Int startPosition, TileBase tile)
    {
        List<Vector3Int> visitedPositions = new List<Vector3Int>();
        Queue<Vector3Int> queue = new Queue<Vector3Int>();

        queue.Enqueue(startPosition);

        int counter = 0;
        
        float factor = 0.98f;
        // The chance is a percentage compared against a roll from 0 to 100. At tile k it equals
        // 200×0.98^(k-1), so the first 35 tiles always spread (tile 35 has about 100.6), and after
        // that spreading becomes ever less likely.
        float chance = 200;

        while (queue.Count != 0)
        {
            counter++;
            // The loop stops with at most 999 tiles placed.
            if (counter == 1000)
            {
                Debug.Log("emergency exit");
                return;
            }
            
            Vector3Int position = queue.Dequeue();
            visitedPositions.Add(position);
            tilemap.SetTile(position, tile);
            
            if (UnityEngine.Random.value * 100 <= chance)
            {
                GetUnvisitedNeighbours(position, visitedPositions).ForEach(pos => queue.Enqueue(pos));
            }

            chance *= factor;
        }
    }

    private List<Vector3Int> GetUnvisitedNeighbours(Vector3Int position,
        List<Vector3Int> visitedPositions)
    {
        List<Vector3Int> neighbours = new List<Vector3Int>();
        List<Vector3Int> removingNeighbours = new List<Vector3Int>();

        neighbours.AddRange(new[]
        {
            position + Vector3Int.up,
            position + Vector3Int.right,
            position + Vector3Int.down,
            position + Vector3Int.left
        });

        foreach (Vector3Int neighbour in neighbours)
        {
            if (visitedPositions.Contains(neighbour))
            {
                removingNeighbours.Add(neighbour);
            }
        }

        // Only positions already painted are dropped; a position still waiting in the queue can be
        // enqueued again.
        neighbours.RemoveAll(visitedPositions.Contains);

        return neighbours;
    }
}
