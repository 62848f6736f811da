/*
 * Monster shrine save state: the mementos it holds and how many rerolls were used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableMonsterShrineInteractable : SerializableInteractable
{
	[SerializeField] public List<SerializableMemento> SerializableMementos = new List<SerializableMemento>();
	[SerializeField] public int RerollsUsed;
}
