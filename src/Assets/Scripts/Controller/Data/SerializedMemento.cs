/*
 * Saves a memento by its ID, together with its soul flag and shift value.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableMemento
{
	[SerializeField] public int ID;
    [SerializeField] public bool HasSoul;
    [SerializeField] public int Shift;
}
