/*
 * Splits the map's outer-wall cells into contiguous regions and hands them out to subbiomes.
 * CreateChunks seeds a set number of random start cells and grows each one outward one step per
 * round; any cell reached is claimed by whichever region gets there first. It then runs two merge
 * passes that fuse a region with an adjacent one when the region holds a cell with no left or
 * right neighbour inside it. The nested Chunk class tracks these merges through a representative
 * pointer, so stale references resolve to the newest combined chunk. AssignBiomes takes the
 * resulting position sets and gives each one touching the outer border a subbiome that all the
 * areas it touches allow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class ChunkGenerator : MonoBehaviour
{
    public List<Tile> Tiles = new List<Tile>();
    public LevelGenerator Generator;
    [Space]
    public Tilemap tilemap;
    public Tile PlaceholderTile;

    public HashSet<HashSet<Vector3Int>> CreateChunks(GeneratedMap map)
    {
        Dictionary<Vector3Int, HashSet<Vector3Int>> basicChunks = CreateBasicChunks(map);
        List<Chunk> chunks = new List<Chunk>();
        foreach (Vector3Int mainPos in basicChunks.Keys)
        {
            chunks.Add(new Chunk(basicChunks[mainPos]));
        }
        // Two passes are run: a merged chunk can still hold cells with no horizontal partner
        // inside it, and the second pass lets those merge again using the chunks the first pass
        // produced.
        chunks = FilterChunks(map, chunks);
        chunks = FilterChunks(map, chunks);

        // The returned sets are the chunks' own Positions instances, not copies.
        return ConvertChunksToVectorList(chunks);
    }

    public void AssignBiomes(ref HashSet<HashSet<Vector3Int>> availableChunks, 
        out Dictionary<HashSet<Vector3Int>, TilemapSubbiome> assignedChunks,
        GeneratedMap map)
    {
        assignedChunks = new Dictionary<HashSet<Vector3Int>, TilemapSubbiome>();
        // Chunks are keyed by reference below, because HashSet<T> does not override equality, so
        // the same instances must be used throughout.
        HashSet<Vector3Int> outerPositions = map.GetOuterBorderPositions();
        HashSet<HashSet<Vector3Int>> chunksToRemove = new HashSet<HashSet<Vector3Int>>();
        Dictionary<HashSet<Vector3Int>, List<TilemapArea>> chunkAreas = new Dictionary<HashSet<Vector3Int>, List<TilemapArea>>();

        // Each outer position a chunk contains adds that position's area to the chunk's list, so
        // an area can appear more than once for one chunk.
        foreach (HashSet<Vector3Int> chunk in availableChunks)//gets all chunks with a outer position
        {
            foreach (Vector3Int position in outerPositions)
            {
                if (chunk.Contains(position))
                {
                    chunksToRemove.Add(chunk);
                    TilemapArea area = map.GetArea(position);
                    if(area == null)
                    {
                        Debug.Log("here - " + position);
                    }
                    if (chunkAreas.ContainsKey(chunk))
                    {
                        chunkAreas[chunk].Add(area);
                    }
                    else
                    {
                        chunkAreas.TryAdd(chunk, new List<TilemapArea>() { area });
                    }
                }
            }
        }

        // Every border chunk is taken out first and only re-added below when no subbiome fits, so
        // a failed chunk stays available for later assignment.
        foreach (HashSet<Vector3Int> chunk in chunksToRemove)//removes the chunk from the availableChunks because it has just been assigned a biome
        {
            availableChunks.Remove(chunk);
        }

        foreach (HashSet<Vector3Int> chunk in chunksToRemove)
        {
            List<TilemapArea> areas = chunkAreas[chunk];
            // The candidate subbiomes are the intersection of the neighbourInaccessibleBiomes
            // lists of every area the chunk touches.
            List<TilemapSubbiome> possibleBiomes = GetPossibleBiomes(areas);
            if (possibleBiomes.Count > 0)
            {
                int randomIndex = Random.Range(0, possibleBiomes.Count);
                TilemapSubbiome chosenBiome = possibleBiomes[randomIndex];
                assignedChunks.Add(chunk, chosenBiome);
            }
            else
            {
                availableChunks.Add(chunk);
            }
        }
    }

    private List<TilemapSubbiome> GetPossibleBiomes(List<TilemapArea> areas)
    {
        List<TilemapSubbiome> possibleBiomes = new List<TilemapSubbiome>();
        foreach (TilemapSubbiome neighbour in areas[0].Subbiome.neighbourInaccessibleBiomes)
        {
            bool foundMatch = true;
            for (int i = 1; i < areas.Count; i++)
            {
                if (!areas[i].Subbiome.neighbourInaccessibleBiomes.Contains(neighbour))
                {
                    foundMatch = false;
                    break;
                }
            }
            if (foundMatch)
            {
                possibleBiomes.Add(neighbour);
            }
        }
        return possibleBiomes;
    }

    private List<Chunk> FilterChunks(GeneratedMap map, List<Chunk> allChunks)
    {
        List<Chunk> filteredChunks = new List<Chunk>();

        for (int i = 0; i < allChunks.Count; i++)
        {
            Chunk chunk = allChunks[i];
            bool foundNeighbours = false;
            foreach (Vector3Int position in chunk.Positions)
            {
                if (!chunk.HasHorizontalNeighbour(position))
                {
                    if (map.IsDataPositionOnMap(position + Vector3Int.left))
                    {
                        foundNeighbours = true;
                        // The chunk owning the cell beside this one becomes a merge candidate. It
                        // cannot be this chunk, because this chunk has no horizontal neighbour
                        // here. A position that no chunk owns yields null, which AddWidthSolution
                        // ignores.
                        chunk.AddWidthSolution(GetChunk(position + Vector3Int.left, allChunks));
                    }
                    if (map.IsDataPositionOnMap(position + Vector3Int.right))
                    {
                        foundNeighbours = true;
                        chunk.AddWidthSolution(GetChunk(position + Vector3Int.right, allChunks));
                    }
                }
            }
            if (foundNeighbours)
            {
                filteredChunks.Add(chunk);
            }
        }
        // allChunks is passed along so that chunks that never merge can be carried over unchanged.
        return CreateAdvancedChunks(filteredChunks, allChunks);
    }

    /// <summary>
    /// Merges chunks that lack horizontal width with a neighbouring chunk, chunks with a single option first
    /// </summary>
    private List<Chunk> CreateAdvancedChunks(List<Chunk> chunksToSolve, List<Chunk> allChunks)
    {
        // Output list and record of handled chunks: originals, the neighbours they absorbed, and
        // the combined chunks.
        List<Chunk> filteredChunks = new List<Chunk>();
        List<Chunk> solvedChunks = new List<Chunk>();

        // First pass: chunks with at most one candidate are merged before the random choices, so
        // their only option is still free. Chunks with zero candidates are skipped by
        // SolveWidthChunk and stay unmerged.
        for (int i = 0; i < chunksToSolve.Count; i++)
        {
            Chunk chunk = chunksToSolve[i];
            // A chunk whose representative is already a solved combined chunk has been absorbed
            // and must not start another merge.
            if (!solvedChunks.Contains(chunk) && !solvedChunks.Contains(chunk.GetCurrentChunk()))
            {
                if(chunk.WidthSolutionChunks.Count <= 1)
                {
                    SolveWidthChunk(chunk, ref filteredChunks, ref solvedChunks);
                }
            }
        }
        foreach (Chunk chunk in solvedChunks)
        {
            chunksToSolve.Remove(chunk);
        }
        // Second pass: the remaining chunks with several candidates merge with a randomly chosen
        // one.
        for (int i = 0; i < chunksToSolve.Count; i++)
        {
            Chunk chunk = chunksToSolve[i];
            if (!solvedChunks.Contains(chunk) && !solvedChunks.Contains(chunk.GetCurrentChunk()))
            {
                SolveWidthChunk(chunk, ref filteredChunks, ref solvedChunks);
            }
        }
        // Any original chunk not involved in a merge is kept as is. Combined chunks are already in
        // the output, because SolveWidthChunk added them.
        foreach (Chunk chunk in allChunks)
        {
            if (!solvedChunks.Contains(chunk))
            {
                filteredChunks.Add(chunk);
            }
        }
        return filteredChunks;
    }

    /// <summary>
    /// Solves the width of the chunk by merging it with a random neighbour, if there is one option it just uses that one
    /// </summary>
    private void SolveWidthChunk(Chunk chunk, ref List<Chunk> returnChunks, ref List<Chunk> solvedChunks)
    {
        if (chunk.WidthSolutionChunks.Count == 0)
        {
            return;
        }

        Chunk neighbourChunk;
        if (chunk.WidthSolutionChunks.Count == 1)
        {
            // Candidates are resolved through GetCurrentChunk, so a neighbour that has already
            // merged is replaced by its newest combined chunk, and merges can chain.
            neighbourChunk = chunk.WidthSolutionChunks[0].GetCurrentChunk();
        }
        else
        {
            int randomIndex = Random.Range(0, chunk.WidthSolutionChunks.Count);
            neighbourChunk = chunk.WidthSolutionChunks[randomIndex].GetCurrentChunk();
        }

        // Both pieces are removed from the output before their union is added, so each cell ends
        // up in only one returned chunk.
        returnChunks.Remove(chunk.GetCurrentChunk());
        returnChunks.Remove(neighbourChunk);
        Chunk combinedChunk = new Chunk(chunk.GetCurrentChunk(), neighbourChunk);
        solvedChunks.AddRange(new List<Chunk>() { chunk, neighbourChunk, combinedChunk });

        returnChunks.Add(combinedChunk);
    }

    private Chunk GetChunk(Vector3Int position, List<Chunk> allChunks)
    {
        foreach (Chunk chunk in allChunks)
        {
            if (chunk.Positions.Contains(position))
            {
                return chunk;
            }
        }
        return null;
    }

    /// <returns>A dictionary containing all chunks, the keys are the starting poisitions of the chunk in the basic chunks</returns>
    private Dictionary<Vector3Int, HashSet<Vector3Int>> CreateBasicChunks(GeneratedMap map)
    {
        HashSet<Vector3Int> toUsePositions = new HashSet<Vector3Int>();
        foreach (Vector3Int position in map.GetAllDataPositions())
        {
            if (map.GetPositionDataViaDataPosition(position).IsValidOuterWall(true))
            {
                toUsePositions.Add(position);
            }
        }

        Dictionary<Vector3Int, HashSet<Vector3Int>> currentsPositions = new Dictionary<Vector3Int, HashSet<Vector3Int>>();
        Dictionary<Vector3Int, HashSet<Vector3Int>> surroundingPositions = new Dictionary<Vector3Int, HashSet<Vector3Int>>();
        
        // ChooseStartPositions also removes the chosen starts from toUsePositions, so the Remove
        // below finds nothing left to take.
        List<Vector3Int> startPositions = ChooseStartPositions(LevelGenerator.Instance.Map.MapBubble.IAChunkCount, toUsePositions);
        for (int i = 0; i < startPositions.Count; i++)
        {
            currentsPositions.Add(startPositions[i], new HashSet<Vector3Int>() { startPositions[i] });
            surroundingPositions.Add(startPositions[i], new HashSet<Vector3Int>() { startPositions[i] });
            toUsePositions.Remove(startPositions[i]);
        }
        // Growth is capped at 100 rounds and stops early once every usable cell is claimed. Cells
        // not connected to any start, or farther than 100 steps away, are left out of every chunk.
        for (int i = 0; i < 100; i++)
        {
            List<Vector3Int> keys = new(currentsPositions.Keys);
            for (int j = 0; j < keys.Count; j++)//adds the positions of the current positions to the surrounding positions
            {
                Vector3Int key = keys[j];
                foreach (Vector3Int position in currentsPositions[key])
                {
                    if (!surroundingPositions[key].Contains(position))
                    {
                        surroundingPositions[key].Add(position);
                    }
                }
            }
            // Each round moves every frontier one step. For example, a start at (0,0) with usable
            // cells (1,0) and (2,0) claims (1,0) in round one and (2,0) in round two.
            GetNextPositions(ref currentsPositions, ref toUsePositions);

            foreach (Vector3Int key in currentsPositions.Keys)//adds the positions of the new current positions to the surrounding positions
            {
                foreach (Vector3Int position in currentsPositions[key])
                {
                    if (!surroundingPositions[key].Contains(position))
                    {
                        surroundingPositions[key].Add(position);
                    }
                }
            }
            if (toUsePositions.Count == 0)
            {
                break;
            }
        }
        return surroundingPositions;
    }

    /// <summary>
    /// The dictionary passed in is the frontier map. Each key's frontier is replaced by the
    /// still-unclaimed 4-neighbours of its old frontier.
    /// </summary>
    private void GetNextPositions(ref Dictionary<Vector3Int, HashSet<Vector3Int>> surroundingPositions, ref HashSet<Vector3Int> allUseablePositions)
    {
        foreach (Vector3Int currentPositionKey in new List<Vector3Int>(surroundingPositions.Keys))
        {
            List<Vector3Int> allSurroundingPositions = new List<Vector3Int>(surroundingPositions[currentPositionKey]);
            surroundingPositions[currentPositionKey] = new HashSet<Vector3Int>();

            foreach (Vector3Int surroundingPoisition in allSurroundingPositions)
            {
                List<Vector3Int> directionToCheck = new List<Vector3Int>() { surroundingPoisition + Vector3Int.up, surroundingPoisition + Vector3Int.left,
                    surroundingPoisition + Vector3Int.right, surroundingPoisition + Vector3Int.down};//getting the next positions

                foreach (Vector3Int position in directionToCheck) 
                {
                    if (allUseablePositions.Contains(position) && !surroundingPositions[currentPositionKey].Contains(position))
                    {
                        surroundingPositions[currentPositionKey].Add(position);
                        // Removing the cell from the shared pool means keys processed later in the
                        // same round cannot claim it, so on ties dictionary key order decides the
                        // owner.
                        allUseablePositions.Remove(position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks random positions by index and removes each from the caller's set, so no position is
    /// chosen twice and the pool shrinks by the number of starts chosen.
    /// </summary>
    private List<Vector3Int> ChooseStartPositions(int numberOfStartPositions, HashSet<Vector3Int> availablePositions)
    {
        HashSet<Vector3Int> toReturn = new HashSet<Vector3Int>();
        for (int i = 0; i < numberOfStartPositions; i++)
        {
            int randomIndex = Random.Range(0, availablePositions.Count - 1);
            Vector3Int positionToChoose = availablePositions.ElementAt(randomIndex);
            toReturn.Add(positionToChoose);
            availablePositions.Remove(positionToChoose);
        }
        return new List<Vector3Int>(toReturn);
    }

    private HashSet<HashSet<Vector3Int>> ConvertChunksToVectorList(List<Chunk> chunks)
    {
        HashSet<HashSet<Vector3Int>> toReturn = new HashSet<HashSet<Vector3Int>>();
        foreach (Chunk chunk in chunks)
        {
            toReturn.Add(chunk.Positions);
        }
        return toReturn;
    }

    /// <summary>
    /// Can be compared to a world chunk but with less functionality
    /// </summary>
    private class Chunk
    {
        /// <summary>
        /// Points to the newest combined chunk containing this one, or to itself until it is
        /// merged.
        /// </summary>
        private Chunk RepresentativeChunk;
        /// <summary>
        /// The two chunks this one was built from; empty for chunks created directly from
        /// positions.
        /// </summary>
        private List<Chunk> ParentChunks = new List<Chunk>();
        public HashSet<Vector3Int> Positions = new HashSet<Vector3Int>();
        /// <summary>
        /// Chunks beside cells that lack a horizontal partner. Entries may have merged since being
        /// added, so callers resolve them through GetCurrentChunk.
        /// </summary>
        public List<Chunk> WidthSolutionChunks = new List<Chunk>();

        public Chunk(HashSet<Vector3Int> positions)
        {
            Positions = positions;
            RepresentativeChunk = this;
        }
        /// <summary>
        /// Creates a new chunk with the positions of both chunks, and adjusts its parents
        /// </summary>
        public Chunk(Chunk chunkA, Chunk chunkB)
        {
            ParentChunks = new List<Chunk>() { chunkA, chunkB };

            Positions = new HashSet<Vector3Int>(chunkA.Positions);
            Positions.UnionWith(chunkB.Positions);

            RepresentativeChunk = this;
            chunkA.RepresentativeChunk = this; 
            chunkB.RepresentativeChunk = this;

            // Repoints every ancestor, not only the two direct parents, so looking up any original
            // chunk leads straight to this one.
            AdjustParents(this);
        }
        public Chunk GetCurrentChunk()
        {
            return RepresentativeChunk;
        }
        /// <returns>True if this chunk contains either the left or the right position</returns>
        public bool HasHorizontalNeighbour(Vector3Int position)
        {
            return Positions.Contains(position + Vector3Int.left) || Positions.Contains(position + Vector3Int.right);
        }
        public void AddWidthSolution(Chunk chunk)
        {
            if (chunk == null || WidthSolutionChunks.Contains(chunk))
            {
                return;
            }
            WidthSolutionChunks.Add(chunk);
        }

        /// <summary>
        /// Adjust parent chunks and representativ chunk if needed
        /// </summary>
        private void AdjustParents(Chunk newRepresentativeChunk)
        {
            foreach (Chunk parent in ParentChunks)
            {
                parent.RepresentativeChunk = newRepresentativeChunk;
                // Recursion stops at chunks created from positions, since they have no parents.
                if(parent.ParentChunks.Count > 0)
                {
                    parent.AdjustParents(newRepresentativeChunk);
                }
            }
        }
    }
}
