/*
 * Saved boon: its ID and a combat count, both plain ints.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableBoon
{
	[SerializeField] public int ID;
	[SerializeField] public int CombatCount;
}
