/*
 * Saves one perk slot's disabled flag and multiplier; SerializableMonster stores these by list
 * position.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializablePerkInfos
{
	[SerializeField] public bool IsDisabled;
	[SerializeField] public float Multiplier;

    public SerializablePerkInfos(bool isDisabled, float multiplier)
    {
        IsDisabled = isDisabled;
        Multiplier = multiplier;
    }
}
