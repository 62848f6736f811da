/*
 * Chest save state that adds a rarity as an int and an unlocked flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableChestInteractable : SerializableInteractable
{
	[SerializeField] public int Rarity;
	[SerializeField] public bool IsUnlocked;
}
