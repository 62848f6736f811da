/*
 * Records one meta upgrade by its ID for saving.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableMetaUpgrade
{
	[SerializeField] public int ID;
}
