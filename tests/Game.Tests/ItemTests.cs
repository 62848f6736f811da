using System.Linq;
using Host;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules items rest on: gold, consumable charges, equipment rarity and affixes.</summary>
    public class ItemTests
    {
        [Fact]
        public void ConsumableChargesAreUsedRefilledUpgradedAndKeptInTheRunSave()
        {
            TestGame.Boot();
            MonsterManager.Instance.InitializeMonsterManager(true, true);
            InventoryManager inventory = InventoryManager.Instance;
            ConsumableInstance draught = new ConsumableInstance(ItemContent.HealingDraught);
            inventory.AddConsumable(draught);

            inventory.ConsumeCharge(draught);
            inventory.ConsumeCharge(draught);
            Assert.False(inventory.HasAnyConsumableChargesLeft());
            inventory.ResetCharges();
            Assert.Equal(2, draught.Charges);
            draught.UpgradeConsumable();
            inventory.ConsumeCharge(draught);

            GameData data = new GameData();
            inventory.SaveData(data);
            inventory.Consumables.Clear();
            Assert.True(inventory.LoadDataRun(data));
            ConsumableInstance loaded = inventory.Consumables.Single();
            Assert.Same(ItemContent.HealingDraught, loaded.Consumable);
            Assert.Equal(2, loaded.Charges);
            Assert.Equal(3, loaded.GetMaxCharges());
        }

        [Fact]
        public void TheCaptureActionsChargesAreTheBlankMementos()
        {
            TestGame.Boot();
            MonsterManager.Instance.InitializeMonsterManager(true, true);
            InventoryManager.Instance.InitPlayerStartSetup();
            ConsumableInstance capture = new ConsumableInstance(ItemManager.Instance.GetCaptureAction());

            Assert.Equal(InventoryManager.Instance.BlankMemento, capture.Charges);
            capture.Charges--;
            Assert.Equal(capture.Charges, InventoryManager.Instance.BlankMemento);
        }

        [Fact]
        public void SpentGoldIsCountedOnlyWhenAskedFor()
        {
            TestGame.Boot();
            InventoryManager inventory = InventoryManager.Instance;
            inventory.AddGold(30);
            inventory.RemoveGold(12);
            inventory.RemoveGold(5, false);

            Assert.Equal(13, inventory.Gold);
            Assert.Equal(12, inventory.GoldSpent);
        }

        [Fact]
        public void RandomEquipmentHasTheAskedRarityAndTypeWithAffixesOfThatRarity()
        {
            TestGame.Boot();
            Equipment epic = ItemManager.Instance.GetRandomEquipment(Equipment.EEquipmentType.Accessory, ERarity.Epic);
            Assert.Equal(ERarity.Epic, epic.EquipmentRarity);
            Assert.Equal(Equipment.EEquipmentType.Accessory, epic.EquipmentType);

            EquipmentInstance instance = new EquipmentInstance(epic, null, 1f, true, 1f);
            Assert.InRange(instance.Affixes.Count, Equipment.EpicAffixesMin, Equipment.EpicAffixesMax);
            Assert.Single(instance.Affixes, affix => affix.Perk.IsRare);
            Assert.Equal(instance.Affixes.Count, instance.Affixes.Select(affix => affix.Perk).Distinct().Count());
            Assert.True(epic.GetScrapGoldGain() > ItemContent.Equipments[0].GetScrapGoldGain());
        }
    }
}
