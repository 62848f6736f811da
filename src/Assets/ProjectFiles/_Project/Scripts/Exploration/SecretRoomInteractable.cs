/*
 * Switches a secret room between a decoy state and an unlocked state. Props handed to
 * AssignAsDecoy and AssignAsContent are collected into two lists. SetUpRoom shows the decoys and
 * hides the content. Unlocking reverses that, marks the room on the minimap, hides the HUD
 * indicator and strips the decoy from every secret room interactable on the map. WasUsedUp is
 * saved, and on load it picks which of the two states to rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class SecretRoomInteractable : FollowerInteractable
{
	private List<GameObject> allDecoyProps = new List<GameObject>();
	private List<GameObject> allContentProps = new List<GameObject>();

	[Space]
	[SerializeField] private GameObject DecoyPropsParent;
	[SerializeField] private GameObject ContentPropsParent;
	[SerializeField] private GameObject DecoyCollider;
	[SerializeField] private GameObject SecretRoomNotification;


	public void SetUpRoom()
	{
		SetActive(allDecoyProps, true);
		SetActive(allContentProps, false);
	}
	public override bool CanBeInteracted()
	{
		return !WasUsedUp;
	}
	protected override void StartInteraction()
	{
		base.StartInteraction();
		UnlockSecret();
		PlayerFollower.Instance.ReturnToPlayer();
		WasUsedUp = true;
	}

	
	public void UnlockSecret()
	{
		WasUsedUp = true;
		
		Minimap.Instance.AddSecretRoomPositions();
		DisableDecoy();
		EnableContent();
		UnlockAlternativeEntry();
		ExplorationHUD.Instance.SetSecretRoomIndicator(false);
	}


	/// <summary>
	/// Only a follower collider touching this object's CircleCollider2D counts as entering the
	/// interaction zone.
	/// </summary>
	public void CheckForInteraction(Collider2D followerMonster)
	{
		if(GetComponent<CircleCollider2D>().IsTouching(followerMonster))
		{
			OnEnterInteractionZone(followerMonster);
		}
	}
	public bool IsInPlayerAreaOrAdjacentArea()
	{
		// A player on a height is looked up 3 units lower, as is the interactable when its z is
		// above 0; a raised player at y 10 is mapped from y 7.
		Vector3Int nodePosition = LevelGenerator.Instance.Map.WorldPositionToDataPosition(
			(PlayerMovementController.Instance.transform.position)
			- (Vector3Int.up * (PlayerMovementController.Instance.IsOnHeight ? 3 : 0)));

		TilemapArea playerArea = LevelGenerator.Instance.Map.GetArea(nodePosition);

		Vector3Int interactablePosition = LevelGenerator.Instance.Map.WorldPositionToDataPosition(
			(transform.position)
			- (Vector3.up * (transform.position.z > 0 ? 3 : 0)));

		TilemapArea interactableArea = LevelGenerator.Instance.Map.GetArea(interactablePosition);

		// True when both lie in the same area or the interactable's area lists the player's area
		// as a neighbor.
		return interactableArea == playerArea || interactableArea.neighbors.Contains(playerArea);
	}

	public void AssignAsDecoy(List<GameObject> props)
	{
		for (int i = 0; i < props.Count; i++)
		{
			GameObject prop = props[i];
			allDecoyProps.Add(prop);
		}
	}
	public void AssignAsContent(List<GameObject> props)
	{
		for (int i = 0; i < props.Count; i++)
		{
			GameObject prop = props[i];
			allContentProps.Add(prop);
		}
	}

	private void UnlockAlternativeEntry()
	{
		// Marking every room used also makes CanBeInteracted false for the other entries.
		foreach(SecretRoomInteractable secretRoomInteractable in LevelGenerator.Instance.Map.SecretRoomInteractables)
		{
			secretRoomInteractable.DisableDecoy();
			secretRoomInteractable.WasUsedUp = true;
		}
	}

	private void DisableDecoy()
	{
		SetActive(allDecoyProps, false);
		Destroy(DecoyCollider);
		SecretRoomNotification.SetActive(false);
	}
	private void EnableContent()
	{
		SetActive(allContentProps, true);
	}
	private void SetActive(List<GameObject> props, bool isActive)
	{
		for (int i = 0; i <= props.Count -1; i++)
		{
			GameObject prop = props[i];
			// The visibility component is added on first use, so props need not carry it
			// beforehand.
			if (prop.GetComponent<PropVisibilityManagerAdjustment>() == null)
			{
				prop.AddComponent<PropVisibilityManagerAdjustment>();
			}
			prop.GetComponent<PropVisibilityManagerAdjustment>().IsVisible = isActive;
			prop.SetActive(isActive);
		}
	}

	public override void LoadInteraction(SerializableInteractable loadedData)
	{
		if (loadedData.WasUsedUp)
		{
			UnlockSecret();
		}
		else
		{
			SetUpRoom();
		}
	}

	public override void SaveInteraction(GameData data)
	{
		SerializableInteractable secretRoom = new SerializableInteractable();
		secretRoom.WasUsedUp = WasUsedUp;
		data.Interactables.SecretRoomInteractables.Add(secretRoom);
	}
}
