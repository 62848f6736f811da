/*
 * Dialogue interactable save state: an amount and the ID of the selected NPC.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableDialogueInteractable : SerializableInteractable
{
	[SerializeField] public int Amount;
	[SerializeField] public int SelectedNPCID;
}
