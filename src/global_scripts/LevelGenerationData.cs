/*
 * Serializable settings pairing a room placement type with area purposes and a start-distance
 * range, plus a copy constructor.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AreaPurposeSettings
{
    public enum RoomType
    {
        Default,
        Entry,
        Path,
        Branch,
        Loop,
        Exit,
        Furthest,
        ThreeAreaLoop
    }

    public AreaPurposeSettings(AreaPurposeSettings settings)
    {
        // A fresh list, filled item by item, keeps the copy's Purposes independent of the source
        // list.
        Purposes = new List<TilemapArea.TilemapAreaPurpose>();

        for (int i = 0; i < settings.Purposes.Count; i++)
        {
            Purposes.Add(settings.Purposes[i]);
        }
        
        Placement = settings.Placement;
        MinDistanceFromStart = settings.MinDistanceFromStart;
        MaxDistanceFromStart = settings.MaxDistanceFromStart;
    }
    
    /// <summary>
    /// Leaves Purposes as the empty list from its initializer.
    /// </summary>
    public AreaPurposeSettings()
    {
        
    }
    
    public RoomType Placement;
    public List<TilemapArea.TilemapAreaPurpose> Purposes = new();
    public int MinDistanceFromStart;
    public int MaxDistanceFromStart;
}
