/*
 * Plain-number copy of one level-up influence, written and read by SerializableMonster.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableLevelUpInfluence
{
	[SerializeField] public int FavouredTypeID;
	[SerializeField] public float FavouredTypeMultiplier;
	[SerializeField] public int GuaranteedMaverickSkills;
}
