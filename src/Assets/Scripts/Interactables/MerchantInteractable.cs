/*
 * Builds a merchant's shop stock, either by rolling new items or by restoring them from save data,
 * and sells those items to the player for gold. Awake runs Initialize except on rest sites. When
 * the area has no save data, Initialize seeds the random generator and passes slot counts to
 * GenerateItems, which fills StockedItems through AddStockedItem. SaveInteraction and SaveItem
 * write each stocked item into GameData, and LoadInteraction rebuilds the list through
 * LoadShopItem. StartMerchantInteraction opens the menu through the static currentMerchant.
 * BuyItem checks CanBuyItem, takes the gold, hands the item out by type, reduces stock and raises
 * OnStockedItemsChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class MerchantInteractable : Interactable
{
    [Header("Settings")]
    public float Discount = 0.34f;
    /// <summary>
    /// Base number of items GenerateItems marks as discounted. A skill bonus is added to it, and
    /// the loop stops early once every stocked item is discounted.
    /// </summary>
    public int DiscountedItemAmount = 2;
    /// <summary>
    /// Added to an Exp item's OriginalPrice after each purchase. SaveItem stores the raised price,
    /// so it survives a reload; for example, a price of 20 becomes 25 after one purchase and 30
    /// after two.
    /// </summary>
    public int EXPPriceIncrement = 5;
    [Space]
    public float RareEquipmentChanceTier1 = 0.4f;
    public float EpicEquipmentChanceTier1 = 0.1f;
    [Space]
    public float RareEquipmentChanceTier2 = 0.5f;
    public float EpicEquipmentChanceTier2 = 0.4f;
    [Space]
    public float RareEquipmentChanceTier3 = 0.3f;
    public float EpicEquipmentChanceTier3 = 0.7f;

    [Header("Stock Settings")]
    public int EquipmentSlots = 2;
    public int MonsterSoulSlots = 1;
    public int PlayerConsumableSlots = 1;
    /// <summary>
    /// Compared against a roll between 0 and 1 in Initialize. If the roll is below this chance, the
    /// single soul slot in GenerateItems becomes a blank memento.
    /// </summary>
    public float ChanceForBlankMementoToReplaceOneSoul = 0.25f;

    [Header("References - Assets")]
    public SpriteAnim Animator;
    public AnimationClip MerchantIdle;
    public AnimationClip MerchantStartInteraction;

    [Header("Events")]
    public UnityEvent OnStockedItemsChanged;

    /// <summary>
    /// When true, GenerateItems appends the Exp item only after discounts are assigned, so a
    /// freshly generated Exp item is never discounted.
    /// </summary>
    public bool SellExp = false;

    // Stock
    public List<ShopItem> StockedItems = new List<ShopItem>();

    /// <summary>
    /// Points to the merchant that last ran Initialize. StartMerchantInteraction and
    /// OpenMerchantMenu play animations and open the menu on this merchant rather than on the
    /// current instance.
    /// </summary>
    public static MerchantInteractable currentMerchant;

    public override float TargetingPriorityIncrease => 0.2f;

    /// <summary>
    /// On rest sites nothing runs here, so base.Awake and stock generation wait until other code
    /// calls Initialize.
    /// </summary>
    internal override void Awake()
    {
        // Spawn later on rest site
        if(SceneLoader.Instance.CurrentSceneType != ESceneType.RestSite)
        {
            Initialize();
        }
    }

    public void Initialize()
    {
        currentMerchant = this;
        // base.Awake runs here instead of in the override, so it also happens when a rest-site
        // merchant is initialized later.
        base.Awake();

        OnStockedItemsChanged = new UnityEngine.Events.UnityEvent();

        // Only generate if it's not there (no save data)
        if (SaveFileManager.instance.HasDataOfCurrentArea())
        {
            // If the area already has saved data, nothing is generated, and the stock is expected
            // to come from LoadInteraction.
            return;
        }

        Debug.Log("Merchant: Generating Items");

        // Make sure the monster exists - it doesn't at the start of the game
        if(MonsterManager.Instance.AethermancerMonster == null)
        {
            MonsterManager.Instance.InitializeMonsterManager(true, true);
        }

        // Gets any additional merchant slots from skills
        int additionalMerchantSlots = MonsterManager.Instance.AethermancerMonster.SkillManager.GetAdditionalMerchantSlots();

        // Locals hold the slot counts so that the extra skill slots below never change the
        // serialized fields.
        int equipmentSlots = EquipmentSlots;
        int monsterSoulSlots = MonsterSoulSlots;
        int playerConsumableSlots = PlayerConsumableSlots;

        // Stabilize generation with a seed that will always give the same merchant items
        LevelGenerator.Instance.StabilizeGeneration(-1);

        // This replaces one monster soul with a blank memento
        // It's done before the extra slots so that no extra soul is rolled
        bool replaceOneSoulWithBlankMemento = UnityEngine.Random.Range(0f, 1f) < ChanceForBlankMementoToReplaceOneSoul;

        // After getting the additional ones and stabilizing, now distribute them
        for (int i = 0; i < additionalMerchantSlots; i++)
        {
            // Half/half chance
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                // Each extra slot goes to equipment or to consumables with even odds, and monster
                // souls never gain a slot. For example, three extra slots on base counts of 2 and
                // 1 could end up as 4 equipment and 2 consumables.
                equipmentSlots += 1;
            }
            else
            {
                playerConsumableSlots += 1;
            }
        }

        // Every random call after StabilizeGeneration comes from the seeded sequence: the memento
        // roll, then the slot split, then everything inside GenerateItems. Reordering these calls
        // changes which items a given seed produces.
        GenerateItems(equipmentSlots, monsterSoulSlots, playerConsumableSlots, SellExp, replaceOneSoulWithBlankMemento);
    }

    /// <summary>
    /// WasUsedUp is always written as false, and items are stored in StockedItems order.
    /// </summary>
    public override void SaveInteraction(GameData data)
    {
        // Save its data
        var merchantData = new SerializableMerchantInteractable()
        {
            WasUsedUp = false,
            MerchantItems = new List<SerializableMerchantShopItem>()
        };

        foreach (var item in StockedItems)
        {
            merchantData.MerchantItems.Add(SaveItem(item, data));
        }

        // Add to interactable data
        data.Interactables.MerchantInteractable.Add(merchantData);
    }

    /// <summary>
    /// The cast requires that the saved record is a SerializableMerchantInteractable. The list is
    /// cleared first so that loaded items do not stack on top of items already present.
    /// </summary>
    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        // Cast
        SerializableMerchantInteractable merchantData = (SerializableMerchantInteractable)loadedData;

        // Reset first
        StockedItems.Clear();

        // Create each item
        foreach (SerializableMerchantShopItem merchantShopItem in merchantData.MerchantItems)
        {
            LoadShopItem(merchantShopItem);
        }
    }

    private void LoadShopItem(SerializableMerchantShopItem merchantShopItem)
    {
        // Get ID and type
        Referenceable referenceable = WorldData.Instance.GetReferenceable(merchantShopItem.ID, true);
        // The saved integers are cast straight back to the enums, so the ShopItemType and ERarity
        // values must match the ones SaveItem wrote.
        ShopItemType shopItemType = (ShopItemType)merchantShopItem.ShopItemType;
        ERarity shopItemRarity = (ERarity)merchantShopItem.ShopItemRarity;
        bool isDiscounted = merchantShopItem.IsDiscounted;

        switch (shopItemType)
        {
            // Equipment has to deal with affixes
            case ShopItemType.Equipment:
                Equipment equipment = (Equipment)referenceable;

                // The saved affixes are added to this instance one by one using their stored ID
                // and multiplier, so the item loads with the same affixes it was saved with.
                EquipmentInstance equipmentInstance = new EquipmentInstance(equipment, null, 1f, false);
                foreach (var serializedAffix in merchantShopItem.Affixes)
                {
                    equipmentInstance.Affixes.Add(new PerkInstance(
                        (Perk)WorldData.Instance.GetReferenceable(serializedAffix.ID, true), null, serializedAffix.Multiplier));
                }

                AddStockedItem(new ShopItem(equipmentInstance, shopItemType, shopItemRarity, equipment.Price, isDiscounted, Discount));
                break;

            // Monster souls can be added immediately
            case ShopItemType.MonsterSoul:
                MonsterSoul monsterSoul = (MonsterSoul)referenceable;

                AddStockedItem(new ShopItem(monsterSoul, shopItemType, shopItemRarity, monsterSoul.Price, isDiscounted, Discount));
                break;

            // Consumable
            case ShopItemType.Consumable:
                Consumable consumable = (Consumable)referenceable;

                AddStockedItem(new ShopItem(new ConsumableInstance(consumable), shopItemType, shopItemRarity, consumable.Price, isDiscounted, Discount));
                break;

            // Exp
            case ShopItemType.Exp:
                ExpItem expItem = (ExpItem)referenceable;
                // A saved price of zero means no price was stored, and the Exp item's base price
                // is used instead. For example, a saved 25 stays 25, while a saved 0 falls back to
                // expItem.Price.
                int itemPrice = merchantShopItem.Price == 0 ? expItem.Price : merchantShopItem.Price;
                AddStockedItem(new ShopItem(new BaseItemInstance(expItem), shopItemType, shopItemRarity, itemPrice, isDiscounted, Discount));
                break;

            // Blank Memento (shares refences with monster soul)
            case ShopItemType.BlankMemento:
                BlankMemento blankMemento = (BlankMemento)referenceable;

                AddStockedItem(new ShopItem(blankMemento, shopItemType, shopItemRarity, blankMemento.Price, isDiscounted, Discount));
                break;

            // An unknown type is logged and skipped, so the rest of the stock still loads.
            default:
                Debug.LogError("Merchant: Failed trying to load item id " + merchantShopItem.ID.ToString());
                break;
        }
    }

    public SerializableMerchantShopItem SaveItem(ShopItem shopItem, GameData gameData)
    {
        // Price starts at zero and is set below only for Exp and blank mementos. LoadShopItem
        // reads zero on an Exp entry as "use the base price".
        var shopItemData = new SerializableMerchantShopItem(
            shopItem.GetID(),
            (int)shopItem.ItemType,
            shopItem.IsDiscounted,
            (int)shopItem.ItemRarity,
            shopItem.GetID(),
            0,
            0
        );

        // Affixes
        if(shopItem.ItemType == ShopItemType.Equipment)
        {
            // This cast relies on equipment entries holding an EquipmentInstance, which both
            // GenerateItems and LoadShopItem create.
            EquipmentInstance equipmentInstance = (EquipmentInstance)shopItem.ItemInstance;
            for (int i = 0; i < equipmentInstance.Affixes.Count; i++)
            {
                PerkInstance affix = equipmentInstance.Affixes[i];
                shopItemData.Affixes.Add(new SerializablePerk(affix.Perk.ID, affix.Multiplier));
            }
        }
        // Exp and blank mementos: Save the current price (because it'll get more expensive)
        else if(shopItem.ItemType == ShopItemType.Exp || shopItem.ItemType == ShopItemType.BlankMemento)
        {
            // The undiscounted OriginalPrice is stored, so raises from EXPPriceIncrement persist
            // across saves.
            shopItemData.Price = shopItem.OriginalPrice;
        }

        return shopItemData;
    }

    /// <summary>
    /// Left empty so that generic interactable handling never runs. StartMerchantInteraction calls
    /// the base version itself.
    /// </summary>
    protected override void StartInteraction()
    {
        // Completely handled differently, so don't run base here
    }

    public void StartMerchantInteraction()
    {
        base.StartInteraction();

        // The direction passed is from the player to the merchant, flattened to 2D by the Vector2
        // cast.
        PlayerMovementController.Instance.StopMovement(true,true, (Vector2)(GetInteractablePosition() - PlayerMovementController.Instance.transform.position));

        // This layer is removed again by OpenMerchantMenu within the same call, so it lasts only
        // while this method runs.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        // Play starting animation
        currentMerchant.Animator.Play(MerchantStartInteraction);

        OpenMerchantMenu();
    }

    private void OpenMerchantMenu()
    {
        GameStateManager.Instance.RemoveStateLayer(this);

        // Open merchant menu
        UIController.Instance.SetExplorationHUDVisibility(false);

        // OpenMerchantMenu is also passed as the close callback for equipment selection and the
        // post-combat menu, so closing either one reopens the shop.
        UIController.Instance.SetMerchantMenuVisibility(true, currentMerchant);
        currentMerchant.ReturnToIdle();
    }

    void ReturnToIdle()
    {
        Animator.Play(MerchantIdle);
    }

    public override string InteractionText()
    {
        return Loca.TEXT("Talk with Merchant");
    }

    /// <summary>
    /// Checks that the item is still in stock and that the player can afford shopItem.Price times
    /// quantity. For example, a price of 30 with quantity 2 needs at least 60 gold.
    /// </summary>
    public bool CanBuyItem(ShopItem shopItem, int quantity = 1)
    {
        // Check for all level layouts
        if (!StockedItems.Contains(shopItem)) 
        {
            return false;
        }

        // Check for gold of player
        int cost = shopItem.Price * quantity;

        if(InventoryManager.Instance.Gold < cost)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gold is taken before the item is handed out. The purchase statistic rises by one per call,
    /// whatever the quantity.
    /// </summary>
    public void BuyItem(ShopItem shopItem, int quantity)
    {
        if (!CanBuyItem(shopItem, quantity))
        {
            return;
        }

        StatisticsManager.Instance.IncreaseStatistic(EStatistic.ItemsBoughtAtMerchant);

        InventoryManager inventoryManager = InventoryManager.Instance;
        IMenuListDisplayable shopItemInstance = shopItem.ItemInstance;

        // The charge is the discounted or original price times quantity. For example, a discounted
        // price of 33 with quantity 2 removes 66 gold.
        int priceWholePurchase = (shopItem.IsDiscounted ? shopItem.DiscountedPrice : shopItem.OriginalPrice) * quantity;
        StatisticsManager.Instance.IncreaseStatistic(EStatistic.GoldSpentAtMerchant, priceWholePurchase);
        inventoryManager.RemoveGold(priceWholePurchase);

        // Item type
        switch (shopItem.ItemType)
        {
            // Equipment selection has to be opened
            case ShopItemType.Equipment:
                UIController.Instance.SetMerchantMenuVisibility(false);
                UIController.Instance.SetEquipmentSelectionVisibility(true, OpenMerchantMenu, (EquipmentInstance)shopItemInstance);
                DataTracker.Instance.OnMerchantItemBought("Equipment", ((EquipmentInstance)shopItemInstance).Equipment.Name, priceWholePurchase);
                break;

            // Souls are just added
            case ShopItemType.MonsterSoul:
                inventoryManager.AddMonsterSoul(1);
                DataTracker.Instance.OnMerchantItemBought("Monster Soul", "Monster Soul", priceWholePurchase);
                break;

            // Consuamble is added
            case ShopItemType.Consumable:
                inventoryManager.AddConsumable((ConsumableInstance)shopItemInstance);
                DataTracker.Instance.OnMerchantItemBought("Artifact", ((ConsumableInstance)shopItemInstance).Consumable.Name, priceWholePurchase);
                break;

            // Exp is added through post combat menu
            case ShopItemType.Exp:
                // Seeding with the party's total EXP means the same party state always gives the
                // same monster choice for the post-combat menu.
                int totalExp = MonsterManager.Instance.Active.Sum(monster => monster.LevelManager.ExpTotal);
                LevelGenerator.Instance.StabilizeGeneration(totalExp);
                UIController.Instance.SetMerchantMenuVisibility(false);
                UIController.Instance.PostCombatMenu.Open(Utils.DetermineRandom( MonsterManager.Instance.Active), 1, 0, OpenMerchantMenu);

                // Increase price after purchase
                shopItem.OriginalPrice += EXPPriceIncrement;
                DataTracker.Instance.OnMerchantItemBought("Exp", "Exp", priceWholePurchase);
                break;
            // Blank Memento is added
            case ShopItemType.BlankMemento:
                inventoryManager.AddBlankMemento(1);
                DataTracker.Instance.OnMerchantItemBought("Blank Memento", "Blank Memento", priceWholePurchase);
                break;
        }

        // Remove
        if (shopItem.ItemType != ShopItemType.Exp)
        {
            // Exp is never removed from stock. Other items lose quantity, or are removed from the
            // list once quantity reaches the amount in stock.
            if (shopItem.AmountInStock > quantity)
                shopItem.AmountInStock -= quantity;
            else
                StockedItems.Remove(shopItem);
        }

        // Call event afterwards, because exp multiplies it
        OnStockedItemsChanged?.Invoke();
    }

    /// <summary>
    /// Fills stock in a fixed order: equipment, the soul or memento, consumables, discounts, then
    /// Exp. The seeded random sequence depends on this order.
    /// </summary>
    void GenerateItems(int equipmentSlots, int monsterSoulSlots, int playerConsumableSlots, bool sellExp, bool replaceOneSoulWithBlankMemento)
    {
        // Init equipment list
        // Used to make sure there are no duplicates
        List<Equipment> equipmentsInMerchant = new List<Equipment>();

        // Equipment slots
        for (int i = 0; i < equipmentSlots; i++)
        {
            // Each pick is added to the exclusion list, so later equipment rolls cannot repeat it.
            var rarity = GenerateEquipment(equipmentsInMerchant);
            equipmentsInMerchant.Add(rarity.Item1.Equipment);
            AddStockedItem(new ShopItem(rarity.Item1, ShopItemType.Equipment, rarity.Item2, rarity.Item1.Equipment.Price, false, Discount));
        }

        // Add monster soul(s) - they are just added
        // Replacing this with a Blank Memento propability
        if (monsterSoulSlots > 0)
        {
            if(replaceOneSoulWithBlankMemento)
            {
                BlankMemento blankMemento = (BlankMemento)GameController.Instance.ItemManager.GetBlankMementoItem();
                AddStockedItem(new ShopItem(blankMemento, ShopItemType.BlankMemento, ERarity.Common, blankMemento.Price, false, Discount));
            }
            else
            {
                MonsterSoul monsterSoul = (MonsterSoul)GameController.Instance.ItemManager.GetMonsterSoulItem();
                AddStockedItem(new ShopItem(monsterSoul, ShopItemType.MonsterSoul, ERarity.Common, monsterSoul.Price, false, Discount));
            }
        }

        // Create temp. list
        List<Consumable> customConsumablesForThisArea = new List<Consumable>(GameController.Instance.ItemManager.GetConsumablesForArea());

        // Add player items
        for (int i = 0; i < playerConsumableSlots; i++)
        {
            // The index is value times (Count minus 1), rounded. With 4 entries, a value of 0.5
            // gives 1.5, which rounds to 2, and the two end indices get only half a step of range
            // each. Because each pick is removed, the area needs at least as many consumables as
            // there are slots.
            ConsumableInstance newConsumable = new ConsumableInstance(
                customConsumablesForThisArea[Mathf.RoundToInt(UnityEngine.Random.value * (customConsumablesForThisArea.Count - 1))]);

            // Prevent duplicates
            customConsumablesForThisArea.Remove(newConsumable.Consumable);

            AddStockedItem(new ShopItem(newConsumable, ShopItemType.Consumable, ERarity.Common, newConsumable.Consumable.Price, false, Discount));
        }

        // Add discount(s)
        for (int i = 0; i < DiscountedItemAmount + (MonsterManager.Instance.AethermancerMonster.SkillManager.GetDiscountedItemBonus()) && StockedItems.Any(s => !s.IsDiscounted); i++)
        {
            // If the picked item is already discounted, i is decremented and the slot is rolled
            // again. The Any check in the loop condition ends the loop once no undiscounted item
            // remains.
            var item = StockedItems[UnityEngine.Random.Range(0, StockedItems.Count)];
            if (item.IsDiscounted)
                i--;
            else
                item.IsDiscounted = true;
        }

        // Sell exp
        if (sellExp)
        {
            // The Exp price comes from the base item's Price. Purchases then raise OriginalPrice
            // on this ShopItem.
            BaseItemInstance expItem = new BaseItemInstance(GameController.Instance.ItemManager.GetExpItem());
            AddStockedItem(new ShopItem(expItem, ShopItemType.Exp, ERarity.Common, expItem.Source.Price, false, Discount));
        }
    }

    (EquipmentInstance, ERarity) GenerateEquipment(List<Equipment> equipmentToExclude = null)
    {
        // Get equipment
        var rarity = GetRarityForMerchant(LevelGenerator.Instance.GetCurrentTierSettings());
        // The rarity is rolled first, and only equipment of that rarity is offered.
        List<Equipment> equipments = GameController.Instance.ItemManager.GetEquipments(rarity);

        // Remove those that already exist
        if(equipmentToExclude != null)
        {
            // Already-stocked equipment is removed from the candidates. The remaining list must
            // not be empty, or the index below falls outside it.
            equipments.RemoveAll(equipmentToExclude.Contains);
        }

        // Uses the same rounded-index pick as the consumables, and returns the instance together
        // with the rolled rarity for the ShopItem.
        return (new EquipmentInstance(
            equipments[Mathf.RoundToInt(UnityEngine.Random.value * (equipments.Count - 1))],
            null, 1f, true, GameplaySettings.Instance.MerchantEquipmentRareAffixChance),
            rarity);
    }

    public void AddStockedItem(ShopItem item)
    {
        // Every addition raises OnStockedItemsChanged, including each item during generation and
        // loading.
        StockedItems.Add(item);
        OnStockedItemsChanged?.Invoke();
    }

    public ERarity GetRarityForMerchant(TilemapTier tierSettings)
    {
        // The current tier's merchant chances are passed in common, rare, epic order, and the
        // result is cast directly to ERarity.
        return (ERarity)Utils.DetermineRandomWeighted(tierSettings.MerchantCommonDropChance, tierSettings.MerchantRareDropChance, tierSettings.MerchantEpicDropChance);
    }
}
