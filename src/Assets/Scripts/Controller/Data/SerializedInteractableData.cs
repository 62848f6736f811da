/*
 * Groups the interactables of a saved level into nine typed lists, one per kind, so each kind
 * keeps its own serializable shape. Dialogue and small events share one record type, as do basic
 * and secret-room interactables, and TotalInteractables adds up the list sizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SerializableInteractablesList
{
	[SerializeField] public List<SerializableInteractable> BasicInteractables = new List<SerializableInteractable>();
	[SerializeField] public List<SerializableChestInteractable> ChestInteractables = new List<SerializableChestInteractable>();
	[SerializeField] public List<SerializableMonsterGroupInteractable> MonsterGroupInteractables = new List<SerializableMonsterGroupInteractable>();
	[SerializeField] public List<SerializableDialogueInteractable> SmallEventInteractables = new List<SerializableDialogueInteractable>();
	[SerializeField] public List<SerializableDialogueInteractable> DialogueInteractables = new List<SerializableDialogueInteractable>();
	[SerializeField] public List<SerializableAetherSpringInteractable> AetherSpringInteractables = new List<SerializableAetherSpringInteractable>();
	[SerializeField] public List<SerializableMerchantInteractable> MerchantInteractable = new List<SerializableMerchantInteractable>();
	[SerializeField] public List<SerializableMonsterShrineInteractable> MonsterShrineInteractable = new List<SerializableMonsterShrineInteractable>();
	[SerializeField] public List<SerializableInteractable> SecretRoomInteractables = new List<SerializableInteractable>();

	/// <summary>
	/// Sums all nine list counts. The initializers start each list empty, so a new instance gives
	/// 0, and one with 2 chests and 3 dialogues gives 5.
	/// </summary>
	public int TotalInteractables => BasicInteractables.Count + ChestInteractables.Count + MonsterGroupInteractables.Count +
				   SmallEventInteractables.Count + DialogueInteractables.Count + AetherSpringInteractables.Count + MerchantInteractable.Count + MonsterShrineInteractable.Count +
				   SecretRoomInteractables.Count;
}
