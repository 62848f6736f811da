/*
 * Stores, for each connection shape of a tile area, an optional tilemap variant and which sides of
 * it are raised. Callers can filter the variants by whether a given side is raised. The filter
 * helpers first rebuild the list of variants, keeping only those with a tilemap assigned. The
 * editor gizmo then draws externally supplied cell positions for whichever variant's tilemap is
 * active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilemapHeightData : MonoBehaviour
{
   #region Serializable Classes

    [Serializable]
    public class HeightData
    {
        public Tilemap Tilemap;
        public bool NorthHeight;
        public bool EastHeight;
        public bool SouthHeight;
        public bool WestHeight;
        public int NumberOfConnectors;

        /// <summary>
        /// Returns whether height is set high for the parameter direction
        /// </summary>
        /// <param name="direction"> has to be one of 'N', 'E', 'S', 'W'</param>
        public bool IsHeight(string direction)
        {
            switch (direction)
            {
                case("N"):
                    return NorthHeight;
                case("E"):
                    return EastHeight;
                case("S"):
                    return SouthHeight;
                case("W"):
                    return WestHeight;
            }

            return false;
        }

        public List<string> GetHeightDataDirections()
        {
            var heightDirections = new List<string>();
            if (NorthHeight)
            {
                heightDirections.Add("N");
            }

            if (EastHeight)
            {
                heightDirections.Add("E");
            }

            if (SouthHeight)
            {
                heightDirections.Add("S");
            }

            if (WestHeight)
            {
                heightDirections.Add("W");
            }

            return heightDirections;
        }

        public int HeightCount()
        {
            return GetHeightDataDirections().Count;
        }

        /// <summary>
        /// Builds a key from the connector count and the raised sides: two connectors with north
        /// and south raised give "2_NS", and zero connectors give just "0" whatever the flags are.
        /// </summary>
        public override string ToString()
        {
            string output = NumberOfConnectors.ToString();
            if (NumberOfConnectors == 0)
            {
                return output;
            }

            output += "_";
            if (NorthHeight)
            {
                output += "N";
            }

            if (EastHeight)
            {
                output += "E";
            }

            if (SouthHeight)
            {
                output += "S";
            }

            if (WestHeight)
            {
                output += "W";
            }

            return output;
        }
    }
    #endregion
    #region Zero & Full Connection
    [Header("Zero & Full Connection")]
    public HeightData ZeroC_Data = new HeightData();
    public HeightData FullC_Data = new HeightData();
    #endregion
    
    #region One Connection
    [Header("One Connection")]
    public HeightData OneC_N_Data = new HeightData();
    public HeightData OneC_E_Data = new HeightData();
    public HeightData OneC_S_Data = new HeightData();
    public HeightData OneC_W_Data = new HeightData();
    #endregion
    
    #region Two Connections
    [Header("Two Connections")]
    public HeightData TwoN_S_Data = new HeightData();
    public HeightData TwoE_W_Data = new HeightData();
    public HeightData TwoE_S_Data = new HeightData();
    public HeightData TwoN_W_Data = new HeightData();
    public HeightData TwoS_W_Data = new HeightData();
    public HeightData TwoN_E_Data = new HeightData();
    #endregion
    
    #region Three Connections
    [Header("Three Connections")]
    public HeightData ThreeE_S_W_Data = new HeightData();
    public HeightData ThreeN_S_W_Data = new HeightData();
    public HeightData ThreeN_E_W_Data = new HeightData();
    public HeightData ThreeN_E_S_Data = new HeightData();
    #endregion

    private List<HeightData> allHeightData;

    /// <summary>
    /// Returns variants whose flag for the given side equals hasToBeHeight. An unknown direction
    /// returns an empty list rather than all variants.
    /// </summary>
    public List<HeightData> GetMatchingHeightData(string directionToCheck, bool hasToBeHeight)
    {
        AssignAllHeightData();
        switch (directionToCheck)
        {
            case "N":
                return allHeightData.FindAll(x => x.NorthHeight == hasToBeHeight);
            case "E":
                return allHeightData.FindAll(x => x.EastHeight == hasToBeHeight);
            case "S":
                return allHeightData.FindAll(x => x.SouthHeight == hasToBeHeight);
            case "W":
                return allHeightData.FindAll(x => x.WestHeight == hasToBeHeight);
        }

        return new List<HeightData>();
    }
    
    
    public List<HeightData> GetNonMatchingHeightData(string directionToCheck, bool hasToBeHeight)
    {
        AssignAllHeightData();
        switch (directionToCheck)
        {
            case "N":
                return allHeightData.FindAll(x => x.NorthHeight != hasToBeHeight);
            case "E":
                return allHeightData.FindAll(x => x.EastHeight != hasToBeHeight);
            case "S":
                return allHeightData.FindAll(x => x.SouthHeight != hasToBeHeight);
            case "W":
                return allHeightData.FindAll(x => x.WestHeight != hasToBeHeight);
        }

        return new List<HeightData>();
    }

    /// <summary>
    /// Returns the cached list field itself, which the next call to any of these methods replaces
    /// rather than changes.
    /// </summary>
    public List<HeightData> GetAllAvailableHeightData()
    {
        AssignAllHeightData();
        return allHeightData;
    }

    /// <summary>
    /// Rebuilt on every query so that tilemaps assigned or removed in the inspector are picked up.
    /// Entries are kept only where Unity's implicit bool on Tilemap is true, meaning it is set and
    /// not destroyed.
    /// </summary>
    private void AssignAllHeightData()
    {
        allHeightData = new List<HeightData>()
        {
            ZeroC_Data, FullC_Data, OneC_N_Data, OneC_E_Data, OneC_S_Data, OneC_W_Data, TwoN_S_Data, TwoE_W_Data,
            TwoE_S_Data, TwoN_W_Data, TwoS_W_Data, TwoN_E_Data, ThreeE_S_W_Data, ThreeN_S_W_Data,
            ThreeN_E_W_Data, ThreeN_E_S_Data
        };
        
        allHeightData = allHeightData.FindAll(x => x.Tilemap);
    }

    /// <summary>
    /// Keys are HeightData references, so positions are found only for the same instances held in
    /// the fields above.
    /// </summary>
    private Dictionary<HeightData, HashSet<Vector3Int>> gizmoPositions = new Dictionary<HeightData, HashSet<Vector3Int>>();

    public void SetGizmoPositions(Dictionary<HeightData, HashSet<Vector3Int>> positions)
    {
        gizmoPositions = positions;
    }

    public void ClearGizmos()
    {
        gizmoPositions.Clear();
    }
    
    private void OnDrawGizmos()
    {
        // allHeightData stays null until one of the query methods has run, so nothing is drawn
        // before then.
        if (allHeightData == null)
        {
            return;
        }

        HeightData currentHeightData = null;
        // If several variants' tilemaps are active, the last one in list order wins.
        foreach (var heightData in allHeightData)
        {
            if (heightData.Tilemap.gameObject.activeSelf)
            {
                currentHeightData = heightData;
            }
        }

        Gizmos.color = Color.blue;
        if (currentHeightData != null && gizmoPositions.ContainsKey(currentHeightData))
        {
            foreach (var position in gizmoPositions[currentHeightData])
            {
                // Cells are drawn 32 units apart, centred by the half-cell offset, as cubes 16
                // units wide.
                Gizmos.DrawCube(32 * ((Vector3)position + (Vector3.one / 2)), 16*Vector3.one);
            }
        }
    }
}
