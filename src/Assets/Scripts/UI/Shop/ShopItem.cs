/*
 * Wraps an item offered in the shop with its type, rarity, prices and stock, and turns its
 * type-specific data into shop text. The constructor fixes both prices up front and Price picks
 * one by the discount flag. GetItemType, GetID and GetDescription switch on ItemType and cast
 * ItemInstance to the matching concrete class, so the two must agree or the cast throws.
 * ShopItemIcon pairs a shop item type with its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem
{
    /// <summary>
    /// SerializeReference lets Unity store this interface-typed field by the concrete type of the
    /// object assigned to it.
    /// </summary>
    [SerializeReference]
    public IMenuListDisplayable ItemInstance;
    public ShopItemType ItemType;

    public ERarity ItemRarity;
    public int OriginalPrice;
    public int DiscountedPrice;
    public bool IsDiscounted;
    public int AmountInStock {get; set;}

    public int Price
    {
        get {
            // The discounted price is always computed, but it is only charged while IsDiscounted
            // is set.
            return IsDiscounted ? DiscountedPrice : OriginalPrice;
        }
    }
    public ShopItem(IMenuListDisplayable itemInstance, ShopItemType itemType, ERarity rarity, int basePrice, bool isDiscounted, float discount)
    {
        ItemInstance = itemInstance;
        ItemType = itemType;
        OriginalPrice = basePrice;
        // The discount is a fraction and the result rounds up, e.g. 99 with 0.25 gives 74.25,
        // stored as 75.
        DiscountedPrice = Mathf.CeilToInt(OriginalPrice * (1 - discount));
        IsDiscounted = isDiscounted;
        ItemRarity = rarity;
        // Every branch of GetAmountInStock returns 1, so each shop item starts with one in stock.
        AmountInStock = GetAmountInStock(itemInstance, itemType);
    }
    public string GetName()
    {
        return ItemInstance.GetName();
    }

    public string GetItemType()
    {
        switch (ItemType)
        {
            case ShopItemType.Equipment:
                return Loca.TEXT("Equipment");
            case ShopItemType.MonsterSoul:
                return Loca.TEXT("Soul");
            case ShopItemType.Consumable:
                return Loca.TEXT("Consumable");
            case ShopItemType.Exp:
                return Loca.TEXT("Exp");
            case ShopItemType.BlankMemento:
                return Loca.TEXT("Blank Memento");
            default:
                return Loca.TEXT("Other");
        }
    }

    public int GetID()
    {
        switch (ItemType)
        {
            case ShopItemType.Equipment:
                return ((EquipmentInstance)ItemInstance).Equipment.ID;
            case ShopItemType.MonsterSoul:
                return ((MonsterSoul)ItemInstance).ID;
            case ShopItemType.Consumable:
                return ((ConsumableInstance)ItemInstance).Consumable.ID;
            case ShopItemType.Exp:
                return ((BaseItemInstance)ItemInstance).Source.ID;
            case ShopItemType.BlankMemento:
                return ((BlankMemento)ItemInstance).ID;
            default:
                // Types without a case log a warning and return -1 as the ID.
                Debug.LogWarning("Can't access ID of shop item with the type: " + ItemType.ToString() + " ");
                return -1;
        } 
    }

    public string GetDescription()
    {
        switch (ItemType)
        {
            case ShopItemType.Equipment:
                string equipmentDescription = ((EquipmentInstance)ItemInstance).Equipment.GetDescription((EquipmentInstance)ItemInstance);
                // Only equipment and consumable text get keyword coloring; the other types return
                // their info text as is.
                KeywordManager.Instance.FindAndColorizeKeywords(ref equipmentDescription);
                return equipmentDescription;
            case ShopItemType.MonsterSoul:
                return ((MonsterSoul)ItemInstance).GetInfoText();
            case ShopItemType.Consumable:
                string consumableDescription = ((ConsumableInstance)ItemInstance).GetInfoText();
                KeywordManager.Instance.FindAndColorizeKeywords(ref consumableDescription);
                return consumableDescription;
            case ShopItemType.Exp:
                return ((BaseItemInstance)ItemInstance).GetInfoText();
            case ShopItemType.BlankMemento:
                return ((BlankMemento)ItemInstance).GetInfoText();
            default:
                return ItemInstance.GetInfoText();
        } 
    }

    int GetAmountInStock(IMenuListDisplayable itemInstance, ShopItemType itemType)
    {
        switch (ItemType)
        {
            case ShopItemType.Equipment:
                return 1;
            case ShopItemType.MonsterSoul:
                return 1;
            case ShopItemType.Consumable:
                return 1;
            default:
                return 1;
        } 
    }
}

/// <summary>
/// Serializable so Unity can show and store these pairs in inspector fields.
/// </summary>
[System.Serializable]
public class ShopItemIcon
{
    public ShopItemType ItemType;
    public Sprite ItemIcon;
}
