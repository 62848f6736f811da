/*
 * Saved action: its ID plus two flags that Unity serializes.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableAction
{
	[SerializeField] public int ID;
	[SerializeField] public bool IsTemporary;
	[SerializeField] public bool IsBreachTheVoid;
}
