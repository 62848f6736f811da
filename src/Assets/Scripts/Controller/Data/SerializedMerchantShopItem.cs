/*
 * Serializable record of one merchant shop entry, keeping type, rarity and monster as integers and
 * its affixes as SerializablePerk values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableMerchantShopItem
{
	[SerializeField] public int ID = -1;
	[SerializeField] public int ShopItemType;
	[SerializeField] public int MonsterID = -1;
	[SerializeField] public bool IsDiscounted;
    [SerializeField] public int ShopItemRarity;
    [SerializeField] public int AffixCount;
	[SerializeField] public int Price;
    [SerializeField] public List<SerializablePerk> Affixes = new List<SerializablePerk>();

	/// <summary>
	/// Sets every field except Affixes, which stays the empty list from its initializer; when no
	/// monster is given, MonsterID keeps -1.
	/// </summary>
	public SerializableMerchantShopItem(int id, int shopitemType, bool discounted, int shopItemRarity, int monsterID = -1, int affixCount = 0, int price = 0)
	{
		this.ID = id;
		this.ShopItemType = shopitemType;
		this.IsDiscounted = discounted;
		this.ShopItemRarity = shopItemRarity;
		this.MonsterID = monsterID;
		this.AffixCount = affixCount;
		this.Price = price;
	}
}
