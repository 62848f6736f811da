/*
 * A Unity component that describes a hand-built map area. It holds the area's tilemap layers,
 * optional prefab and event objects, a list of path points for each side, flags for which of the
 * four sides are open, and a list of purpose slots. The open-side flags become an ordered subset
 * of "NESW", and that string picks a shape type by the same rules TilemapArea uses. A route
 * through the area is the incoming side's points followed by the outgoing side's points in
 * reverse. Each PurposeList is one slot offering alternative purposes, and MatchesPurpose uses up
 * one slot per required purpose.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PremadeArea : MonoBehaviour
{
    [Header("References")]
    public Tilemap TerrainTilemap;
    public Tilemap PropBlockedTilemap;
    public Tilemap ShadowFillTilemap;
    public Tilemap Walls1Tilemap;
    public Tilemap Walls2Tilemap;
    public Tilemap HeightEdgeTilemap;
    public Tilemap HeightTerrainTilemap;
    public Tilemap SecretRoomAreaTilemap;
    public GameObject ParentPrefab;
    public GameObject SmallEventGO;
    public TilemapHeightData.HeightData HeightData;
    public TilemapSubbiome AssignedSubbiome;
    public GameObject AreaParticle;
    public MonsterGroup Encounter;
    public bool HasCustomSpawnPosition;
    public Vector3 CustomSpawnPosition;
    public List<Vector3Int> NorthPathPositions;
    public List<Vector3Int> EastPathPositions;
    public List<Vector3Int> SouthPathPositions;
    public List<Vector3Int> WestPathPositions;

    [Header("Secret")]
    public GameObject DecoyProps;
    public GameObject ContentProps;

    [Header("Connections")]
    [SerializeField] private bool northConnection;
    [SerializeField] private bool eastConnection;
    [SerializeField] private bool southConnection;
    [SerializeField] private bool westConnection;


    [Header("Settings")]
    public List<PurposeList> Purposes = new List<PurposeList>();

    /// <summary>
    /// Appends letters in N, E, S, W order, so a given set of flags always yields the same string:
    /// north plus south gives "NS", never "SN". With no flags set the result is empty.
    /// </summary>
    public string GetConnections()
    {
        string connections = "";
        if (northConnection)
        {
            connections += "N";
        }
        if (eastConnection)
        {
            connections += "E";
        }
        if (southConnection)
        {
            connections += "S";
        }
        if (westConnection)
        {
            connections += "W";
        }
        return connections;
    }

    /// <summary>
    /// Maps the number of open sides to a shape: one side gives O, two opposite sides give I, two
    /// adjacent sides give L, three give T and four give X. Zero sides gives Unassigned. Because
    /// GetConnections orders the letters, "NS" and "EW" are the only two-letter strings that mean
    /// opposite sides.
    /// </summary>
    public TilemapArea.ShapeType DetermineShapeType()
    {
        string connections = GetConnections();
        switch (connections.Length)
        {
            case 1:
                return TilemapArea.ShapeType.O;
            case 2:
                if (connections == "NS" || connections == "EW")
                {
                    return TilemapArea.ShapeType.I;
                }
                else
                {
                    return TilemapArea.ShapeType.L;
                }
            case 3:
                return TilemapArea.ShapeType.T;
            case 4:
                return TilemapArea.ShapeType.X;
            default:
                return TilemapArea.ShapeType.Unassigned;
        }
    }

    /// <summary>
    /// With both directions empty, returns the first non-empty side list in N, E, S, W order,
    /// handing back the stored list itself. If all four lists are empty it falls through and
    /// returns an empty list. Otherwise the result is the incoming points followed by the outgoing
    /// points reversed: incoming "W" [a,b] and outgoing "E" [c,d] give [a,b,d,c]. An unrecognised
    /// direction adds nothing.
    /// </summary>
    public List<Vector3Int> GetPathPoints(string incomingDirection = "", string outgoingDirection = "")
    {
        if (incomingDirection == "" && outgoingDirection == "")
        {
            if (NorthPathPositions.Count > 0)
            {
                return NorthPathPositions;
            }
            if (EastPathPositions.Count > 0)
            {
                return EastPathPositions;
            }
            if (SouthPathPositions.Count > 0)
            {
                return SouthPathPositions;
            }
            if (WestPathPositions.Count > 0)
            {
                return WestPathPositions;
            }
        }
        List<Vector3Int> pathPoints = new List<Vector3Int>();
        pathPoints.AddRange(GetPathPointsOfDirection(incomingDirection));
        // Copies the list before reversing so the serialized outgoing list keeps its stored order.
        List<Vector3Int> outgoingPoints = new List<Vector3Int>(GetPathPointsOfDirection(outgoingDirection));
        outgoingPoints.Reverse();
        pathPoints.AddRange(outgoingPoints);
        return pathPoints;
    }

    /// <summary>
    /// Each required purpose takes the first remaining slot that offers it, and that slot is then
    /// removed so it cannot satisfy a second requirement. The choice is first-fit and never goes
    /// back to try another assignment. Returns false as soon as no slots remain or none of the
    /// remaining slots offers the wanted purpose. An empty requirement list returns true.
    /// </summary>
    public bool MatchesPurpose(List<TilemapArea.TilemapAreaPurpose> requiredPurposes)
    {
        // Works on a copy so that removing used slots leaves the serialized Purposes list
        // unchanged.
        List<PurposeList> availiblePurposesList = new List<PurposeList>(Purposes);
        foreach (var PurposeWanted in requiredPurposes)
        {
            if (availiblePurposesList.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < availiblePurposesList.Count; i++)
            {
                if (availiblePurposesList[i].ContainsPurpose(PurposeWanted))
                {
                    availiblePurposesList.RemoveAt(i);
                    break;
                }
                else if (i == availiblePurposesList.Count - 1)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Searches the slots in order and returns the props of the first option with this purpose.
    /// Returns null when no option matches.
    /// </summary>
    public GameObject GetAdditionalPurposeProps(TilemapArea.TilemapAreaPurpose purpose)
    {
        foreach (var Purpose in Purposes)
        {
            foreach (var PurposeOption in Purpose.PurposeOptions)
            {
                if (PurposeOption.Purpose == purpose)
                {
                    return PurposeOption.AdditionalProps;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Checks every option in every slot, without the slot use-up that MatchesPurpose applies.
    /// </summary>
    public bool ContainsPurpose(TilemapArea.TilemapAreaPurpose purpose)
    {
        for (int i = 0; i < Purposes.Count; i++)
        {
            for (int j = 0; j < Purposes[i].PurposeOptions.Count; j++)
            {
                if (Purposes[i].PurposeOptions[j].Purpose == purpose)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// An empty or unknown direction gives a new empty list, which lets GetPathPoints pass an unset
    /// direction.
    /// </summary>
    private List<Vector3Int> GetPathPointsOfDirection(string direction)
    {
        switch (direction)
        {
            case "N":
                return NorthPathPositions;
            case "E":
                return EastPathPositions;
            case "S":
                return SouthPathPositions;
            case "W":
                return WestPathPositions;
            default:
                return new List<Vector3Int>();
        }
    }

    [System.Serializable]
    public class PurposeOption
    {
        public TilemapArea.TilemapAreaPurpose Purpose;
        public GameObject AdditionalProps;
    }

    [System.Serializable]
    public class PurposeList
    {
        public List<PurposeOption> PurposeOptions = new List<PurposeOption>();

        public bool ContainsPurpose(TilemapArea.TilemapAreaPurpose requiredPurpose)
        {
            return PurposeOptions.Any(x => x.Purpose == requiredPurpose);
        }
    }
}
