/*
 * Describes a tile-area prefab: which of its four sides connect, and the path tiles that run
 * through it. It also maps points between the prefab's own 0-based grid and rotated world
 * placement. GetConnections and GetAngle turn the side flags into an "NESW"-ordered string and a
 * base angle, and CalculateRotation subtracts two such angles to get the turn a prefab needs.
 * GetPathPoints and GetGridIntersectionPositions both pass local points through the rotation
 * converters and add the area's offset to get map coordinates. ConvertToLocalPosition and
 * ConvertFromLocalPosition undo each other for the same angle.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using System.Linq;


public class TilemapConnection : MonoBehaviour
{
    public int Zones;

    [Space]
    [SerializeField] private bool HasNorthConnection;
    [SerializeField] private bool HasEastConnection;
    [SerializeField] private bool HasSouthConnection;
    [SerializeField] private bool HasWestConnection;

    [SerializeField] private Tilemap NorthPath;
    [SerializeField] private Tilemap EastPath;
    [SerializeField] private Tilemap SouthPath;
    [SerializeField] private Tilemap WestPath;

    public TilemapHeightData TilemapHeightData;

    [Space]
    public List<Vector3Int> NorthPathPositions = new List<Vector3Int>();
    public List<Vector3Int> EastPathPositions = new List<Vector3Int>();
    public List<Vector3Int> SouthPathPositions = new List<Vector3Int>();
    public List<Vector3Int> WestPathPositions = new List<Vector3Int>();

    [Space]
    public List<TilemapPropGrid> PropGrids = new List<TilemapPropGrid>();

    /// <summary>
    /// Collects prop spots from every grid whose name matches; the prop's width and height are
    /// swapped when the area is turned by 90 or 270 degrees.
    /// </summary>
    public List<Vector3Int> GetGridIntersectionPositions(
        TilemapArea area,
        string gridName,
        TilemapSubbiome.PrefabGroup prefabGroup,
        PlacementRequirement placementRequirement)
    {
        List<Vector3Int> positions = new List<Vector3Int>();

        List<TilemapPropGrid> grids = PropGrids.Where(x => x.GridName == gridName).ToList();

        for (int gridIndex = 0; gridIndex < grids.Count; gridIndex++)
        {
            List<Vector3Int> gridIntersections = grids[gridIndex].GetPropPositions(
                new Vector3Int(placementRequirement.Width, placementRequirement.Height),
                area.PrefabRotation % 180 != 0);

            //Convert to global position
            for (int gridIntersectionIndex = 0; gridIntersectionIndex < gridIntersections.Count; gridIntersectionIndex++)
            {
                var invTest = gridIntersections[gridIntersectionIndex];
                // The area size is fixed at 25 here: area (2,1) at rotation 0 with local point
                // (3,4) gives (53,29).
                positions.Add(area.position * 25 + ConvertFromLocalPosition(invTest.x, invTest.y, 25, area.PrefabRotation));
            }
        }

        return positions;
    }

    /// <summary>
    /// Letters are always added in N, E, S, W order, so a prefab with south and north connections
    /// yields "NS", never "SN"; this is the form GetAngle expects.
    /// </summary>
    public string GetConnections()
    {
        var connectionString = "";

        if (HasNorthConnection)
        {
            connectionString += "N";
        }
        if (HasEastConnection)
        {
            connectionString += "E";
        }
        if (HasSouthConnection)
        {
            connectionString += "S";
        }
        if (HasWestConnection)
        {
            connectionString += "W";
        }

        return connectionString;
    }

    /// <summary>
    /// Calculates the number of connections
    /// </summary>
    public int NumberOfConnections()
    {
        var connectionCount = 0;
        if (HasNorthConnection)
        {
            connectionCount++;
        }
        if (HasSouthConnection)
        {
            connectionCount++;
        }
        if (HasEastConnection)
        {
            connectionCount++;
        }
        if (HasWestConnection)
        {
            connectionCount++;
        }

        return connectionCount;
    }

    /// <summary>
    /// A four-letter goal means every side connects, so any orientation fits and a random multiple
    /// of 90 is returned.
    /// </summary>
    public int CalculateRotation(string goalOrientation)
    {
        string connections = GetConnections(); // Connection that is present on the prefab

        if (goalOrientation.Length == 4)
        {
            return (int)(UnityEngine.Random.value * 3) * 90;
        }

        else if (goalOrientation.Equals(connections))
        {
            return 0;
        }
        else
        {
            // The result can be negative: goal "N" (0) on a prefab with "E" (90) gives -90. The
            // converters accept -90, -180 and -270 for this.
            return GetAngle(goalOrientation) - GetAngle(GetConnections());
        }
    }

    /// <summary>
    /// Gives each connection pattern its rotation from a base shape of the same length. "NS" and
    /// "NE" both map to 0 because they are different shapes. Any unlisted string, including "" or
    /// "NESW", returns 0.
    /// </summary>
    public int GetAngle(string direction)
    {
        switch (direction.Length)
        {
            case 1:
                switch (direction)
                {
                    case "N":
                        return 0;
                    case "E":
                        return 90;
                    case "S":
                        return 180;
                    case "W":
                        return 270;
                }

                break;
            case 2:
                switch (direction)
                {
                    case "NS":
                        return 0;
                    case "EW":
                        return 90;
                    case "NE":
                        return 0;
                    case "ES":
                        return 90;
                    case "SW":
                        return 180;
                    case "NW":
                        return 270;
                }

                break;
            case 3:
                switch (direction)
                {
                    case "NES":
                        return 0;
                    case "ESW":
                        return 90;
                    case "NSW":
                        return 180;
                    case "NEW":
                        return 270;
                }

                break;
        }

        return 0;
    }

    /// <summary>
    /// Rotates a point in a square area of side areaSize about the area's 0-based corners. At 90
    /// degrees (x,y) becomes (areaSize-1-y, x), so with size 25, (0,0) goes to (24,0). Angles other
    /// than 0, ±90, ±180 and ±270 return Vector3Int.zero.
    /// </summary>
    public Vector3Int ConvertToLocalPosition(int x, int y, int areaSize, int rotation = 0)
    {
        if (rotation == 0)
        {
            return new Vector3Int(x, y);
        }
        else
        {
            if (rotation == 90 || rotation == -270) // Rotate 90 degrees tilemap
            {
                var originOffset = new Vector3Int(areaSize - 1, 0);
                var rotatedPosition = new Vector3Int(originOffset.x - y, originOffset.y + x);

                return rotatedPosition;
            }
            else if (rotation == 180 || rotation == -180) // Rotate 180 degrees tilemap
            {
                var originOffset = new Vector3Int(areaSize - 1, areaSize - 1);
                var rotatedPosition = new Vector3Int(originOffset.y - x, originOffset.x - y);

                return rotatedPosition;
            }
            else if (rotation == 270 || rotation == -90) // Rotat 270 degrees around tilemap
            {
                var originOffset = new Vector3Int(0, areaSize - 1);
                var rotatedPosition = new Vector3Int(originOffset.x + y, originOffset.y - x);

                return rotatedPosition;
            }
        }

        return Vector3Int.zero;
    }

    /// <summary>
    /// Undoes ConvertToLocalPosition at the same angle. At 90 degrees (x,y) becomes (y,
    /// areaSize-1-x), so (24,0) goes back to (0,0).
    /// </summary>
    public Vector3Int ConvertFromLocalPosition(int x, int y, int areaSize, int rotation = 0)
    {
        if (rotation == 0)
        {
            return new Vector3Int(x, y);
        }
        else
        {
            if (rotation == 90 || rotation == -270) // Rotate 90 degrees tilemap
            {
                var originOffset = new Vector3Int(0, areaSize - 1);
                var rotatedPosition = new Vector3Int(originOffset.x + y, originOffset.y - x);

                return rotatedPosition;
            }
            else if (rotation == 180 || rotation == -180) // Rotate 180 degrees tilemap
            {
                var originOffset = new Vector3Int(areaSize - 1, areaSize - 1);
                var rotatedPosition = new Vector3Int(originOffset.y - x, originOffset.x - y);

                return rotatedPosition;
            }
            else if (rotation == 270 || rotation == -90) // Rotat 270 degrees around tilemap
            {
                var originOffset = new Vector3Int(areaSize - 1, 0);
                var rotatedPosition = new Vector3Int(originOffset.x - y, originOffset.y + x);

                return rotatedPosition;
            }
        }
        
        return Vector3Int.zero;
    }

    /// <summary>
    /// Returns path tiles in map coordinates, ordered from the incoming side. The prefab's stored
    /// points are rotated by the negated placement angle and offset by areaPosition times areaSize.
    /// </summary>
    public List<Vector3Int> GetPathPoints(string areaContent, Vector3Int areaPosition, int areaSize, int rotation, string incomingDirection = "", string outgoingDirection="")
    {
        var offset = new Vector3Int(areaPosition.x * areaSize, areaPosition.y * areaSize);
        List<Vector3Int> pathPoints = new List<Vector3Int>();
        // With one or two connections there is only one stored path, so the incoming direction
        // only decides whether it is reversed.
        if (NumberOfConnections() < 3)
        {
            pathPoints = new List<Vector3Int>(NorthPathPositions);
            for (int i = 0; i < pathPoints.Count; i++)
            {
                pathPoints[i] = offset + ConvertToLocalPosition(pathPoints[i].x, pathPoints[i].y, areaSize, -1 * rotation);
            }
            
            // Reverse the list based on inverting all required directions
            if (areaContent == "A")
            {
                // Areas whose content is "A" always get the stored path reversed, and neither
                // direction argument is used.
                pathPoints.Reverse();
            }
            else
            {
                var convertedDirection = ConvertToLocalDirection(incomingDirection, -1 * rotation);
                
                // The path is reversed whenever the incoming local side is not the first connected
                // side in N, E, S, W order. For example, incoming "S" on an "ES" prefab reverses
                // it, while incoming "E" does not.
                if (convertedDirection == "E" && HasNorthConnection ||
                    convertedDirection == "S" && (HasNorthConnection || HasEastConnection) ||
                    convertedDirection == "W" && (HasNorthConnection || HasEastConnection || HasSouthConnection))
                {
                    pathPoints.Reverse();
                }
            }
        }
        else
        {
            // With three or more connections, each side has its own path. The incoming side's path
            // is used as stored, and the outgoing side's path is appended reversed so it runs away
            // from the junction. A direction that is not a single N/E/S/W letter adds nothing.
            var convertedDirection = ConvertToLocalDirection(incomingDirection, -1 * rotation);
            switch (convertedDirection)
                {
                    case "N":
                        pathPoints = new List<Vector3Int>(NorthPathPositions);
                        break;
                    case "E":
                        pathPoints = new List<Vector3Int>(EastPathPositions);
                        break;
                    case "S":
                        pathPoints = new List<Vector3Int>(SouthPathPositions);
                        break;
                    case "W":
                        pathPoints = new List<Vector3Int>(WestPathPositions);
                        break;
                }

                var outgoingTilePath = new List<Vector3Int>();
                convertedDirection = ConvertToLocalDirection(outgoingDirection, -1 * rotation);
                switch (convertedDirection)
                {
                    case "N":
                        outgoingTilePath = new List<Vector3Int>(NorthPathPositions);
                        break;
                    case "E":
                        outgoingTilePath = new List<Vector3Int>(EastPathPositions);
                        break;
                    case "S":
                        outgoingTilePath = new List<Vector3Int>(SouthPathPositions);
                        break;
                    case "W":
                        outgoingTilePath = new List<Vector3Int>(WestPathPositions);
                        break;
                }

                outgoingTilePath.Reverse();
                pathPoints.AddRange(outgoingTilePath);
            
            for (int i = 0; i < pathPoints.Count; i++)
            {
                pathPoints[i] = offset + ConvertToLocalPosition(pathPoints[i].x, pathPoints[i].y, areaSize, -1 * rotation);
            }
        }

        return pathPoints;
    }

    /// <summary>
    /// Turns a compass letter by whole quarter turns clockwise. For example, "N" at -90 becomes
    /// 270, and index 1+3=4 gives "W"; "E" at 90 gives index 3, which is "S". Anything not in the
    /// list, such as "" or "NS", returns "".
    /// </summary>
    private string ConvertToLocalDirection(string direction, int rotation)
    {
        // Index 0 is filler so that N..W sit at 1..4 and one wrap by subtracting 4 keeps the index
        // in range.
        var directions = new List<string>() { "X", "N", "E", "S", "W" };
        if (!directions.Contains(direction)) //First entry shouldn't be used, or if the direction isn't contained
        {
            return "";
        }
        
        if (rotation == 0)
        {
            return direction;
        }

        if (rotation > 360)
        {
            rotation -= 360;
        }
        else if (rotation < 0)
        {
            rotation = 360 + rotation;
        }
        
        // Rotation is assumed to be a multiple of 90 here; other values are truncated by the
        // integer division.
        var index = directions.IndexOf(direction) + (rotation / 90);
        if (index > 4)
        {
            index -= 4;
        }

        return directions[index];
    }
}
