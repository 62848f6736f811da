using System;
using UnityEngine;

/// <summary>
/// Saved state of an interactable on the current map bubble. Interactables with more state derive from it.
/// </summary>
[Serializable]
public class SerializableInteractable
{
	[SerializeField] public bool WasUsedUp;
}
