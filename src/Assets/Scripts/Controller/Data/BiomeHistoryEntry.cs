using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One biome visited in the current run, with the zones (map bubbles) the player went through. Shown by the end of run menu.
/// </summary>
[Serializable]
public class BiomeHistoryEntry
{
	[SerializeField] public EArea Biome;
	[SerializeField] public int MaxZones;
	[SerializeField] public List<ZoneHistoryData> ZoneHistory = new List<ZoneHistoryData>();
}
