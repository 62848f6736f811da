/*
 * Tests the rules items rest on by playing through the game's own flows: buying at a merchant,
 * using a consumable from the combat menu, charges across a save, and random equipment. The first
 * two tests reuse the SaveTests helpers to enter Pilgrim's Rest, walk to the portal and start a
 * run; they then drive menus with Navigate and Confirm commands. The other tests call the
 * InventoryManager and ItemManager methods directly.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules items rest on: gold, consumable charges, equipment rarity and affixes.</summary>
    public class ItemTests
    {
        /// <summary>Job 4: the merchant of the first zone stocks equipment, a soul (or blank memento) and a consumable, two of them
        /// discounted; buying the consumable through its dialogue and shop menu costs its price and puts it in the inventory.</summary>
        [Fact]
        public void TheMerchantSellsAConsumableForItsPrice()
        {
            TestGame.Boot();
            // First visit, walk up for 50 frames to the portal, interact and confirm twice, then
            // give the run 400 frames to load.
            SaveTests.EnterPilgrimsRest(true);
            SaveTests.Walk(0f, 1f, 50);
            SaveTests.Run("Interact", "wait 30", "Confirm", "wait 30", "Confirm", "wait 400");
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            // Passing true lets the search find an inactive merchant too.
            MerchantInteractable merchant = Object.FindObjectOfType<MerchantInteractable>(true);
            Assert.NotNull(merchant);
            Assert.Equal(4, merchant.StockedItems.Count);
            Assert.Equal(2, merchant.StockedItems.Count(item => item.ItemType == ShopItemType.Equipment));
            Assert.Equal(2, merchant.StockedItems.Count(item => item.IsDiscounted));
            // Each stocked item must satisfy DiscountedPrice = ceil(OriginalPrice × (1 −
            // Discount)); for example, a price of 25 with a discount of 0.3 gives ceil(17.5) = 18.
            Assert.All(merchant.StockedItems, item => Assert.Equal(Mathf.CeilToInt(item.OriginalPrice * (1f - merchant.Discount)), item.DiscountedPrice));

            InventoryManager.Instance.AddGold(100);
            // The player is led to a point 30 units below the merchant, and the test then waits up
            // to 120 frames for the merchant to take focus.
            TestGame.WalkTo(merchant.transform.position + new Vector3(0f, -30f, 0f));
            Assert.True(EngineHost.StepUntil(() => PlayerInteractionController.Instance.GetFocusedInteractable?.gameObject == merchant.gameObject, 120));
            SaveTests.Run("Interact", "wait 60", "Confirm", "wait 60");
            ShopItem consumable = merchant.StockedItems.Single(item => item.ItemType == ShopItemType.Consumable);
            // The shop lists each item as "name - price Gold".
            Assert.True(SaveTests.Shows(consumable.GetName() + " - " + consumable.Price + " Gold"));
            // The shop list follows the order of StockedItems, so one Navigate down per earlier
            // item reaches the consumable.
            for (int i = 0; i < merchant.StockedItems.IndexOf(consumable); i++)
                SaveTests.Run("Navigate 0 -1");
            SaveTests.Run("Confirm", "wait 30");

            Assert.Equal(100 - consumable.Price, InventoryManager.Instance.Gold);
            Assert.Equal(consumable.Price, InventoryManager.Instance.GoldSpent);
            // The bought item is matched by its underlying Consumable, not by the ShopItem.
            Assert.Contains(InventoryManager.Instance.Consumables, item => item.Consumable == ((ConsumableInstance)consumable.ItemInstance).Consumable);
            // A bought item leaves the merchant's stock.
            Assert.DoesNotContain(consumable, merchant.StockedItems);
        }

        /// <summary>Job 3: a consumable in the inventory is offered in the combat menu; using it on the enemies spends a charge.
        /// An equipped item raises its owner's damage, not the enemies'.</summary>
        [Fact]
        public void AConsumableIsUsedFromTheCombatMenuAndEquipmentStrengthensOnlyItsOwner()
        {
            TestGame.Boot();
            GameSettingsController.Instance.SetDisableDynamicTutorials(true);
            SaveTests.EnterPilgrimsRest(true);
            SaveTests.Walk(0f, 1f, 50);
            SaveTests.Run("Interact", "wait 30", "Confirm", "wait 30", "Confirm", "wait 400");
            ConsumableInstance bomb = new ConsumableInstance(ItemContent.Consumables[1]);
            InventoryManager.Instance.AddConsumable(bomb);
            Equipment blade = ItemContent.Equipments[0];
            // The blade is equipped on the first active monster before the combat, so the later
            // checks can tell owner from enemies by the modifier's source.
            MonsterManager.Instance.Active[0].Equipment.Equip(new EquipmentInstance(blade, MonsterManager.Instance.Active[0], 1f, false));

            GameController.Instance.StartCombat(CombatContent.Encounter(), false, -1);
            // Up to 3000 frames are allowed for the combat to start and the menu to wait for a
            // choice.
            Assert.True(EngineHost.StepUntil(() => CombatMenu.Instance != null && CombatMenu.Instance.MenuList.IsOpen && CombatMenu.Instance.MenuList.IsSelecting, 3000));
            Assert.True(MonsterManager.Instance.Active[0].Stats.BaseDamageModifier.HasSource(blade));
            Assert.All(CombatController.Instance.Enemies, enemy => Assert.False(enemy.Stats.BaseDamageModifier.HasSource(blade)));
            int enemyHealth = CombatController.Instance.Enemies.Sum(enemy => enemy.CurrentHealth);
            // The menu entry is found by its Displayable being this very bomb instance; one
            // Navigate down per earlier entry reaches it.
            int index = CombatMenu.Instance.MenuList.List.FindIndex(item => item.Displayable == bomb);
            for (int i = 0; i < index; i++)
                SaveTests.Run("Navigate 0 -1");
            // Confirm uses the bomb, the second Confirm accepts its target, and 300 frames let the
            // effect resolve.
            SaveTests.Run("Confirm", "wait 30", "Confirm", "wait 300");

            Assert.Equal(0, bomb.Charges);
            // The summed health of all enemies must drop.
            Assert.True(CombatController.Instance.Enemies.Sum(enemy => enemy.CurrentHealth) < enemyHealth);
        }

        [Fact]
        public void ConsumableChargesAreUsedRefilledUpgradedAndKeptInTheRunSave()
        {
            TestGame.Boot();
            MonsterManager.Instance.InitializeMonsterManager(true, true);
            InventoryManager inventory = InventoryManager.Instance;
            ConsumableInstance draught = new ConsumableInstance(ItemContent.HealingDraught);
            inventory.AddConsumable(draught);

            // Two uses empty the draught, and since it is the only consumable, no charges remain.
            inventory.ConsumeCharge(draught);
            inventory.ConsumeCharge(draught);
            Assert.False(inventory.HasAnyConsumableChargesLeft());
            inventory.ResetCharges();
            Assert.Equal(2, draught.Charges);
            // Trace of charges: after the reset there are 2. The upgrade raises the maximum to 3,
            // and one use then leaves 2. For the saved value to be 2, the upgrade must also have
            // added a charge.
            draught.UpgradeConsumable();
            inventory.ConsumeCharge(draught);

            GameData data = new GameData();
            inventory.SaveData(data);
            // The list is cleared so that LoadDataRun has to rebuild the draught from the saved
            // data alone.
            inventory.Consumables.Clear();
            Assert.True(inventory.LoadDataRun(data));
            ConsumableInstance loaded = inventory.Consumables.Single();
            Assert.Same(ItemContent.HealingDraught, loaded.Consumable);
            Assert.Equal(2, loaded.Charges);
            Assert.Equal(3, loaded.GetMaxCharges());
        }

        [Fact]
        public void RandomEquipmentHasTheAskedRarityAndTypeWithAffixesOfThatRarity()
        {
            TestGame.Boot();
            Equipment epic = ItemManager.Instance.GetRandomEquipment(Equipment.EEquipmentType.Accessory, ERarity.Epic);
            Assert.Equal(ERarity.Epic, epic.EquipmentRarity);
            Assert.Equal(Equipment.EEquipmentType.Accessory, epic.EquipmentType);

            EquipmentInstance instance = new EquipmentInstance(epic, null, 1f, true, 1f);
            // An epic item rolls an affix count within the epic bounds, exactly one rare perk, and
            // no perk twice.
            Assert.InRange(instance.Affixes.Count, Equipment.EpicAffixesMin, Equipment.EpicAffixesMax);
            Assert.Single(instance.Affixes, affix => affix.Perk.IsRare);
            Assert.Equal(instance.Affixes.Count, instance.Affixes.Select(affix => affix.Perk).Distinct().Count());
            // Scrapping the epic must pay more gold than scrapping the first listed equipment.
            Assert.True(epic.GetScrapGoldGain() > ItemContent.Equipments[0].GetScrapGoldGain());
        }
    }
}
