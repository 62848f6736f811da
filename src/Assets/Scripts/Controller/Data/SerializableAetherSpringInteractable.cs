/*
 * Interactable save state that adds an element, stored as an int.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableAetherSpringInteractable : SerializableInteractable
{
	[SerializeField] public int Element;
}
