/*
 * Holds the generator's state for one cell of the map's area grid: its grid position, links to
 * neighbouring areas with the side each link uses, its assigned purposes, its tile and encounter
 * positions, and its chosen prefab and rotation. Directions are the strings "N", "E", "S" and "W",
 * plus diagonals in AddDirectionToVector. A grid step north is +y and a step east is +x.
 * AddNeighbor writes the opposite direction on the other area so both sides of a link stay in
 * step. GetConnections encodes the linked sides as a fixed-order string. That string sets the
 * shape type and, through the prefab's TilemapConnection, the rotation. CalculateRotation needs
 * AreaPrefab to be set before it is called. Purposes start as a single Unassigned entry, which the
 * first added purpose replaces.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using System.Linq;

public class TilemapArea
{
    /// <summary>
    /// Roles an area can take; one area may hold several at once in AreaPurposes.
    /// </summary>
    public enum TilemapAreaPurpose
    {
        Unassigned,
        PremadeArea,
        MonsterShrine,
        Encounter,
        Champion,
        AetherSpring,
        Merchant,
        NPCEvent,
        Portal,
        Witch,
        Knight,
        Gold,
        AetherCrystal,
        Envoy,
        Cook,
        SmallEvent,
        EpicLootDrop,
        Secret,
    }

    public enum ShapeType
    {
        Unassigned,
        O,
        I,
        L,
        T,
        X
    }

    public GeneratedMap Map;
    public string content = "";
    public List<TilemapAreaPurpose> AreaPurposes;
    public TilemapSubbiome Subbiome;
    public Vector3Int position;
    public bool HasMultipleHeightLevels;
    public int pathNumber;
    /// <summary>
    /// AddNeighbor appends to this list and to connectingDirections together. The string
    /// constructor fills connectingDirections alone, so the two lists need not line up by index.
    /// </summary>
    public List<TilemapArea> neighbors = new List<TilemapArea>();
    public List<string> connectingDirections = new List<string>();
    /// <summary>
    /// The subset of linked sides that AddNeighbor was told are path links.
    /// </summary>
    public List<string> connectingPathAreas = new List<string>();
    public List<Vector3Int> TilePositions = new List<Vector3Int>();
    public List<Vector3Int> EncounterPositions = new List<Vector3Int>();
    public HashSet<Vector3Int> AllAreaPositions = new HashSet<Vector3Int>();
    public Vector3Int lowerLeftCorner;
    public Vector3Int lowerRightCorner;
    public Vector3Int upperLeftCorner;
    public Vector3Int upperRightCorner;
    public List<TilemapCluster> Clusters = new List<TilemapCluster>();
    public List<Vector3Int> PathAnchorPoints = new List<Vector3Int>();
    public int DistanceToEntry;
    public GameObject AreaPrefab;
    public TilemapHeightData.HeightData HeightData;
    public int PrefabRotation;
    public bool IsPremadeArea;
    public List<string> LocalPrefabConnectionDirections = new List<string>();
    public ShapeType Shape;
    public MonsterGroup Encounter;
    public GameObject AreaParticle;
    public List<HashSet<Vector3Int>> MandatoryLootPositions = new List<HashSet<Vector3Int>>();
    public List<HashSet<Vector3Int>> OptionalLootPositions = new List<HashSet<Vector3Int>>();

    /// <summary>
    /// Clockwise order; RotateDirection moves one index per 90 degrees.
    /// </summary>
    List<string> directions = new List<string>() { "N", "E", "S", "W" };
    public List<string> FixedHeights = new List<string>();

    //Define a fitting Map, Contents and the position on the global grid
    //Optional a Direction that the area has a passage on
    public TilemapArea(GeneratedMap map, string content, Vector3Int position, int pathNumber, string connectingDirections) : this(map, content, position, pathNumber)
    {
        // Each character becomes its own entry, so "NE" adds "N" and "E". No neighbour area is
        // recorded for them.
        foreach (char connectingDirection in connectingDirections)
        {
            this.connectingDirections.Add(connectingDirection.ToString());
        }
    }

    /// <summary>
    /// Starting with [Unassigned] makes IsSinglePurpose(Unassigned) true until a real purpose is
    /// added.
    /// </summary>
    public TilemapArea(GeneratedMap map, string content, Vector3Int position, int pathNumber)
    {
        Map = map;
        this.content = content;
        this.position = position;
        this.pathNumber = pathNumber;
        AreaPurposes = new List<TilemapAreaPurpose>()
        {
            TilemapAreaPurpose.Unassigned
        };
    }

    /// <summary>
    /// Same as the constructor that takes a path number, but pathNumber stays 0.
    /// </summary>
    public TilemapArea(GeneratedMap map, string content, Vector3Int position)
    {
        Map = map;
        this.content = content;
        this.position = position;
        AreaPurposes = new List<TilemapAreaPurpose>()
        {
            TilemapAreaPurpose.Unassigned
        };
    }

    public static string GetCounterDirection(string direction)
    {
        // Only the first character counts, so "NE" gives "S". An empty string throws
        // IndexOutOfRangeException.
        return GetCounterDirection(direction[0]);
    }

    public static string GetCounterDirection(char direction)
    {
        switch (direction)
        {
            case 'N':
                return "S";
            case 'S':
                return "N";
            case 'E':
                return "W";
            case 'W':
                return "E";
            default:
                // Any character other than N, S, E or W gives an empty string.
                return "";
        }
    }

    /// <summary>
    /// Records the link on both areas: this area stores direction and the other stores its
    /// opposite. Linking east here stores "W" on the neighbour. Calling it twice for the same pair
    /// adds duplicate entries to all lists.
    /// </summary>
    public void AddNeighbor(TilemapArea area, string direction, bool isPath = false)
    {
        neighbors.Add(area);
        connectingDirections.Add(direction);
        area.neighbors.Add(this);
        area.connectingDirections.Add(GetCounterDirection(direction));
        if(isPath)
        {
            connectingPathAreas.Add(direction);
            area.connectingPathAreas.Add(GetCounterDirection(direction));
        }
    }

    /// <summary>
    /// ENCODES the connections into a string
    /// </summary>
    /// <returns>A string with the chosen configuration for N, S, E, W </returns>
    public string GetConnections()
    {
        // Tests membership rather than walking the list, so duplicates collapse and the output is
        // always in N, E, S, W order. This matches PremadeArea.GetConnections, so the same sides
        // give the same string on both types.
        string connections = "";
        if (connectingDirections.Contains("N"))
        {
            connections += "N";
        }
        if (connectingDirections.Contains("E"))
        {
            connections += "E";
        }
        if (connectingDirections.Contains("S"))
        {
            connections += "S";
        }
        if (connectingDirections.Contains("W"))
        {
            connections += "W";
        }
        return connections;
    }

    /// <summary>
    /// Sides with no link whose neighbouring grid cell is not already taken by an area, that is,
    /// sides where a new area could still attach.
    /// </summary>
    public List<string> GetOpenDirections()
    {
        List<string> openDirections = GetUnconnectedDirections();
        List<string> blockedDirections = GetBlockedDirections();
        foreach (string direction in blockedDirections)
        {
            openDirections.Remove(direction);
        }
        return openDirections;
    }

    /// <summary>
    /// Lists missing sides in N, S, E, W order, which differs from the N, E, S, W order
    /// GetConnections uses.
    /// </summary>
    public List<string> GetUnconnectedDirections()
    {
        List<string> unconnectedDirections = new List<string>();
        if (!connectingDirections.Contains("N"))
        {
            unconnectedDirections.Add("N");
        }
        if (!connectingDirections.Contains("S"))
        {
            unconnectedDirections.Add("S");
        }
        if (!connectingDirections.Contains("E"))
        {
            unconnectedDirections.Add("E");
        }
        if (!connectingDirections.Contains("W"))
        {
            unconnectedDirections.Add("W");
        }
        return unconnectedDirections;
    }

    /// <summary>
    /// A side is blocked when it has no link but some area in Map.AllAreas already sits one grid
    /// step that way. Each side scans every area, so the cost grows with the area count.
    /// </summary>
    public List<string> GetBlockedDirections()
    {
        List<string> unconnectedDirections = GetUnconnectedDirections();
        List<string> blockedDirections = new List<string>();

        foreach (var direction in unconnectedDirections)
        {
            Vector3Int neighborPosition = AddDirectionToVector(position, direction);
            foreach (TilemapArea area in Map.AllAreas)
            {
                if (neighborPosition == area.position)
                {
                    blockedDirections.Add(direction);
                    break;
                }
            }
        }
        return blockedDirections;
    }

    /// <summary>
    /// Unit steps on the area grid, with diagonals combining two steps, so "NE" adds (1,1). Any
    /// other string returns the vector unchanged.
    /// </summary>
    public static Vector3Int AddDirectionToVector(Vector3Int vector, string direction)
    {
        Vector3Int newVector;
        switch (direction)
        {
            case "N":
                newVector = vector + new Vector3Int(0, 1);
                break;
            case "S":
                newVector = vector + new Vector3Int(0, -1);
                break;
            case "E":
                newVector = vector + new Vector3Int(1, 0);
                break;
            case "W":
                newVector = vector + new Vector3Int(-1, 0);
                break;
            case "NE":
                newVector = vector + new Vector3Int(1, 1);
                break;
            case "NW":
                newVector = vector + new Vector3Int(-1, 1);
                break;
            case "SE":
                newVector = vector + new Vector3Int(1, -1);
                break;
            case "SW":
                newVector = vector + new Vector3Int(-1, -1);
                break;
            default:
                newVector = vector;
                break;
        }
        return newVector;
    }

    /// <summary>
    /// Keeps only the tile positions whose map data reports accessible when passed false.
    /// </summary>
    public List<Vector3Int> GetPlaceablePositions()
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        foreach (var Position in TilePositions)
        {
            PositionData positionData = Map.GetPositionDataViaDataPosition(Position);
            if (positionData.IsAccessible(false))
            {
                positions.Add(Position);
            }
        }
        return positions;
    }

    /// <summary>
    /// Returns true at the first encounter position not blocked for a prefab. Returns false when
    /// the list is empty or every position is blocked.
    /// </summary>
    public bool CanPlaceEncounter()
    {
        if (EncounterPositions.Count == 0)
        {
            return false;
        }
        bool foundPlaceablePosition = false;
        foreach (var position in EncounterPositions)
        {
            if (!Map.GetPositionDataViaDataPosition(position).IsBlockedForPrefab(true, false, false))
            {
                foundPlaceablePosition = true;
                break;
            }
        }
        if (!foundPlaceablePosition)
        {
            return false;
        }
        return true;
    }

    public void CalculateRotation()
    {
        // The rotation comes from the prefab's TilemapConnection for this connection string, so
        // AreaPrefab must carry that component.
        PrefabRotation = AreaPrefab.GetComponent<TilemapConnection>().CalculateRotation(GetConnections());
        // Converts each world direction into prefab-local space; with rotation 90, "N" becomes
        // "E". The local list is appended to rather than cleared, so calling this twice leaves two
        // copies.
        for (int i = 0; i < connectingDirections.Count; i++)
        {
            string dir = connectingDirections[i];
            string newDir = RotateDirection(dir, PrefabRotation);
            LocalPrefabConnectionDirections.Add(newDir);
        }
    }

    /// <summary>
    /// Moves clockwise by rotation/90 steps, and integer division drops any remainder. It wraps
    /// only once, which covers steps from -4 to 4, or -360 to 360 degrees. Example: "W" with 90
    /// gives index 3 + 1 = 4, which wraps to 0, "N".
    /// </summary>
    public string RotateDirection(string direction, int rotation)
    {
        int dirInt = directions.IndexOf(direction) + (rotation / 90);
        if (dirInt > 3)
        {
            dirInt -= 4;
        }
        else if (dirInt < 0)
        {
            dirInt += 4;
        }
        return directions[dirInt];
    }

    /// <summary>
    /// Treats the world side as a turn away from north, then subtracts the prefab's rotation. World
    /// "E" with PrefabRotation 90 gives RotateDirection("N", 0), which is "N". Any unrecognised
    /// string counts as north.
    /// </summary>
    public string DetermineLocalDirection(string worldDirection)
    {
        int rotation = 0;
        switch (worldDirection)
        {
            case "E":
                rotation = 90;
                break;
            case "S":
                rotation = 180;
                break;
            case "W":
                rotation = 270;
                break;
            default:
                break;
        }

        return RotateDirection("N", rotation - PrefabRotation);
    }

    /// <summary>
    /// Same mapping as PremadeArea.DetermineShapeType, but the result goes into Shape. With no
    /// connections Shape keeps its previous value.
    /// </summary>
    public void DetermineShapeType()
    {
        string connections = GetConnections();
        switch (connections.Length)
        {
            case 1:
                Shape = ShapeType.O;
                break;
            case 2:
                if (connections == "NS" || connections == "EW")
                {
                    Shape = ShapeType.I;
                }
                else
                {
                    Shape = ShapeType.L;
                }
                break;
            case 3:
                Shape = ShapeType.T;
                break;
            case 4:
                Shape = ShapeType.X;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// One border point per connectingDirections entry, in list order, so duplicate entries give
    /// duplicate points.
    /// </summary>
    public List<Vector3Int> GetConnectedPositions()
    {
        List<Vector3Int> connectedPositions = new List<Vector3Int>();
        for (int i = 0; i < connectingDirections.Count; i++)
        {
            connectedPositions.Add(GetConnectedPosition(connectingDirections[i]));
        }
        return connectedPositions;
    }

    /// <summary>
    /// Adds a fixed side-midpoint offset (12 along the side, 0 or 25 across it) to the area origin,
    /// position * Map.AreaSize. For example, position (1,0,0) with an AreaSize of 26 and "E" gives
    /// (51,12,0). An unknown side adds no offset and returns the origin.
    /// </summary>
    public Vector3Int GetConnectedPosition(string direction)
    {
        Vector3Int pos = Vector3Int.zero;
        switch (direction)
        {
            case "N":
                pos = new Vector3Int(12, 25);
                break;
            case "E":
                pos = new Vector3Int(25, 12);
                break;
            case "S":
                pos = new Vector3Int(12, 0);
                break;
            case "W":
                pos = new Vector3Int(0, 12);
                break;
        }
        return position * Map.AreaSize + pos;
    }

    /// <summary>
    /// Removes the Unassigned placeholder first. A general NPCEvent is dropped when a specific NPC
    /// role (Witch, Knight, Envoy or Cook) is added. A purpose already present is not added again,
    /// so the list keeps insertion order without repeats.
    /// </summary>
    public void AddAreaPurpose(TilemapAreaPurpose purpose)
    {
        AreaPurposes.Remove(TilemapAreaPurpose.Unassigned);
        if (AreaPurposes.Contains(TilemapAreaPurpose.NPCEvent))
        {
            if (purpose == TilemapAreaPurpose.Witch
                || purpose == TilemapAreaPurpose.Knight
                || purpose == TilemapAreaPurpose.Envoy
                || purpose == TilemapAreaPurpose.Cook)
            {
                AreaPurposes.Remove(TilemapAreaPurpose.NPCEvent);
            }
        }
        if(!AreaPurposes.Contains(purpose))
        {
            AreaPurposes.Add(purpose);
        }
    }

    public void AddAreaPurpose(List<TilemapAreaPurpose> purposes)
    {
        for (int i = 0; i < purposes.Count; i++)
        {
            AddAreaPurpose(purposes[i]);
        }
    }

    /// <summary>
    /// Returns true if the AreaPurposes match at least one from the given AllowedPurposes
    /// </summary>
    /// <param name="allowedPurposes">A purpose from the AllowedPurposes list</param>
    public bool IsPurposeFromList(List<TilemapAreaPurpose> allowedPurposes)
    {
        // An empty allowed list always gives false.
        return AreaPurposes.Any(x => allowedPurposes.Contains(x));
    }

    /// <summary>
    /// Returns true if the AreaPurposes contain the given purpose
    /// </summary>
    /// <param name="purpose">A purpose</param>
    public bool IsPurpose(TilemapAreaPurpose purpose)
    {
        return AreaPurposes.Contains(purpose);
    }

    /// <summary>
    /// Returns true if the AreaPurposes contain only the given purpose
    /// </summary>
    /// <param name="purpose">A purpose</param>
    public bool IsSinglePurpose(TilemapAreaPurpose purpose)
    {
        // A fresh area gives true for Unassigned, because the constructors seed exactly that one
        // entry.
        return AreaPurposes.Count == 1 && AreaPurposes.Contains(purpose);
    }
}
