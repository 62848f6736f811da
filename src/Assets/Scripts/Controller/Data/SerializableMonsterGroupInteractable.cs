/*
 * Monster group save state: three flags for combat start, stagger and height advantage.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableMonsterGroupInteractable : SerializableInteractable
{
	[SerializeField] public bool StartedCombat;
	[SerializeField] public bool GotStaggered;
	[SerializeField] public bool PlayerHadHeightAdvantage;
}
