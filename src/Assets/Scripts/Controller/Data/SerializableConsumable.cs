/*
 * Saved consumable with its ID, current charges and additional max charges, all set by its one
 * constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableConsumable
{
	[SerializeField] public int ID;
	[SerializeField] public int Charges;
	[SerializeField] public int AdditionalMaxCharges;

	public SerializableConsumable(int id, int charges, int additionalMaxCharges)
	{
		ID = id;
		Charges = charges;
		AdditionalMaxCharges = additionalMaxCharges;
	}
}
