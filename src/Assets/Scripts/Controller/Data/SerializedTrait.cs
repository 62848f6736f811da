/*
 * Records a learned trait by its ID, as SerializableMonster saves it.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableTrait
{
	[SerializeField] public int ID;
}
