/*
 * Pairs a perk ID with its multiplier, for monster perks, equipment affixes and shop affixes.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializablePerk
{
	[SerializeField] public int ID;
	[SerializeField] public float Multiplier;

	public SerializablePerk(int id, float multiplier)
	{
		ID = id;
		Multiplier = multiplier;
	}
}
