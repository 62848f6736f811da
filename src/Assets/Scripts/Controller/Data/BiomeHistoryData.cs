using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The route of the current run: biomes, their zones and what happened to the monsters in each zone.
/// </summary>
[Serializable]
public class BiomeHistoryData
{
	[SerializeField] public List<BiomeHistoryEntry> Entries = new List<BiomeHistoryEntry>();

	/// <summary>
	/// Starts a new biome entry when the player entered another biome; the same biome only updates its zone count.
	/// </summary>
	public void AddBiome(EArea biome, int maxZones)
	{
		if (Entries.Count > 0 && Entries[Entries.Count - 1].Biome == biome)
		{
			Entries[Entries.Count - 1].MaxZones = maxZones;
			return;
		}

		Entries.Add(new BiomeHistoryEntry()
		{
			Biome = biome,
			MaxZones = maxZones,
		});
	}

	public void AddZone(MapBubble mapBubble)
	{
		AddZone(mapBubble.Customization);
	}

	public void AddZone(EPortalCustomization zoneType)
	{
		if (Entries.Count == 0)
		{
			Debug.LogWarning("Biome History: trying to add a zone without a biome.");
			return;
		}

		Entries[Entries.Count - 1].ZoneHistory.Add(new ZoneHistoryData()
		{
			ZoneType = zoneType,
		});
	}

	/// <summary>
	/// Adds the event to the zone the player is currently in.
	/// </summary>
	public void AddMonsterEvent(MonsterHistoryEvent monsterEvent)
	{
		if (Entries.Count == 0)
		{
			Debug.LogWarning("Biome History: trying to add a monster event without a biome.");
			return;
		}

		List<ZoneHistoryData> zones = Entries[Entries.Count - 1].ZoneHistory;
		if (zones.Count == 0)
		{
			zones.Add(new ZoneHistoryData());
		}

		zones[zones.Count - 1].AddEvent(monsterEvent);
	}
}
