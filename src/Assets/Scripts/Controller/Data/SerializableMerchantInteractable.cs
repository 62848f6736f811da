/*
 * Merchant save state: the shop items it offers, in a list that starts out empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableMerchantInteractable : SerializableInteractable
{
	[SerializeField] public List<SerializableMerchantShopItem> MerchantItems = new List<SerializableMerchantShopItem>();
}
