/*
 * Collects monster history events for one zone, tagged by its portal customization type, in the
 * order AddEvent receives them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZoneHistoryData
{
	public EPortalCustomization ZoneType;
	public List<MonsterHistoryEvent> MonsterHistory = new List<MonsterHistoryEvent>();

	public void AddEvent(MonsterHistoryEvent monsterHistoryEvent)
	{
		MonsterHistory.Add(monsterHistoryEvent);
	}
}
