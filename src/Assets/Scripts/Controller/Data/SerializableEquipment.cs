/*
 * Saved equipment: an ID that defaults to -1, a float multiplier and a list of perk affixes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableEquipment
{
	[SerializeField] public int ID = -1;
	[SerializeField] public float Multiplier;
	[SerializeField] public List<SerializablePerk> Affixes = new List<SerializablePerk>();
}
