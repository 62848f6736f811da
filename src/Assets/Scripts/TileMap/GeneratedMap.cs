using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Contains all of the neccessary data to generate a tilemap level
/// Has no functions to generate prefabs within the level; only generates the hallway layout and all tiles
/// </summary>
public class GeneratedMap
{
    public static GeneratedMap Instance { get; private set; }
    public int Seed;
    public TilemapLevelBiome LevelBiome;
    public MapBubble MapBubble;
    public List<string[]> LayoutDetails;
    public bool IsStabilized;
    public bool HasGeneratedMonsters;

    public bool HasForcedHeights;

    //Dictionary of tilemap areas by their area position; each area is a collection of tiles in certain bounds
    public Dictionary<Vector3Int, TilemapArea> AreaPositions = new Dictionary<Vector3Int, TilemapArea>();
    public List<TilemapArea> AllAreas = new List<TilemapArea>();
    public List<TilemapCluster> AllClusters = new List<TilemapCluster>();
    public List<TilemapChunk> AllChunks = new List<TilemapChunk>();

    //Generation parameters
    public readonly int scale = 32; //scale of the level; lower numbers should generate quickly
    public int NumberOfAreas; // the number of tilemap areas that should be generated

    public int AreaSize; // the size of each area
    public TilemapArea EntryArea; //the entry of the map
    public TilemapArea ExitArea; //the exit of the map

    public Vector3Int EntryPosition;
    public Vector3Int ExitPosition;

    //A list of tilemap areas; when generating, we start from the entry and generate until we reach the exit.
    //If we simply keep a list of tilemap areas, we can reproduce paths much easier.
    public List<TilemapArea> MainPath = new List<TilemapArea>();
    public List<List<TilemapArea>> NonMainPathAreas = new List<List<TilemapArea>>();
    public List<List<Vector3Int>> PathPoints = new List<List<Vector3Int>>(); // A 'big' version of MainPath, used in prefab generation
    public List<string> PathDirections = new List<string>(); //Directions taken after each area
    public List<Vector3Int> WallFrontPositions;
    public List<Vector3Int> GrapplingHookPositions = new List<Vector3Int>();

    public GameObject PlayerBackground;

    //Noise parameters for terrain accents
    public Vector3 TerrainNoiseOffset;
    public float TerrainNoiseScale;
    public float TerrainNoiseCutoff;
    public Vector3 HeightNoiseOffset;
    public float HeightNoiseScale;
    public float HeightNoiseCutoff;

    //Tilemaps of the level
    public Tilemap GroundTilemap;
    public Tilemap GroundShadowTilemap;
    public Tilemap HeightTilemap;
    public Tilemap HeightTerrainTilemap;
    public Tilemap OuterWallMaskTilemap;
    public Tilemap OuterWallTilemap;
    public Tilemap OuterWallTerrainTilemap;
    public Tilemap OuterWallEdgecaseTilemap;
    public Tilemap HeightFenceTilemap;
    public Tilemap StairTilemap;
    public Tilemap Wall4Tilemap;
    public Tilemap Wall3Tilemap;
    public Tilemap Wall2Tilemap;
    public Tilemap Wall1Tilemap;

    public bool IsPremadeMap;
    public bool PlayerPositionDidNotMatchOnLoad;
    public GameObject PrefabParentGO;

    public List<Vector3Int> BehindWallPositions = new List<Vector3Int>();
    public List<List<Vector3Int>> NonheightEdgecaseClusters = new List<List<Vector3Int>>();

    private Vector3Int center;

    //Lists used for each interactable prefab type
    public List<Interactable> BasicInteractables = new List<Interactable>();
    public List<Interactable> ChestInteractables = new List<Interactable>();
    public List<Interactable> MonsterGroupInteractables = new List<Interactable>();
    public List<Interactable> SmallEventInteractables = new List<Interactable>();
    public List<Interactable> DialogueInteractables = new List<Interactable>();
    public List<Interactable> AetherSpringInteractables = new List<Interactable>();
    public List<Interactable> SecretRoomInteractables = new List<Interactable>();

    //Keep track of the amount of interactables, this can change depending on the number of areas in the level
    public int InteractableCount
    {
        get
        {
            // The merchant and shrine each count once when present. The saved TotalInteractables
            // is compared with this sum on load.
            return BasicInteractables.Count
                + ChestInteractables.Count
                + MonsterGroupInteractables.Count
                + SmallEventInteractables.Count
                + DialogueInteractables.Count
                + AetherSpringInteractables.Count
                + SecretRoomInteractables.Count
                + (MerchantInteractable != null ? 1 : 0)
                + (MonsterShrine != null ? 1 : 0);
        }
    }

    public Interactable MerchantInteractable;
    public Interactable MonsterShrine;

    /// <summary>
    /// The bubble section enum is used directly as the tier number.
    /// </summary>
    public int MapBubbleTier => (int)MapBubble.BubbleSection;

    /// <summary>
    /// Used for levels with pre-determined layouts; Constructor should not be used for these
    /// </summary>
    public GeneratedMap()
    {

    }
    /// <summary>
    /// Constructor for a new map with a random layout, in most cases this constructor should be used
    /// Tiles are still not placed yet, but the instance will be set and there will be enough data to generate
    /// a random tilemap level with some specified parameters (seed, areas, level biome etc)
    /// </summary>
    /// <param name="seed"></param>
    /// <param name="levelBiome"></param>
    /// <param name="mapBubble"></param>
    /// <param name="numberOfAreas"></param>
    /// <param name="isStabilized"></param>
    public GeneratedMap(int seed, TilemapLevelBiome levelBiome, MapBubble mapBubble, int numberOfAreas, bool isStabilized)
    {
        IsStabilized = isStabilized;
        LevelBiome = levelBiome;
        MapBubble = mapBubble;
        HasGeneratedMonsters = true;
        HasForcedHeights = true;

        Seed = seed;
        NumberOfAreas = numberOfAreas;
        // Random layouts always use an area size of 25. The layout methods can still override it.
        AreaSize = 25;
        // Starts with one empty inner list so that index 0 exists for path point collection.
        PathPoints = new List<List<Vector3Int>>() { new List<Vector3Int>() };
        WallFrontPositions = new List<Vector3Int>();
        // The tile scale is published to shaders as soon as a generated map is created.
        Shader.SetGlobalFloat(CustomShaderReferences.TileSize, scale);
    }

