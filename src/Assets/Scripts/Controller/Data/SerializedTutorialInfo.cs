/*
 * Saves whether one tutorial entry has already happened.
 */
using System;
using UnityEngine;


[Serializable]
public class SerializableTutorialInfo
{
	[SerializeField] public bool Happened;
}