    public void AssignTilemaps(Tilemap ground, Tilemap groundShadow, Tilemap height, Tilemap heightTerrain,
        Tilemap outerWallMask, Tilemap outerWall, Tilemap outerWallTerrain, Tilemap outerWallEdgecase, Tilemap heightFenceTilemap, Tilemap stairTilemap, Tilemap Wall1, Tilemap Wall2, Tilemap Wall3, Tilemap Wall4)
    {
        GroundTilemap = ground;
        GroundShadowTilemap = groundShadow;
        HeightTilemap = height;
        HeightTerrainTilemap = heightTerrain;
        OuterWallEdgecaseTilemap = outerWallEdgecase;
        HeightFenceTilemap = heightFenceTilemap;
        OuterWallMaskTilemap = outerWallMask;

        OuterWallTilemap = outerWall;
        OuterWallTerrainTilemap = outerWallTerrain;
        StairTilemap = stairTilemap;

        Wall1Tilemap = Wall1;
        Wall2Tilemap = Wall2;
        Wall3Tilemap = Wall3;
        Wall4Tilemap = Wall4;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect PathPoints.
    /// </summary>
    public List<List<Vector3Int>> GetPathPositions()
    {
        return PathPoints;
    }

    /// <summary>
    /// Alternative layout, where we generate path from entry -> MIDDLE -> exit
    /// </summary>
    public void GenerateAlternativeLayout(int numberOfAreas, int areaSize, TilemapSubbiome defaultBiome)
    {
        NumberOfAreas = numberOfAreas;
        this.AreaSize = areaSize;
        MainPath.Clear();
        AllAreas.Clear();

        center = new Vector3Int(0, 0);

        //The center is a special path that connects the end and exit
        TilemapArea entryPath = new TilemapArea(this, "P", center); //The beginning path/connecting piece
        // The middle piece is linked to the entry piece but not registered in AreaPositions here.
        AreaPositions.Add(entryPath.position, entryPath);

        //Random chance that entry is above path piece, or to the right
        Vector3Int middleOffset = Random.value < 0.5f ? Vector3Int.up : Vector3Int.right;
        TilemapArea middlePath = new TilemapArea(this, "P", middleOffset); //The beginning path/connecting piece
        entryPath.AddNeighbor(middlePath, middleOffset.x > 0 ? "E" : "N"); //First neighbor

        AllAreas.Add(entryPath);
        AllAreas.Add(middlePath);

        TilemapArea longestBranchArea = Random.value < 0.5f ? entryPath : middlePath; //Choose the longest branch 50/50

        //Add loops and branches to decide what type of route to take
        if (Random.value < 0.5f)
        {
            Add2Loop(entryPath, middlePath);
        }
        else
        {
            AddBranch(2, 1, longestBranchArea, -1);
        }

        int totalPathsToGenerate = 5;

        // Random.value can be anything from 0 to 1 inclusive, so this yields 1 to 4. The middle
        // walk gets the rest of the 5. For example, value 0.9 gives 1+RoundToInt(2.7) = 4, leaving
        // 1 middle area.
        int numberOfEntryPathAreas = 1 + Mathf.RoundToInt(Random.value * 3); //Generate at least one path, but no more than 3 for the first
        int numberOfMiddlePathAreas = totalPathsToGenerate - numberOfEntryPathAreas;
        List<TilemapArea> bottomAreas = new List<TilemapArea>();

        //The first path area from entry
        TilemapArea currentArea = entryPath;
        for (int i = 1; i <= numberOfEntryPathAreas; i++)
        {
            List<string> openDirections = currentArea.GetOpenDirections();
            if (openDirections.Count == 0)
            {
                Debug.Log("ERROR");
                return;
            }
            string direction = openDirections[Random.Range(0, openDirections.Count)];
            TilemapArea newArea = new TilemapArea(this, "P", TilemapArea.AddDirectionToVector(currentArea.position, direction));

            currentArea.AddNeighbor(newArea, direction);
            AreaPositions.Add(TilemapArea.AddDirectionToVector(currentArea.position, direction), newArea);
            currentArea = newArea;
            AllAreas.Add(newArea);
            if (i == numberOfEntryPathAreas)
            {
                bottomAreas.Add(currentArea);
            }


        }

        LevelGenerator.Instance.StabilizeGeneration(0);

        //The second path area from the middle
        //Generate the end middle bit of the path
        currentArea = middlePath;
        for (int i = 1; i <= numberOfMiddlePathAreas; i++)
        {
            List<string> openDirections = currentArea.GetOpenDirections();
            if (openDirections.Count == 0)
            {
                Debug.Log("ERROR");
                return;
            }
            string direction = openDirections[(int)(Random.value * openDirections.Count)]; //Open directions

            TilemapArea newArea = new TilemapArea(this, "P", TilemapArea.AddDirectionToVector(currentArea.position, direction));


            currentArea.AddNeighbor(newArea, direction);

            // TryAdd keeps whichever area was registered first at a position. The entry walk above
            // uses Add, which throws if the key already exists.
            AreaPositions.TryAdd(TilemapArea.AddDirectionToVector(currentArea.position, direction), newArea);
            currentArea = newArea;
            AllAreas.Add(newArea);
            // The middle walk always has at least one area, so the clamp leaves the count
            // unchanged and this is true only on the last step.
            if (i == Mathf.Clamp(numberOfMiddlePathAreas, 1, numberOfMiddlePathAreas))
            {
                bottomAreas.Add(currentArea);
            }
        }

        LevelGenerator.Instance.StabilizeGeneration(1);

        //For now, pick the first bottom area as the starting point
        int indexStart = 0;
        // bottomAreas holds the end of the entry walk and then the end of the middle walk. The
        // first becomes the entry "A" and the other the exit "X".
        TilemapArea bottomStart = bottomAreas[indexStart];
        bottomStart.content = "A";
        bottomStart.DistanceToEntry = 0;
        EntryArea = bottomStart;
        MainPath.Add(bottomStart);
        bottomAreas.Remove(bottomStart);
        TilemapArea bottomEnd = bottomAreas[0];
        bottomEnd.content = "X";
        ExitArea = bottomEnd;


        // Either one branch of length 2 or two branches of length 1, so two branch areas are added
        // either way.
        int numberOfEntryBranches = Random.value < 0.5f ? 1 : 2; //How many branches from Entry + Middle Part
        int numberOfMiddleBranches = numberOfEntryBranches == 1 ? 2 : 1; //How many branches from Middle Part + Bottom Part

        
        for (int i = 0; i < numberOfEntryBranches; i++)
        {
            // Only path pieces with a free side can take a branch.
            List<TilemapArea> possibleAreas = AllAreas.FindAll(x => x.content == "P" && x.GetOpenDirections().Count > 0);
            int randomNumber = Random.Range(0, possibleAreas.Count);
            
            AddBranch(numberOfMiddleBranches, 1, possibleAreas[randomNumber], -1); //add a random branch onto Main Path
        }


        TilemapArea len = bottomStart;
        TilemapArea last = null;

        // The seven connected areas are the entry piece, the middle piece and the five walked
        // areas. Starting from the entry area, six steps reach the exit. Each step takes a "P"
        // neighbour other than the one just left, or the "X" neighbour if there is none. Branch
        // and loop areas are never followed because of the content filter.
        for (int i = 0; i < 6; i++)
        {
            TilemapArea neighbor = len.neighbors.Find(x => x.content == "P" && x != last);

            if (neighbor == null)
            {
                neighbor = len.neighbors.Find(x => x.content == "X" && x != last);
            }

            PathDirections.Add(GetDirection(len, neighbor));
            neighbor.DistanceToEntry = i + 1;
            MainPath.Add(neighbor);
            last = len;
            
            len = neighbor;
        }

        // The "O" area at the origin is never added to AllAreas or AreaPositions. It serves as the
        // default area for positions without one.
        outerWallArea = new TilemapArea(this, "O", Vector3Int.zero); // Used to easily check if positions are inaccessible
        outerWallArea.Subbiome = defaultBiome;


        AssignDistanceToEntry();
    }

    /// <summary>
    /// Within each branch list, areas are handled in order, and only "P" neighbours, then "B"
    /// neighbours, count. A "B" neighbour supplies a correct value only if it was assigned earlier.
    /// Areas next only to "A", "X" or "L" keep their existing distance.
    /// </summary>
    private void AssignDistanceToEntry()
    {
        for (int i = 0; i < NonMainPathAreas.Count; i++)
        {
            List<TilemapArea> nonMainPath = NonMainPathAreas[i];
            for (int j = 0; j < nonMainPath.Count; j++)
            {
                TilemapArea area = nonMainPath[j];
                //if part of this branch, assign based on main path
                List<TilemapArea> NeighborWithAssignedDistanceToEntry = area.neighbors.Where(x => x.content == "P").ToList();
                if (NeighborWithAssignedDistanceToEntry.Count > 0)
                {
                    area.DistanceToEntry = NeighborWithAssignedDistanceToEntry[0].DistanceToEntry + 1;
                    continue;
                }
                else //check for branch positions
                {
                    NeighborWithAssignedDistanceToEntry = area.neighbors.Where(x => x.content == "B").ToList();
                    if (NeighborWithAssignedDistanceToEntry.Count > 0)
                    {
                        area.DistanceToEntry = NeighborWithAssignedDistanceToEntry[0].DistanceToEntry + 1;
                    }
                }


            }
        }
    }

    public TilemapArea outerWallArea;

    /// <summary>
    /// Basic hallway layout generation
    /// If we only generate +, -, and an L-shape in our layout, then we can easily generate the path from entry to exit
    /// The final generated map path state should look like all of the areas are connected; these other generation methods are used to connect areas to create loops, dead ends, etc.
    /// </summary>
    public void GenerateBasicLayout(int numberOfAreas, int areaSize, TilemapSubbiome inaccessibleDefaultBiome)
    {
        // The numberOfAreas argument is replaced by MapBubble.PathLength, and the NumberOfAreas
        // field is left unchanged. PathLength must be at least 2 so that an "X" exists for the
        // door step below.
        numberOfAreas = MapBubble.PathLength;
        this.AreaSize = areaSize;
        MainPath.Clear();
        // Only MainPath and AllAreas are cleared. AreaPositions, PathDirections and
        // NonMainPathAreas keep their contents, so a second layout on the same instance would hit
        // Add with the existing center key and throw.
        AllAreas.Clear();

        center = new Vector3Int(0, 0);
        EntryArea = new TilemapArea(this, "A", center);
        EntryArea.DistanceToEntry = 0;

        AllAreas.Add(EntryArea);
        AreaPositions.Add(EntryArea.position, EntryArea);

       
        MainPath.Add(EntryArea);
        // For PathLength 5 this builds A, P, P, P, X with distances 0 to 4. The portal "X2" then
        // makes six MainPath entries, and PathDirections gets one entry per step including the
        // door.
        for (int i = 1; i < numberOfAreas; i++)
        {
            TilemapArea previousArea = MainPath[MainPath.Count - 1];
            List<string> openDirections = previousArea.GetOpenDirections();
            if (openDirections.Count == 0)
            {
                //if this happens, generation failed
                Debug.Log("ERROR");
                return;
            }
            //which direction from latest area did we go in?
            string direction = openDirections[(int)(Random.value * openDirections.Count)];
            PathDirections.Add(direction);

            //path piece, unless we're at the exit
            string type = i < numberOfAreas - 1 ? "P" : "X";

            //The new tilemap position
            TilemapArea newArea = new TilemapArea(this, type, TilemapArea.AddDirectionToVector(previousArea.position, direction));
            newArea.DistanceToEntry = i;
            
            if (newArea.content == "X")
            {
                ExitArea = newArea;
            }
            //Add the neighbor connection between each, delete open connections
            previousArea.AddNeighbor(newArea, direction);

            AreaPositions.Add(TilemapArea.AddDirectionToVector(previousArea.position, direction), newArea);

            AllAreas.Add(newArea);
            MainPath.Add(newArea);
        }


        //The Exit is a small area, find the direction that it should be placed in
        TilemapArea exitArea = ExitArea;
        List<string> exitopenDirections = exitArea.GetOpenDirections();
        if (exitopenDirections.Count == 0)
        {
            //if this happens, generation failed
            Debug.Log("ERROR");
            return;
        }
        string direction2 = exitopenDirections[(int)(Random.value * exitopenDirections.Count)];
        PathDirections.Add(direction2);
        TilemapArea doorTilemapArea = new TilemapArea(this, "X2", TilemapArea.AddDirectionToVector(exitArea.position, direction2));
        doorTilemapArea.AddAreaPurpose(TilemapArea.TilemapAreaPurpose.Portal);
        // The portal shares the exit's distance rather than adding one.
        doorTilemapArea.DistanceToEntry = ExitArea.DistanceToEntry;
        exitArea.AddNeighbor(doorTilemapArea, direction2);
        
        AreaPositions.Add(TilemapArea.AddDirectionToVector(exitArea.position, direction2), doorTilemapArea);
        AllAreas.Add(doorTilemapArea);
        MainPath.Add(doorTilemapArea);
        outerWallArea = new TilemapArea(this, "O", Vector3Int.zero); // Used to easily check if positions are inaccessible
        outerWallArea.Subbiome = inaccessibleDefaultBiome;
    }
    /// <summary>
    /// This method is useful if we have a basic layout that we don't want adjusted
    /// Used for hardcoded first dungeon levels
    /// </summary>
    public void InitiateAdditionalLayoutGeneration()
    {
        LayoutDetails = MapBubble.GetAdditionalAreas();
        for (int i = 0; i < LayoutDetails.Count; i++)
        {
            string[] stringArray = LayoutDetails[i];
            // The first string of each row names the step, and unknown names are ignored. Steps
            // run in row order, so each one sees the areas added by earlier rows.
            switch (stringArray[0])
            {
                case "Branch":
                    // The second string is the branch length. int.Parse throws if it is not a
                    // number.
                    AddBranch(int.Parse(stringArray[1]));
                    break;
                case "InnerLoop":
                    AddInnerLoop();
                    break;
                case "OuterLoop":
                    AddOuterLoop();
                    break;
            }
        }
    }
    /// <summary>
    /// The first data stored for a position is kept, and a duplicate returns false.
    /// </summary>
    public bool AddPositionData(Vector3Int position, PositionData positionData)
    {
        return AllPositionData.TryAdd(position, positionData);
    }
    /// <summary>
    /// Add a 2 loop (2x1 shape) branching off the main path somewhere.
    /// Keep in mind that this can break the main soft level, and the first loop generated will have this issue assuming we don't do a Middle bit
    /// </summary>
    public void Add2Loop(TilemapArea startArea, TilemapArea endArea)
    {

        // startArea and endArea are expected to be orthogonal neighbours. The two "L" areas sit
        // beside them on the side that is free in AreaPositions. For example, start (0,0) and end
        // (1,0) going up give (0,1) and (1,1), at distances start+1 and start+2.
        Vector3Int offset = endArea.position - startArea.position;

        Vector3Int middleDirection;
        if (offset.x != 0) //top bottom loop
        {
            bool emptyUp = !AreaPositions.Keys.Contains(startArea.position + Vector3Int.up) && !AreaPositions.Keys.Contains(endArea.position + Vector3Int.up);
            bool emptyDown = !AreaPositions.Keys.Contains(startArea.position + Vector3Int.down) && !AreaPositions.Keys.Contains(endArea.position + Vector3Int.down);

            if (emptyUp)
            {
                if (emptyDown)
                {
                    middleDirection = Random.value < 0.5f ? Vector3Int.up : Vector3Int.down; //50/50 choose direction
                }
                else
                {
                    middleDirection = Vector3Int.up;
                }
            }
            else if (emptyDown)
            {
                middleDirection = Vector3Int.down;
            }
            else
            {
                // When neither side is free nothing is added and the map keeps its previous
                // layout.
                Debug.LogError("Issue generating loop due to no possible directions");
                return;
            }

        }
        else //shift to the right/left
        {
            bool emptyLeft = !AreaPositions.Keys.Contains(startArea.position + Vector3Int.left) && !AreaPositions.Keys.Contains(endArea.position + Vector3Int.left);
            bool emptyRight = !AreaPositions.Keys.Contains(startArea.position + Vector3Int.right) && !AreaPositions.Keys.Contains(endArea.position + Vector3Int.right);

            if (emptyLeft)
            {
                if (emptyRight)
                {
                    middleDirection = Random.value < 0.5f ? Vector3Int.left : Vector3Int.right; //50/50 choose direction
                }
                else
                {
                    middleDirection = Vector3Int.left;
                }
            }
            else if (emptyRight)
            {
                middleDirection = Vector3Int.right;
            }
            else
            {
                Debug.LogError("Issue generating loop due to no possible directions");
                return;
            }
            
        }

        offset += middleDirection;


        TilemapArea area1 = new TilemapArea(this, "L", startArea.position + middleDirection);
        area1.DistanceToEntry = startArea.DistanceToEntry + 1;
        area1.AddNeighbor(startArea, GetDirection(area1, startArea), false);
        //Add data
        AreaPositions.Add(area1.position, area1);
        AllAreas.Add(area1);

        TilemapArea area2 = new TilemapArea(this, "L", startArea.position + offset);
        area2.DistanceToEntry = startArea.DistanceToEntry + 2;
        area2.AddNeighbor(area1, GetDirection(area2, area1), false);
        area2.AddNeighbor(endArea, GetDirection(area2, endArea), false);
        //Add data
        AreaPositions.Add(area2.position, area2);
        AllAreas.Add(area2);
        NonMainPathAreas.Add(new List<TilemapArea>() { area1, area2 });
    }
    /// <summary>
    /// Add an outer loop (2x3 shape)
    /// If we avoid creating certain loops, we can ensure a valid path through the level; but a large branch will work as well
    /// </summary>
    public void AddOuterLoop()
    {
        //get all areas, including the first one; we want to delete even from the exit
        List<TilemapArea> allOpenAreas = GetAllExtendableAreas(false);

        //This method uses dictionaries, where the key/value pair is the open spot in the 'L' shape

        Dictionary<TilemapArea, List<string>> possibleLoopAreas = new Dictionary<TilemapArea, List<string>>(); //Filter to only valid loop areas
        List<TilemapArea> loopArea = new List<TilemapArea>();


        for (int i = 0; i < allOpenAreas.Count; i++)
        {
            TilemapArea area = allOpenAreas[i];
            List<List<string>> loops;
            if (IsLoopPossible(area, out loops))
            {
                foreach (List<string> loop in loops)
                {
                    if (possibleLoopAreas.ContainsKey(area))
                    {
                        // The first loop found for an area is stored, and each later one replaces
                        // it with a 50% chance. With three candidate loops the picks come out 1/4,
                        // 1/4 and 1/2.
                        if (Random.value < 0.5f)
                        {
                            possibleLoopAreas[area] = loop;
                        }
                    }
                    else
                    {
                        possibleLoopAreas.Add(area, loop);
                    }
                }
            }
        }


        if(possibleLoopAreas.Keys.Count > 0)
        {

            List<TilemapArea> possibleAreas = new List<TilemapArea>(possibleLoopAreas.Keys);
            possibleAreas.Remove(ExitArea); //do not build outer loop from exit
            TilemapArea areaStart = possibleAreas[Random.Range(0, possibleAreas.Count)];
            List<string> openDirections = possibleLoopAreas[areaStart];

            loopArea.Add(areaStart);
            for (int i = 0; i < openDirections.Count; i++)
            {


                // Each entry is an offset from areaStart, such as "N","NE","E". Each new area is
                // linked from the one placed before it, and the last is also linked from
                // areaStart, closing a 2x2 ring. From (0,0) this gives (0,1), (1,1) and (1,0). All
                // three get areaStart's distance + 1.
                TilemapArea area = new TilemapArea(this, "L", TilemapArea.AddDirectionToVector(areaStart.position, openDirections[i]));
                area.DistanceToEntry = areaStart.DistanceToEntry + 1;
                AddNeighbors(loopArea[loopArea.Count - 1], area, GetDirection(loopArea[loopArea.Count - 1], area));

                //when we reach a connecting point, we should add a neighbor from our start
                if (i == openDirections.Count - 1)
                {
                    AddNeighbors(areaStart, area, openDirections[openDirections.Count - 1]);
                }

                loopArea.Add(area);
            }


            // areaStart is dropped if it is on the main path, so only the new loop areas count as
            // a side branch.
            List<TilemapArea> branches = loopArea.Where(x => !MainPath.Contains(x)).ToList();
            NonMainPathAreas.Add(branches);
        }
        else
        {
            Debug.Log("Can't generate loop; generating 2-loop");
            // The fallback reads MainPath[1..3], so the main path must hold at least 3 areas, or 4
            // when PathLength > 3.
            if (MapBubble.PathLength > 3)
            {
                Add2Loop(MainPath[2], MainPath[3]); //Generate a 2-loop with the main path around the exit (if a level has more than 3 areas)
            }
            else
            {
                Add2Loop(MainPath[1], MainPath[2]); //Generate a 2-loop more towards the start (for super small levels)
            }
        }

        //We need to recheck all areas after a loop generation
        //any positions that were added through this method need to be added to other dictionaries
        foreach(TilemapArea area in loopArea)
        {
            // loopArea is only filled in the outer-loop case, and Add2Loop registers its own
            // areas. Here the new "L" areas enter AllAreas and AreaPositions, and areaStart is
            // skipped because it is already present.
            if (!AllAreas.Contains(area)) //area is a duplicate
            {
                AllAreas.Add(area);
                AreaPositions.Add(area.position, area);
            }
        }
    }
    /// <summary>
    /// Add an inner loop (1x1 hole in the map - think of Zelda dungeon inner wall loops)
    /// If we avoid creating certain loops, we can ensure a valid path through the level.
    /// </summary>
    public void AddInnerLoop()
    {
        List<TilemapArea> allOpenAreas = GetAllExtendableAreas(true); //Include exit in inner loop (issue- access to exit through inner loop?)
        // The break below stops the whole search at the first candidate whose neighbour is not
        // found. A successful link returns, so at most one inner loop is added per call.
        for (int i = 0; i < allOpenAreas.Count - 1; i++)// dont' check the last area; there's a small chance to generate an outer wall loop, which is bad
        {
            TilemapArea area = allOpenAreas[i];
            string openDirection;
            //Generate loops along edge cases
            if (IsInnerLoopPossible(area, out openDirection))
            {
                //not checking if the direction is inside the map...
                TilemapArea neighborArea = null;
                foreach(TilemapArea newArea in AllAreas)
                {
                    if(newArea.position == TilemapArea.AddDirectionToVector(area.position, openDirection))
                    {
                        neighborArea = newArea;
                        break;
                    }
                }

                if(neighborArea == null)
                {
                    break;
                }
                area.AddNeighbor(neighborArea, openDirection, false);
                return;
            }
        }
    }

    /// <summary>
    /// Basic function that adds a line of length 'length' from an existing branch, or from a spot on the main path
    /// This would be useful for adding a chest at the end of a branch
    /// </summary>
    /// <param name="length"></param>
    public void AddBranch(int length, int currentLength = 1, TilemapArea areaToExtend = null, int nonMainPathAreaIndex = -1)
    {
        //A branch should start with a direction
        if(areaToExtend == null)
        {
            List<TilemapArea> possibleAreas = GetAllExtendableAreas(true,1);
            // Rounding value*(count-1) gives the two end indices half the weight of the others.
            // With 3 candidates the chances are 1/4, 1/2 and 1/4.
            int index = Mathf.RoundToInt(Random.value * (possibleAreas.Count - 1));
            areaToExtend = possibleAreas[index];

            //Need to update the index
            NonMainPathAreas.Add( new List<TilemapArea>());
            nonMainPathAreaIndex = NonMainPathAreas.Count - 1;
        }

        // An area was passed without a list index, so a fresh branch list is opened for it.
        if(nonMainPathAreaIndex == -1)
        {
            NonMainPathAreas.Add(new List<TilemapArea>());
            nonMainPathAreaIndex = NonMainPathAreas.Count - 1;
        }
        
        List<string> openDirections = areaToExtend.GetOpenDirections();
        
        // areaToExtend must have at least one open direction. Random.Range(0, 0) returns 0, and
        // indexing an empty list throws.
        string direction = openDirections[Random.Range(0, openDirections.Count)];
        Vector3Int newPosition = TilemapArea.AddDirectionToVector(areaToExtend.position, direction);

        TilemapArea newArea = new TilemapArea(this, "B", newPosition);
        // The distance grows by currentLength at each step, not by one. For a branch of length 3
        // from an area at distance d, the areas get d+1, d+3 and d+6.
        newArea.DistanceToEntry = areaToExtend.DistanceToEntry + currentLength;
        
        AddNeighbors(areaToExtend, newArea, direction);

        AllAreas.Add(newArea);
        NonMainPathAreas[nonMainPathAreaIndex].Add(newArea);
        AreaPositions.Add(newArea.position, newArea);

        //Repeat
        if (currentLength++ < length)
        {

            //can't add a branch if it's too close to another branch - we get an error
            if(newArea.GetOpenDirections().Count == 0)
            {
                // The new area has no free side, so the rest of the branch is started from a
                // randomly chosen extendable area in a new NonMainPathAreas list. A length of 0 or
                // less still places one area, because placement happens before the length test.
                // For example, length 3 dead-ending at the first area calls AddBranch(0), which
                // places one area.
                AddBranch(length - currentLength-1);
            }
            else
            {
                // currentLength was already raised by the comparison above, so the call receives
                // the next step number, and the postfix ++ here only touches the local copy. A
                // branch of length n places exactly n areas unless it dead-ends.
                AddBranch(length, currentLength: currentLength++, newArea, nonMainPathAreaIndex);
            }
        }
    }



    #region Valid Area Generation

    /// <summary>
    /// Inner loops can sometimes break the game due to overlap and weirdness
    /// So we ensure we come out with a valid map by doing some checks to ensure a generation we can handle
    /// 
    /// We're trying to find 3 open positions of this pattern: '.' = "unlimited types", # = "only P/S/L types here"
    /// 
    /// #
    /// #.
    /// ##
    /// 
    /// </summary>
    private bool IsInnerLoopPossible(TilemapArea area, out string direction)
    {
        List<string> blockedDirections = area.GetBlockedDirections();
        List<string> possibleDirections = new List<string>();
        if (blockedDirections.Count == 0)
        {
            direction = null;
            return false; //no loop generation possible, no directions not connected to others
        }
        foreach (string blockedDirection in blockedDirections) //If the inner loop overlaps with either the exit or entry, we can't create the level, so do not return true for this type
        {
            Vector3Int newPosition = TilemapArea.AddDirectionToVector(area.position, blockedDirection);
            // A single blocked direction leading to the entry or exit rejects the whole area, not
            // just that direction.
            if (EntryArea.position == newPosition || ExitArea.position == newPosition)
            {
                direction = null;
                return false; //loop can't generate along the entry
            }

            possibleDirections.Add(blockedDirection);
        }

        if (possibleDirections.Count == 0)
        {
            direction = null;
            return false; //no possible positions where we can generate the loop
        }

        direction = possibleDirections[Random.Range(0, possibleDirections.Count)];
        return true;
    }

    /// <summary>
    /// Draws path tiles through every path area, from its center towards each connecting area
    /// </summary>
    public void GeneratePaths(TileBase pathtile)
    {
        for (int i = 0; i < AllAreas.Count; i++)
        {
            TilemapArea area = AllAreas[i];
            if (area.content == "P")
            {
                Vector3Int size = area.upperRightCorner - area.lowerLeftCorner;
                // Integer division truncates, so corners (0,0) and (24,24) give the center
                // (12,12).
                Vector3Int areaCenter = area.lowerLeftCorner + size / 2;
                GroundTilemap.SetTile(areaCenter, pathtile);
                foreach (string direction in area.connectingPathAreas)
                {
                    List<Vector3Int> pathPositions = new List<Vector3Int>();
                    if (direction == "N")
                    {
                        pathPositions = new List<Vector3Int>(area.TilePositions.Where(x => x.x == areaCenter.x && x.y > areaCenter.y));
                    }
                    else if (direction == "E")
                    {
                        pathPositions = new List<Vector3Int>(area.TilePositions.Where(x => x.x > areaCenter.x && x.y == areaCenter.y));
                    }
                    else if (direction == "S")
                    {
                        pathPositions = new List<Vector3Int>(area.TilePositions.Where(x => x.x == areaCenter.x && x.y < areaCenter.y));
                    }
                    else if (direction == "W")
                    {
                        pathPositions = new List<Vector3Int>(area.TilePositions.Where(x => x.x < areaCenter.x && x.y == areaCenter.y));
                    }

                    for (int j = 0; j < pathPositions.Count; j++)
                    {
                        GroundTilemap.SetTile(pathPositions[j], pathtile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns all directions around an area position that are not taken by another area
    /// </summary>
    public List<string> GetOpenDirections(Vector3Int position, bool includeDiagonals = false)
    {
        List<string> openDirections = new List<string>() { "N", "S", "E", "W" };
        if (includeDiagonals)
        {
            openDirections.AddRange(new string[] { "NE", "NW", "SE", "SW" });
        }

        // Only areas in AllAreas count as taken, and AreaPositions is not consulted. Diagonal
        // names rely on AddDirectionToVector accepting them.
        foreach (TilemapArea area in AllAreas)
        {
            List<string> takenDirections = new List<string>();
            foreach (string direction in openDirections)
            {
                if (area.position == TilemapArea.AddDirectionToVector(position, direction))
                {
                    takenDirections.Add(direction);
                }
            }
            foreach (string direction in takenDirections)
            {
                openDirections.Remove(direction);
            }
        }
        return openDirections;
    }

    /// <summary>
    /// Returns the direction from one area to another
    /// </summary>
    public string GetDirection(TilemapArea areaToStart, TilemapArea areaToEnd)
    {
        // The x axis is tested first, so for a diagonal offset this returns "E" or "W".
        // (0,0)→(1,1) gives "E". Equal positions return the string "Same Position", which is not a
        // compass direction.
        if (areaToStart.position.x < areaToEnd.position.x)
        {
            return "E";
        }
        if (areaToStart.position.x > areaToEnd.position.x)
        {
            return "W";
        }
        if (areaToStart.position.y < areaToEnd.position.y)
        {
            return "N";
        }
        if (areaToStart.position.y > areaToEnd.position.y)
        {
            return "S";
        }
        return "Same Position";
    }

    public void AddNeighbors(TilemapArea startArea, TilemapArea endArea, string directionStartToEnd)
    {
        startArea.AddNeighbor(endArea, directionStartToEnd, false);
    }

    /// <summary>
    /// Returns accessible world positions around a world position that are free for big prefabs, either on heights or on the ground
    /// </summary>
    public List<Vector3Int> GetEmptyWorldPositionsInDistance(Vector3 worldPosition, int distance, bool isPlacedOnHeight)
    {
        List<Vector3Int> emptyPositions = new List<Vector3Int>();
        if (isPlacedOnHeight)
        {
            // Height placements are looked up 3 tiles lower and the results moved back up by the
            // same amount, so the returned positions are at the height prefab's own level.
            worldPosition += 3 * scale * Vector3.down;
        }

        // The range runs from -distance to distance-1, so it is one cell short on the positive
        // side. distance 2 checks offsets -2, -1, 0 and 1, which is 16 cells. Offsets are
        // multiplied by scale because worldPosition is in world units.
        for (int x = -distance; x < distance; x++)
        {
            for (int y = -distance; y < distance; y++)
            {
                Vector3Int position = new Vector3Int((int)worldPosition.x + x * scale, (int)worldPosition.y + y * scale, (int)worldPosition.z);
                if (TryGetPositionDataViaWorldPosition(position, out PositionData posData) && posData.IsAccessible() && !posData.BlockedForBigPrefab)
                {
                    if ((!isPlacedOnHeight && !posData.IsHeight()) || (isPlacedOnHeight && posData.IsHeight()))
                    {
                        if (isPlacedOnHeight)
                        {
                            emptyPositions.Add(position + 3 * scale * Vector3Int.up);
                        }
                        else
                        {
                            emptyPositions.Add(position);
                        }
                    }
                }
            }
        }
        return emptyPositions;
    }

    /// <summary>
    /// For now, this is pretty loose 2x3 loop generation
    /// So we need to just double-check if the loop is possible, 
    /// we need to have 1 open spot in the 3-pattern portion, and the ability to attach the 'L' shape somewhere in an L-shape (check 2 open spots)
    /// We find 2x3 areas that are open on the end of the 3 side
    /// We have 2 types - outer 'L' shapes, and 'inner' L shapes (bordered by 2x2 P segments) - should these just be removed? they cause issues and overlaps as well
    /// There's also the small chance that we could generate a 4-loop - need to get rid of this
    /// </summary>
    /// <returns></returns>
    private bool IsLoopPossible(TilemapArea area, out List<List<string>> loops)
    {
        loops = new List<List<string>>();

        //there are 2 issues - first, there are 3 open connecting positions in an outer loop, one is placed randomly than we need to ensure viability else we get a 4 loop
        //second, when we generate a single inner loop such as
        //
        //#
        //#.
        // - there can be multiple ways to extend off this neighboring area, not just from the direction of that neighbor

        List<string> openDirections = GetOpenDirections(area.position, true);
        List<string> cornerDirections = new List<string>() { "NW", "NE","SW","SE" };

        //We search for open spots to restrict generation of the 'L' shape
        foreach(string directions in cornerDirections)
        {
            //For normal loops, we can do this: (norm loop generation)
            //..#      .#.
            //...  or  # #   etc
            //..#      #.#
            //versus partial loop:
            //
            //....#   - this does not work, because when we make the generate the area below, we only have 1 exit path
            //...#    - partial generation makes sense for outer loops
            //..#.   
            //.#.
            //#.
            //#
            //#
            if(CanCreateLoop(area, openDirections, directions[0], directions[1]))
            {
                loops.Add(new List<string>() { "" + directions[0], directions, "" + directions[1] });
            }

        }
        
        if(loops.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks if a 2x3 or 3x2 rectangle is possible close to an existing area.
    /// These rectangles can then create our outer loops, adding a common level loop-like feature.
    /// </summary>
    /// <returns>Returns true if it is possible to create a 2x3 rectangle in any direction next to the provided outer area.</returns>
    private bool CanCreateLoop(TilemapArea area, List<string> openDirections, char directionOne, char directionTwo)
    {
        // The diagonal is built with the N/S letter first, for example 'N','E' giving "NE", to
        // match the names used by GetOpenDirections.
        List<string> directionsToCheck = new List<string>() { ""+ directionOne, ""+directionTwo, "" + CombineDirections(directionOne, directionTwo)};

        foreach (string direction in directionsToCheck)
        {
            if (!openDirections.Contains(direction))
            {
                return false;
            }

            //ensure that we aren't connecting to the entryarea
            Vector3Int newPosition = TilemapArea.AddDirectionToVector(area.position, "" + directionOne);

            // This entry check always looks at the directionOne cell, whichever of the three
            // directions is being tested.
            if(AreaPositions.ContainsKey(newPosition))
            {
                Debug.Log(AreaPositions[newPosition].content);
                if(AreaPositions[newPosition].content == "A") //connecting to entry
                {
                    return false;
                }
            }
            
        }

        return true;
    }

    /// <summary>
    /// Returns the N/S letter first, so ('E','N') also gives "NE".
    /// </summary>
    private string CombineDirections(char directionOne, char directionTwo)
    {
        if(directionOne == 'N' || directionOne == 'S')
        {
            return "" + directionOne + directionTwo;
        }
        else
        {
            return "" + directionTwo + directionOne;
        }
            
    }

    /// <summary>
    /// Only "P" areas, plus "X" when includeExit is set, are extendable. A value of -1 turns off
    /// the open-direction filter. An empty result is only logged, and callers that index into it
    /// will throw.
    /// </summary>
    public List<TilemapArea> GetAllExtendableAreas(bool includeExit, int minOpenDirectionsRequired = -1)
    {
        List<TilemapArea> allOpenAreas = new List<TilemapArea>();
        foreach (TilemapArea area in AllAreas)
        {
            if (area.content == "P" || (includeExit && area.content == "X"))
            {
                if(minOpenDirectionsRequired == -1)
                {
                    allOpenAreas.Add(area);
                }
                else if(area.GetOpenDirections().Count >= minOpenDirectionsRequired)
                {
                    allOpenAreas.Add(area);
                }
            }
        }

        if (allOpenAreas.Count == 0)
        {
            Debug.LogError("Generation failed, couldn't find extendable area");
        }
        return allOpenAreas;
    }
    #endregion

    //Finds the smallest tilemap area position - useful for resizing the tilemap for a perfect size fit
    public Vector3Int GetSmallestTilePosition()
    {
        List<Vector3Int> positions = GetAllDataPositions();

        // Throws when there is no position data. The result takes the smallest x and y separately,
        // so it need not be an existing position: (3,9) and (7,2) give (3,2).
        Vector3Int currentSmallest = positions[0];
        for (int i = 1; i < positions.Count; i++)
        {
            Vector3Int newPosition = positions[i];
            if (newPosition.x < currentSmallest.x)
            {
                currentSmallest.x = newPosition.x;
            }
            if (newPosition.y < currentSmallest.y)
            {
                currentSmallest.y = newPosition.y;
            }
        }
        return currentSmallest;
    }

    public Vector3Int GetLargestTilePosition()
    {
        List<Vector3Int> positions = GetAllDataPositions();

        Vector3Int currentLargest = positions[0];
        for (int i = 1; i < positions.Count; i++)
        {
            Vector3Int newPosition = positions[i];
            if (newPosition.x > currentLargest.x)
            {
                currentLargest.x = newPosition.x;
            }
            if (newPosition.y > currentLargest.y)
            {
                currentLargest.y = newPosition.y;
            }
        }
        return currentLargest;
    }

    /// <summary>
    /// With no positions the sentinel values are returned unchanged.
    /// </summary>
    public Vector3Int GetBottomLeftPosition(bool limitToAccessible = false)
    {
        Vector3Int bottomLeft = new Vector3Int(99999999, 99999999);
        List<Vector3Int> allDataPositions = limitToAccessible ? GetAccessibleBorderDataPositions() : GetAllDataPositions();

        foreach (Vector3Int position in allDataPositions)
        {
            if (position.x < bottomLeft.x)
            {
                bottomLeft.x = position.x;
            }
            if (position.y < bottomLeft.y)
            {
                bottomLeft.y = position.y;
            }
        }
        return bottomLeft;
    }
    public Vector3Int GetTopRightPosition(bool limitToAccessible = false)
    {
        Vector3Int topRight = new Vector3Int(-99999999, -99999999);
        List<Vector3Int> allDataPositions = limitToAccessible ? GetAccessibleBorderDataPositions() : GetAllDataPositions();

        foreach (Vector3Int position in allDataPositions)
        {
            if (position.x > topRight.x)
            {
                topRight.x = position.x;
            }
            if (position.y > topRight.y)
            {
                topRight.y = position.y;
            }
        }
        return topRight;
    }

    /// <summary>
    /// Returns true if any position of the map holds a height
    /// </summary>
    public bool HasHeightsViaPositionData()
    {
        foreach (Vector3Int pos in GetAllDataPositions())
        {
            if (GetPositionDataViaDataPosition(pos).IsHeight())
            {
                return true;
            }
        }

        return false;
    }
    #region Tilemap Management
    public void Reset(bool deletePrefabs = true, bool clearStairs = true)
    {
        //Reset all tilemap tiles to null
        GroundTilemap.ClearAllTiles();
        GroundShadowTilemap.ClearAllTiles();
        HeightTilemap.ClearAllTiles();
        HeightTerrainTilemap.ClearAllTiles();
        OuterWallEdgecaseTilemap.ClearAllTiles();
        OuterWallMaskTilemap.ClearAllTiles();
        OuterWallTilemap.ClearAllTiles();
        OuterWallTerrainTilemap.ClearAllTiles();

        Wall1Tilemap.ClearAllTiles();
        Wall2Tilemap.ClearAllTiles();
        Wall3Tilemap.ClearAllTiles();
        Wall4Tilemap.ClearAllTiles();

        if (clearStairs)
        {
            StairTilemap.ClearAllTiles();
        }


        if (deletePrefabs)
        {
            // Without a prefab parent the method returns here, skipping the area particles and the
            // minimap reset as well.
            if (PrefabParentGO == null) { return; }
            //Destroy all child objects
            for (int i = PrefabParentGO.transform.childCount - 1; i >= 0; i--)
            {
                // Object.Destroy takes effect at the end of the frame, so childCount stays the
                // same during this loop.
                Object.Destroy(PrefabParentGO.transform.GetChild(i).gameObject);
            }
            LevelGenerator.Instance.PropGenerator.AllProps = new List<GameObject>();
            //Destroy area particles as well
            GameObject areaParticleParent = LevelGenerator.Instance.PropGenerator.AreaParticlePrefabParentGO;
            for (int i2 = areaParticleParent.transform.childCount - 1; i2 >= 0; i2--)
            {
                Object.Destroy(areaParticleParent.transform.GetChild(i2).gameObject);
            }
        }

        Minimap.Instance.ResetDecorIcons();
    }


    /// <summary>
    /// Returns the flat terrain tile on a certain data position of the map
    /// </summary>
    /// <param name="position">Data position of the map (in a square grid!)</param>
    public TileBase GetTerrainTile(Vector3Int position)
    {
        TilemapTerrain terrain = GetTerrain(position);
        if (terrain == null)
        {
            Debug.Log("not found");
            return null;
        }
        else
        {
            return terrain.FlatTerrain;
        }

    }

    /// <summary>
    /// Returns the terrain on a certain data position of the map
    /// </summary>
    /// <param name="position">Data position of the map (in a square grid!)</param>
    public TilemapTerrain GetTerrain(Vector3Int position, bool useCustomHeightTerrain = true)
    {
        // The position must exist in AllPositionData, since a missing position yields null and
        // reading Area would throw. When UsesNoiseMap is on, Subbiome.Terrain needs at least two
        // entries.
        PositionData posData = GetPositionDataViaDataPosition(position);
        if (posData.Area == null)
        {
            Debug.Log("not found");
            return null;
        }
        // For custom height terrain, the B variant is used only when it is set and the height
        // noise picks index 1. Otherwise A is used.
        if (useCustomHeightTerrain && posData.IsHeight() && posData.IsAccessible(true) && LevelBiome.UseCustomHeightTerrain)
        {
            if (LevelBiome.CustomHeightTerrainB == null)
            {
                return LevelBiome.CustomHeightTerrainA;
            }
            if (GetTerrainIndex(position, true) != 0)
            {
                return LevelBiome.CustomHeightTerrainB;
            }
            return LevelBiome.CustomHeightTerrainA;
        }

        //Subbiome: should we use perlin noise to generate our terrain, or just set a flat terrain?
        return posData.Area.Subbiome.Terrain[GetTerrainIndex(position)]; //An index of 0 is always the 'main' tile, other indexes are accents
    }

    public int GetTerrainIndex(Vector3Int position, bool isHeight = false)
    {
        // These locals hide the readonly scale field. The noise uses TerrainNoiseScale or
        // HeightNoiseScale, not the 32-unit tile scale.
        float scale;
        float cutoff;
        Vector3 offset;
        if (isHeight && LevelGenerator.Instance.Map.LevelBiome.UseCustomHeightTerrain)
        {
            scale = HeightNoiseScale;
            offset = HeightNoiseOffset;
            cutoff = HeightNoiseCutoff;
        }
        else
        {
            scale = TerrainNoiseScale;
            offset = TerrainNoiseOffset;
            cutoff = TerrainNoiseCutoff;
        }
        float xCoord = (position.x) * scale + offset.x;
        float yCoord = (position.y) * scale + offset.y;

        if (TryGetPositionDataViaDataPosition(position, out PositionData posData) && posData.Area.Subbiome.UsesNoiseMap)
        {
            // Index 0 is the main tile and 1 the accent. For example, noise 0.45 with cutoff 0.6
            // gives 0. Positions not on the map, and subbiomes without a noise map, always get 0.
            return Mathf.PerlinNoise(xCoord, yCoord) < cutoff ? 0 : 1;
        }
        return 0;
    }



    //Assign all positions that don't have a TilemapArea with the outerArea (default biome tiles)
    public void AssignAllMissingAreas()
    {


        // Must run after a layout method has set outerWallArea, otherwise missing areas are set to
        // null again.
        foreach (Vector3Int pos in GetAllDataPositions())
        {
            PositionData posData = GetPositionDataViaDataPosition(pos);
            if (posData.Area == null)
            {
                Debug.Log("all missing areas - " + pos);
                posData.Area = outerWallArea; //default background
            }
        }
    }

    public void RefreshAllTilemaps()
    {
        LevelGenerator.Instance.GetComponent<StairPlacer>().clusterMap.ClearAllTiles();
        GroundTilemap.RefreshAllTiles();
        GroundShadowTilemap.RefreshAllTiles();
        HeightTilemap.RefreshAllTiles();
        OuterWallMaskTilemap.RefreshAllTiles();
        OuterWallTilemap.RefreshAllTiles();
        OuterWallTerrainTilemap.RefreshAllTiles();
        OuterWallEdgecaseTilemap.RefreshAllTiles();
        HeightTerrainTilemap.RefreshAllTiles();
        StairTilemap.RefreshAllTiles();

    }
    #endregion

    #region Clusters
    /// <summary>
    /// Assigns to every cluster the areas it lies in, the smallest index of these areas and the path points inside it
    /// </summary>
    public void GenerateClusterData()
    {
        // Flattened into a set so that each membership test inside the cluster loop is a hash
        // lookup.
        HashSet<Vector3Int> pathPoints = new HashSet<Vector3Int>(PathPoints.SelectMany(points => points));
        foreach (TilemapCluster cluster in AllClusters)
        {
            cluster.Areas.Clear();
            cluster.PathPoints.Clear();
            foreach (Vector3Int position in cluster.Positions)
            {
                if (TryGetPositionDataViaDataPosition(position, out PositionData data) && data.Area != null && !cluster.Areas.Contains(data.Area))
                {
                    cluster.Areas.Add(data.Area);
                }
                if (pathPoints.Contains(position))
                {
                    cluster.PathPoints.Add(position);
                }
            }
            cluster.SmallestTilemapAreaIndex = GetSmallestTilemapAreaIndex(cluster.Areas);
        }
    }

    /// <summary>
    /// Returns the cluster associated with a position
    /// </summary>
    public TilemapCluster GetCluster(Vector3Int position)
    {
        // A linear scan in which the first cluster containing the position wins.
        foreach (TilemapCluster each in AllClusters)
        {
            if (each.Positions.Contains(position))
            {
                return each;
            }
        }

        return null;
    }
    /// <summary>
    /// Returns the cluster associated with a position
    /// </summary>
    public bool TryGetCluster(Vector3Int position, out TilemapCluster cluster)
    {
        cluster = GetCluster(position);

        return cluster != null;
    }

    #endregion
    /// <summary>
    /// Returns the lowest AllAreas index among the given areas, and 0 for an empty list. An area
    /// that is not in AllAreas, such as outerWallArea handed out by AssignAllMissingAreas, gives
    /// IndexOf -1 and so becomes the minimum.
    /// </summary>
    public int GetSmallestTilemapAreaIndex(List<TilemapArea> areas)
    {
        if (areas.Count == 0) { return 0; }
        if (areas.Count == 1) { return AllAreas.IndexOf(areas[0]); }

        int minIndex = AllAreas.IndexOf(areas[0]);
        for (int i = 1; i < areas.Count; i++)
        {

            int currentCheckIndex = AllAreas.IndexOf(areas[i]);
            if (currentCheckIndex < minIndex)
            {
                minIndex = currentCheckIndex;
            }

        }

        return minIndex;
    }

    #region Border Edgecase


    public Vector3Int GetSmallestDataPosition()
    {
        Vector3Int currentSmallest = new Vector3Int(999999, 999999, 0);
        foreach (Vector3Int pos in GetAllDataPositions())
        {
            if (pos.x < currentSmallest.x)
            {
                currentSmallest.x = pos.x;
            }
            if (pos.y < currentSmallest.y)
            {
                currentSmallest.y = pos.y;
            }
        }
        return currentSmallest;
    }

    public Vector3Int GetLargestDataPosition()
    {
        Vector3Int currentLargest = new Vector3Int(-999999, -999999, 0);
        foreach (Vector3Int pos in GetAllDataPositions())
        {
            if (pos.x > currentLargest.x)
            {
                currentLargest.x = pos.x;
            }
            if (pos.y > currentLargest.y)
            {
                currentLargest.y = pos.y;
            }
        }
        return currentLargest;
    }

    public void FilterEdgecasesToHeight()
    {
        List<List<Vector3Int>> edgecaseClusters = ClusterEdgecases();
        // All clusters are tested against the heights before any is converted, so a cluster that
        // only touches another converted cluster stays non-height in this pass.
        List<List<Vector3Int>> edgecaseClustersThatConnectToHeights = EdgecaseClustersThatConnectToHeights(edgecaseClusters);
        foreach (List<Vector3Int> edgecaseCluster in edgecaseClustersThatConnectToHeights)
        {
            foreach (Vector3Int edgecasePosition in edgecaseCluster)
            {
                GetPositionDataViaDataPosition(edgecasePosition).TurnEdgecaseIntoHeight();
            }
        }
        //Add any edgecase clusters that didn't conenct to heights to a new list that can be sorted later
        List<List<Vector3Int>> nonheightEdgecaseClusters = new List<List<Vector3Int>>();
        foreach(List<Vector3Int> edgecaseCluster in edgecaseClusters)
        {
            // Contains compares list references, which works because both collections share the
            // same list instances.
            if (!edgecaseClustersThatConnectToHeights.Contains(edgecaseCluster))
            {
                nonheightEdgecaseClusters.Add(edgecaseCluster);
            }
        }
        NonheightEdgecaseClusters = nonheightEdgecaseClusters;
    }

    private List<List<Vector3Int>> ClusterEdgecases()
    {
        Vector3Int smallestPosition = GetSmallestDataPosition();
        Vector3Int largestPosition = GetLargestDataPosition();
        Dictionary<Vector3Int, int> clusteredEdgecases = new Dictionary<Vector3Int, int>();
        Dictionary<int, int> clusterRedirects = new Dictionary<int, int>();
        int numberOfClusters = 1;
        // The rows are scanned from the top down and each row from left to right, so the only
        // neighbours already labelled are the ones above and to the left. Each edgecase cell joins
        // one of those labels or starts a new one. Labels start at 1.
        for (int i = largestPosition.y; i >= smallestPosition.y; i--)
        {
            for (int j = smallestPosition.x; j <= largestPosition.x; j++)
            {
                Vector3Int DataPosition = new Vector3Int(j, i);
                if (TryGetPositionDataViaDataPosition(DataPosition, out PositionData posData) && posData.IsEdgecaseOuterWall)
                {
                    bool isAboveEdgecase = clusteredEdgecases.ContainsKey(DataPosition + Vector3Int.up);
                    bool isLeftOfEdgecase = clusteredEdgecases.ContainsKey(DataPosition + Vector3Int.left);

                    if (!isAboveEdgecase && !isLeftOfEdgecase)
                    {
                        clusteredEdgecases.Add(DataPosition, numberOfClusters);
                        numberOfClusters++;
                    }
                    else if (isAboveEdgecase && isLeftOfEdgecase)
                    {
                        int currentCluster = clusteredEdgecases[DataPosition + Vector3Int.up];
                        int leftCluster = clusteredEdgecases[DataPosition + Vector3Int.left];

                        if (currentCluster == leftCluster)
                        {
                            clusteredEdgecases.Add(DataPosition, currentCluster);
                        }
                        else
                        {
                            // Two different labels meet at this cell, so they belong to one
                            // cluster. The higher label is redirected to the lower one, or to the
                            // lower label's own target if it already has one. For example, (0,1)
                            // gets label 1 and (2,1) gets label 2. Below them, (1,0) takes 1 from
                            // the left. Then (2,0) sees 2 above and 1 to the left, so it records
                            // 2→1.
                            int lowestCluster = currentCluster < leftCluster ? currentCluster : leftCluster;
                            int higherCluster = lowestCluster == currentCluster ? leftCluster : currentCluster;
                            if (!clusterRedirects.ContainsKey(higherCluster))
                            {
                                if (clusterRedirects.ContainsKey(lowestCluster))
                                {
                                    clusterRedirects.Add(higherCluster, clusterRedirects[lowestCluster]);
                                    clusteredEdgecases.Add(DataPosition, clusterRedirects[lowestCluster]);
                                }

                                else
                                {
                                    clusterRedirects.Add(higherCluster, lowestCluster);
                                    clusteredEdgecases.Add(DataPosition, lowestCluster);
                                }
                            }
                            else
                            {
                                // The higher label already has a redirect, so no new redirect is
                                // added. The cell takes the lower label, or that label's target.
                                clusteredEdgecases.Add(DataPosition, clusterRedirects.ContainsKey(lowestCluster) ? clusterRedirects[lowestCluster] : lowestCluster);
                            }
                        }

                    }
                    else //add to existing cluster
                    {
                        Vector3Int neighborPositionInSameCluster = isAboveEdgecase ? DataPosition + Vector3Int.up : DataPosition + Vector3Int.left;
                        clusteredEdgecases.Add(DataPosition, clusteredEdgecases[neighborPositionInSameCluster]);
                    }
                }
            }
        }
        Dictionary<int, List<Vector3Int>> edgecaseClusters = new Dictionary<int, List<Vector3Int>>();
        //make clusters
        foreach (Vector3Int edgecasePosition in clusteredEdgecases.Keys)
        {
            //the cluster number to add it to
            int clusterNumber = clusteredEdgecases[edgecasePosition];
            // Each stored label is looked up once in clusterRedirects, so positions labelled 2 in
            // the example end up in the list for label 1.
            if (clusterRedirects.ContainsKey(clusterNumber))
            {
                clusterNumber = clusterRedirects[clusterNumber];
            }
            //add edgecase position to cluster
            if (edgecaseClusters.ContainsKey(clusterNumber))
            {
                edgecaseClusters[clusterNumber].Add(edgecasePosition);
            }
            else
            {
                edgecaseClusters.Add(clusterNumber, new List<Vector3Int>() { edgecasePosition });
            }
        }
        List<List<Vector3Int>> clusteredEdgecaseList = new List<List<Vector3Int>>();
        foreach (int key in edgecaseClusters.Keys)
        {
            clusteredEdgecaseList.Add(edgecaseClusters[key]);
        }
        return clusteredEdgecaseList;
    }

    private List<List<Vector3Int>> EdgecaseClustersThatConnectToHeights(List<List<Vector3Int>> edgecaseClusters)
    {
        List<List<Vector3Int>> edgecaseClustersThatConnectToHeights = new List<List<Vector3Int>>();
        foreach (List<Vector3Int> cluster in edgecaseClusters)
        {
            foreach (Vector3Int edgecasePosition in cluster)
            {
                List<Vector3Int> edgecaseNeighborPositions = new List<Vector3Int>
                {
                    edgecasePosition + Vector3Int.left,
                    edgecasePosition + Vector3Int.right,
                    edgecasePosition + Vector3Int.up,
                    edgecasePosition + Vector3Int.down,
                };
                bool isHeightNeighborPresent = false;
                foreach (Vector3Int neighborPosition in edgecaseNeighborPositions)
                {
                    if (TryGetPositionDataViaDataPosition(neighborPosition, out PositionData posData) && posData.IsHeight())
                    {
                        //this position has a height on it, we have found the cluster to conenct to heights
                        isHeightNeighborPresent = true;
                        break;
                    }
                }
                // One height neighbour is enough, and the break keeps each cluster from being
                // added twice.
                if (isHeightNeighborPresent)
                {
                    edgecaseClustersThatConnectToHeights.Add(cluster);
                    break;
                }
            }
        }
        return edgecaseClustersThatConnectToHeights;
    }
    #endregion

    #region Heights
    public void AddHeightToOuterWall()
    {
        List<Vector3Int> newHeights = new List<Vector3Int>();
        foreach (Vector3Int pos in GetAllDataPositions())
        {
            if (GetPositionDataViaDataPosition(pos).IsHeight())
            {
                // Every height position needs position data on all four sides.
                // GetPositionDataViaDataPosition returns null for a missing position, and the call
                // on it would throw.
                bool isTopOuterWall = GetPositionDataViaDataPosition(pos + Vector3Int.up).IsValidOuterWall();
                bool isBottomOuterWall = GetPositionDataViaDataPosition(pos + Vector3Int.down).IsValidOuterWall();
                bool isLeftOuterWall = GetPositionDataViaDataPosition(pos + Vector3Int.left).IsValidOuterWall();
                bool isRightOuterWall = GetPositionDataViaDataPosition(pos + Vector3Int.right).IsValidOuterWall();

                //Three separate checks, as nothing is mutally exclusive - like the inside of a corner
                if (isTopOuterWall)
                {
                    newHeights.Add(pos + Vector3Int.up);
                    if (isLeftOuterWall && GetPositionDataViaDataPosition(pos + Vector3Int.up + Vector3Int.left).IsValidOuterWall())
                    {
                        newHeights.Add(pos + Vector3Int.up + Vector3Int.left);
                    }
                    if (isRightOuterWall && GetPositionDataViaDataPosition(pos + Vector3Int.up + Vector3Int.right).IsValidOuterWall())
                    {
                        newHeights.Add(pos + Vector3Int.up + Vector3Int.right);
                    }
                }
                if (isLeftOuterWall)
                {
                    newHeights.Add(pos + Vector3Int.left);
                }
                if (isRightOuterWall)
                {
                    newHeights.Add(pos + Vector3Int.right);
                }
                
                //2 wide concave walls on the south side
                //#..
                //o.##

                //final version
                //###
                //ooo
                //ooo
                //ooo
                if (isBottomOuterWall)
                {
                    // South of a height the outer wall is filled three cells deep, matching the
                    // picture above. The side columns are extended on the strength of the side
                    // check alone, while the top corners also require the diagonal cell to be
                    // outer wall.
                    newHeights.Add(pos + Vector3Int.down);
                    newHeights.Add(pos + 2 * Vector3Int.down);
                    newHeights.Add(pos + 3 * Vector3Int.down);
                    
                    if (isLeftOuterWall)
                    {
                        newHeights.Add(pos + Vector3Int.down + Vector3Int.left);
                        newHeights.Add(pos + 2*Vector3Int.down + Vector3Int.left);
                        newHeights.Add(pos + 3*Vector3Int.down + Vector3Int.left);
                    }
                    if (isRightOuterWall)
                    {
                        newHeights.Add(pos + Vector3Int.down + Vector3Int.right);
                        newHeights.Add(pos + 2 * Vector3Int.down + Vector3Int.right);
                        newHeights.Add(pos + 3 * Vector3Int.down + Vector3Int.right);
                    }
                }
            }
        }
        // Heights are collected first and applied afterwards, so cells turned into heights in this
        // pass do not spread further in the same pass. A cell can be listed twice, for example
        // from two neighbouring heights.
        foreach (Vector3Int newHeight in newHeights)
        {
            GetPositionDataViaDataPosition(newHeight).AddType(PositionData.TileType.Height);
        }
    }
    #endregion

    /// <summary>
    /// Returns a tile based on a world position - queries the main tilemap of the level through the position data
    /// </summary>
    public TileBase GetWorldTile(Vector3Int position)
    {
        // The position is used both as the data key and as the tilemap cell. Anything that is
        // neither ground nor height is read from the ground tilemap.
        if (!TryGetPositionDataViaDataPosition(position, out PositionData posData))
        {
            return null;
        }
        //ground and height tiles are located on different tilemaps
        if (posData.IsGround())
        {
            return GroundTilemap.GetTile(position);
        }
        else if (posData.IsHeight())
        {
            return HeightTerrainTilemap.GetTile(position);
        }
        return GroundTilemap.GetTile(position);
    }

    /// <summary>
    /// Gets all positions adjacent to the level but no within it, useful for setting inaccessible
    /// </summary>
    public HashSet<Vector3Int> GetOuterBorderPositions()
    {
        // This fills the borderPositions field as well as returning it. In-level tiles that are
        // neither accessible nor heights are included along with the outside ring.
        borderPositions = new HashSet<Vector3Int>();
        HashSet<Vector3Int> allvalidLevelPositions = new HashSet<Vector3Int>();
        foreach (TilemapArea area in AllAreas)
        {
            allvalidLevelPositions.UnionWith(area.TilePositions);
        }

        foreach (Vector3Int position in allvalidLevelPositions)
        {
            //Search all eight positions around
            List<Vector3Int> neighborPositions = new List<Vector3Int>()
            {
               position + Vector3Int.up + Vector3Int.left,
               position + Vector3Int.up,
               position + Vector3Int.up + Vector3Int.right,
               position + Vector3Int.left,
               position + Vector3Int.right,
               position + Vector3Int.down + Vector3Int.left,
               position + Vector3Int.down,
               position + Vector3Int.down + Vector3Int.right
            };

            //Remove edgecase decoration vs outer wall
            if (TryGetPositionDataViaDataPosition(position, out PositionData posData))
            {
                if (!posData.IsAccessible() && !posData.IsHeight())
                {
                    borderPositions.Add(position);
                }
            }

            //Add every search position not bordering the already gathered allValidPos
            foreach (Vector3Int searchPosition in neighborPositions)
            {
                // Every one of the eight neighbours of an area tile needs position data, because a
                // missing entry returns null and IsAccessible would be called on it.
                if (!borderPositions.Contains(searchPosition) && !allvalidLevelPositions.Contains(searchPosition) &&
                    !GetPositionDataViaDataPosition(searchPosition).IsAccessible())
                {
                    borderPositions.Add(searchPosition);
                }
            }
        }
        return borderPositions;
    }


    #region (I SUCK AT NAMING FUNCTIONS)
    //Basic function that returns the area of a specific data position, or null if it has none
    public TilemapArea GetArea(Vector3Int dataPosition)
    {
        // The position must have data, because reading Area on a null result throws.
        TilemapArea area = GetPositionDataViaDataPosition(dataPosition).Area;
        if (area != null)
        {
            return area;
        }

        return null;
    }


    public List<Vector2> GetAllInaccessiblePositions()
    {
        List<Vector2> listOfInaccessiblePositions = new List<Vector2>();

        foreach (Vector3Int realPosition in GetAllDataPositions())
        {
            PositionData posData = GetPositionDataViaDataPosition(realPosition);
            if (posData.IsInaccessible() || posData.IsInaccessibleBiome() || posData.IsInaccessibleWater())
            {
                listOfInaccessiblePositions.Add(new Vector2(realPosition.x, realPosition.y));
            }
        }
        return listOfInaccessiblePositions;
    }

    public List<Vector3Int> GetAllInaccessiblePositionsAsVector3Int()
    {
        List<Vector3Int> listOfInaccessiblePositions = new List<Vector3Int>();

        foreach (Vector3Int realPosition in GetAllDataPositions())
        {
            PositionData posData = GetPositionDataViaDataPosition(realPosition);
            if (posData.IsInaccessible() || posData.IsInaccessibleBiome() || posData.IsInaccessibleWater())
            {
                listOfInaccessiblePositions.Add(realPosition);
            }
        }

        return listOfInaccessiblePositions;
    }
    #endregion

    #region Position Management

    /// <summary>
    /// Bounds taking scale into consideration - passes in a world position to get coresponding data position.
    /// </summary>
    public Vector3Int WorldPositionToDataPosition(Vector3 worldPosition, bool accountForWorldOffset = false)
    {
        // Divides by scale and rounds to the nearest data cell, and z is always 0. With scale 32,
        // world x 90 gives 2.81, which is cell 3. With the half-tile offset it becomes 74/32 =
        // 2.31, which is cell 2.
        return new Vector3Int(ScaleToDataPosition(worldPosition.x - (accountForWorldOffset ? 0.5f * scale : 0)), ScaleToDataPosition(worldPosition.y - (accountForWorldOffset ? 0.5f * scale : 0)), 0);

    }
    public Vector3 DataPositionToWorldPosition(Vector3 dataPosition)
    {
        // Unlike the reverse conversion, z is scaled as well instead of being set to 0.
        return new Vector3(ScaleToWorldPosition(dataPosition.x), ScaleToWorldPosition(dataPosition.y), ScaleToWorldPosition(dataPosition.z));
    }

    //scale a value down to 1 squares
    private int ScaleToDataPosition(float value) { return Mathf.RoundToInt(value / scale); }

    //scale a position up to scale squares
    private float ScaleToWorldPosition(float value) { return value * scale; }

    //Returns the data associated with a position
    public PositionData GetPositionDataViaDataPosition(Vector3Int dataPosition)
    {
        AllPositionData.TryGetValue(dataPosition, out PositionData posData);
        return posData;

    }
    public PositionData GetPositionDataViaWorldPosition(Vector3 worldPosition, bool accountForWorldOffset = false)
    {
        return GetPositionDataViaDataPosition(WorldPositionToDataPosition(worldPosition, accountForWorldOffset));
    }

    public Vector3Int WorldPositionToTilemapPosition(Vector3Int worldPosition, Vector3Int areaPosition)
    {
        // This subtracts the area origin in AreaSize units, not scale. World (60,10) in area (2,0)
        // with AreaSize 25 gives (10,10).
        return worldPosition - areaPosition * AreaSize;
    }

    #endregion
    #region Searching Accurate/Inaccurate Data Points

    //This is used to house every position 'connected' to the level and all the data associated
    private Dictionary<Vector3Int, PositionData> AllPositionData = new Dictionary<Vector3Int, PositionData>();
    public List<Vector3Int> GetAllDataPositions()
    {
        return new List<Vector3Int>(AllPositionData.Keys);
    }

    public bool TryGetPositionDataViaDataPosition(Vector3Int dataPosition, out PositionData data)
    {
        return AllPositionData.TryGetValue(dataPosition, out data);
    }

    public bool TryGetPositionDataViaWorldPosition(Vector3 worldPosition, out PositionData data)
    {
        return AllPositionData.TryGetValue(WorldPositionToDataPosition(worldPosition), out data);
    }

    public bool IsDataPositionOnMap(Vector3Int position)
    {
        return AllPositionData.ContainsKey(position);
    }

    public bool IsWorldPositionOnMap(Vector3Int worldPosition)
    {
        return IsDataPositionOnMap(WorldPositionToDataPosition(worldPosition));
    }

    /// <summary>
    /// Confirms if all positions in a given list are on the map, return false if any one position is invalid
    /// </summary>
    /// <param name="positionList">List of positions to check for</param>
    public bool IsDataPositionOnMap(List<Vector3Int> positionList)
    {
        foreach (Vector3Int position in positionList)
        {
            if (!AllPositionData.ContainsKey(position))
            {
                return false;
            }
        }
        return true;
    }

    private List<Vector3Int> accessibleBorderDataPositions;
    private HashSet<Vector3Int> borderPositions;

    public List<Vector3Int> GetAccessibleBorderDataPositions()
    {
        // Computed once per instance and then reused, so areas or tiles added afterwards are not
        // reflected. GetBottomLeftPosition and GetTopRightPosition read this cache when
        // limitToAccessible is set.
        if (accessibleBorderDataPositions != null)
        {
            return accessibleBorderDataPositions;
        }
        accessibleBorderDataPositions = new List<Vector3Int>();
        List<Vector3Int> directions = new List<Vector3Int>() { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left };
        for (int i = 0; i < AllAreas.Count; i++)
        {
            TilemapArea area = AllAreas[i];
            accessibleBorderDataPositions.AddRange(area.TilePositions.FindAll(x => IsBorderPosition(x, area.TilePositions, directions)));
        }
        return accessibleBorderDataPositions;
    }

    /// <summary>
    /// A tile counts as a border when any of its four neighbours is outside this area's own tiles,
    /// so edges shared with a neighbouring area count too.
    /// </summary>
    private bool IsBorderPosition(Vector3Int position, List<Vector3Int> tilePositions, List<Vector3Int> directions)
    {
        foreach (Vector3Int direction in directions)
        {
            if (!tilePositions.Contains(position + direction))
            {
                return true;
            }
        }
        return false;
    }

    public List<Vector3Int> GetSubbiomeBorderPositions()
    {
        // This local hides the borderPositions field. A position on the edge of several chunks
        // appears once per chunk.
        List<Vector3Int> borderPositions = new List<Vector3Int>();
        for (int i = 0; i < AllChunks.Count; i++)
        {
            borderPositions.AddRange(AllChunks[i].EdgePositions);
        }
        return borderPositions;
    }
    #endregion

    #region Interactable Management

    public void LoadInteractables(SerializableInteractablesList loadedData)
    {
        // Only the total and the chest, basic and secret room counts are compared. When
        // IgnoreInteractableAmount is set, no counts are checked and every saved list is read by
        // the current indices.
        if (!SaveFileManager.instance.IgnoreInteractableAmount)
        {
            //Reduced interactable amount
            if (loadedData.TotalInteractables != InteractableCount ||
                ChestInteractables.Count != loadedData.ChestInteractables.Count ||
                BasicInteractables.Count != loadedData.BasicInteractables.Count ||
                SecretRoomInteractables.Count != loadedData.SecretRoomInteractables.Count
                )
            {
                ReducedLoadInteractable(loadedData);
                Debug.Log("Uneven number of interactables, Loaded at reduced interactable amount");
                return;
            }
        }


        //Load the shrine and merchant just in case

        if (loadedData.MonsterShrineInteractable.Count > 0)
        {
            // A saved shrine or merchant entry assumes the matching field is set on this map.
            MonsterShrine.LoadInteraction(loadedData.MonsterShrineInteractable[0]);
        }
        if (loadedData.MerchantInteractable.Count > 0)
        {
            MerchantInteractable.LoadInteraction(loadedData.MerchantInteractable[0]);
        }
        //load all dialogue interactables
        for (int i = 0; i < DialogueInteractables.Count; i++)
        {
            DialogueInteractables[i].LoadInteraction(loadedData.DialogueInteractables[i]);
        }
        for (int i = 0; i < MonsterGroupInteractables.Count; i++)
        {
            MonsterGroupInteractables[i].LoadInteraction(loadedData.MonsterGroupInteractables[i]);
        }
        //load all aether springs
        for (int i = 0; i < AetherSpringInteractables.Count; i++)
        {
            AetherSpringInteractables[i].LoadInteraction(loadedData.AetherSpringInteractables[i]);
        }
        for (int i = 0; i < SmallEventInteractables.Count; i++)
        {
            SmallEventInteractables[i].LoadInteraction(loadedData.SmallEventInteractables[i]);
        }
        for (int i = 0; i < ChestInteractables.Count; i++)
        {
            ChestInteractables[i].LoadInteraction(loadedData.ChestInteractables[i]);
        }
        for (int i = 0; i < BasicInteractables.Count; i++)
        {
            BasicInteractables[i].LoadInteraction(loadedData.BasicInteractables[i]);
        }
        for (int i = 0; i < SecretRoomInteractables.Count; i++)
        {
            SecretRoomInteractables[i].LoadInteraction(loadedData.SecretRoomInteractables[i]);
        }




    }

    /// <summary>
    /// Loads the saved interactable data
    /// 
    /// We have to look out for the edge case where the amount of interactables per prefab changes; if that is the case, we have to load interactables in a functional format
    /// </summary>
    public void ReducedLoadInteractable(SerializableInteractablesList loadedData)
    {
        //Load the shrine and merchant just in case

        if (loadedData.MonsterShrineInteractable.Count > 0)
        {
            MonsterShrine.LoadInteraction(loadedData.MonsterShrineInteractable[0]);
        }
        if (loadedData.MerchantInteractable.Count > 0)
        {
            MerchantInteractable.LoadInteraction(loadedData.MerchantInteractable[0]);
        }
        //load all dialogue interactables
        for (int i = 0; i < Mathf.Min(DialogueInteractables.Count, loadedData.DialogueInteractables.Count); i++)
        {
            // Only the overlapping part of each list is loaded, and null entries are skipped.
            // Current interactables beyond the saved count keep their fresh state.
            DialogueInteractables[i]?.LoadInteraction(loadedData.DialogueInteractables[i]);
        }
        for (int i = 0; i < Mathf.Min(MonsterGroupInteractables.Count, loadedData.MonsterGroupInteractables.Count); i++)
        {
            MonsterGroupInteractables[i]?.LoadInteraction(loadedData.MonsterGroupInteractables[i]);
        }
        //load all aether springs
        for (int i = 0; i < Mathf.Min(AetherSpringInteractables.Count, loadedData.AetherSpringInteractables.Count); i++)
        {
            AetherSpringInteractables[i]?.LoadInteraction(loadedData.AetherSpringInteractables[i]);
        }
        for (int i = 0; i < Mathf.Min(SmallEventInteractables.Count, loadedData.SmallEventInteractables.Count); i++)
        {
            SmallEventInteractables[i]?.LoadInteraction(loadedData.SmallEventInteractables[i]);
        }
        for (int i = 0; i < Mathf.Min(ChestInteractables.Count, loadedData.ChestInteractables.Count); i++)
        {
            ChestInteractables[i]?.LoadInteraction(loadedData.ChestInteractables[i]);
        }
        for (int i = 0; i < Mathf.Min(BasicInteractables.Count, loadedData.BasicInteractables.Count); i++)
        {
            BasicInteractables[i]?.LoadInteraction(loadedData.BasicInteractables[i]);
        }
        for (int i = 0; i < Mathf.Min(SecretRoomInteractables.Count, loadedData.SecretRoomInteractables.Count); i++)
        {
            SecretRoomInteractables[i]?.LoadInteraction(loadedData.SecretRoomInteractables[i]);
        }

        // Records that the saved counts differed, for other code to read after loading.
        InteractableAmountDidNotMatchOnLoad = true;
    }

    public bool InteractableAmountDidNotMatchOnLoad { get; set; }
    #endregion

}
