/*
 * A chest rolls its rarity from three weights, then picks a loot option from its LootDropTable,
 * either through the table's own SelectLoot (pity) or by a weighted pick over that rarity's
 * options. An equipment reward gets its concrete EquipmentInstance at the same time. Unlocking
 * makes the chest interactable and, for a grouped chest, adds a minimap marker. Opening marks the
 * chest used, pushes an InCinematic state layer and hands out rewards one by one from a queue.
 * Rewards that open a menu lift the layer and resume through a callback. Saving and loading keep
 * the used, rarity and unlocked flags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A loot drop (chest): its reward is rolled from its LootDropTable during generation; opening it hands out the rewards.
// Chests of a monster group stay hidden until the group is defeated.
public class ChestInteractible : Interactable
{
    #region References - Self
    [Header("References - Self")]
    public LootDropTable LootDropTable;
    public ChestVisual Visual;
    #endregion

    #region Settings
    [Header("Settings")]
    public MonsterGroup Group;
    public bool IsShiftingStoneAltar;
    [SerializeField, Localisation] private string InteractionString = "Open";
    #endregion

    public override float TargetingPriorityIncrease => 0.1f;

    public ERarity Rarity { get; private set; }
    public LootDropTable.LootDropOption SelectedLoot { get; private set; }
    public EquipmentInstance Equipment { get; private set; }

    /// <summary>
    /// Weights from the last SelectReward call, kept so that RerollEquipmentRarity can roll again
    /// with the same odds.
    /// </summary>
    private float commonChance;
    private float rareChance;
    private float epicChance;
    private bool allowMonsterSouls = true;
    /// <summary>
    /// Set by OverwriteLootDropRarity. Once true, every later roll keeps the forced rarity instead
    /// of drawing a new one.
    /// </summary>
    private bool rarityOverwritten;
    private bool isUnlocked;
    /// <summary>
    /// Rewards still to hand out during opening; StartInteraction fills this queue and
    /// GiveNextReward drains it.
    /// </summary>
    private Queue<LootDropTable.LootReward> pendingRewards;

    internal override void Awake()
    {
        // Falls back to a LootDropTable on the same object when none is assigned in the inspector.
        if (LootDropTable == null)
        {
            LootDropTable = GetComponent<LootDropTable>();
        }
        base.Awake();
    }

    #region Reward Selection
    public void SelectReward(float commonChance, float rareChance, float epicChance, bool allowMonsterSouls = true, bool usePityDrops = true)
    {
        this.commonChance = commonChance;
        this.rareChance = rareChance;
        this.epicChance = epicChance;
        this.allowMonsterSouls = allowMonsterSouls;

        if (!rarityOverwritten)
        {
            // The weighted pick returns an index into its weights, which is cast to the rarity at
            // the same position: 0 Common, 1 Rare, 2 Epic.
            Rarity = (ERarity)Utils.DetermineRandomWeighted(commonChance, rareChance, epicChance);
        }

        SelectLoot(usePityDrops);
    }

    public void OverwriteLootDropRarity(ERarity rarity)
    {
        rarityOverwritten = true;
        Rarity = rarity;

        // Loot is only reselected if some was already chosen. Before any SelectReward call the
        // forced rarity is just stored and used there later.
        if (SelectedLoot != null)
        {
            SelectLoot(true);
        }
    }

    public void RerollEquipmentRarity()
    {
        // There is nothing to reroll once the chest is opened or before any loot was selected.
        if (WasUsedUp || SelectedLoot == null)
        {
            return;
        }

        if (!rarityOverwritten)
        {
            Rarity = (ERarity)Utils.DetermineRandomWeighted(commonChance, rareChance, epicChance);
        }
        SelectLoot(true);
    }

    private void SelectLoot(bool usePityDrops)
    {
        // The pity path receives the negation of allowMonsterSouls as its exclusion flag; the
        // other path filters the options itself.
        SelectedLoot = usePityDrops ? LootDropTable.SelectLoot(Rarity, !allowMonsterSouls) : SelectLootWithoutPity();
        Equipment = null;

        // The equipment is rolled here rather than at opening, from all equipment of the chest's
        // rarity regardless of type. The instance uses the rare affix chance set for loot drops.
        if (SelectedLoot != null && SelectedLoot.LootRewards.Any(reward => reward.RewardType == LootDropTable.Reward.Equipment))
        {
            List<Equipment> equipments = GameController.Instance.ItemManager.GetEquipments(Rarity);
            Equipment = new EquipmentInstance(Utils.DetermineRandom(equipments), null, 1f, true, GameplaySettings.Instance.LootDropRareAffixChance);
        }
    }

    private LootDropTable.LootDropOption SelectLootWithoutPity()
    {
        List<LootDropTable.LootDropOption> options = Rarity switch
        {
            ERarity.Common => LootDropTable.CommonDrops,
            ERarity.Rare => LootDropTable.RareDrops,
            _ => LootDropTable.EpicDrops
        };

        // When souls are disallowed, every option containing a monster soul reward is dropped
        // entirely, even if it also holds gold or other rewards.
        options = options.Where(option => allowMonsterSouls || !option.LootRewards.Any(reward => reward.RewardType == LootDropTable.Reward.MonsterSoul)).ToList();
        if (options.Count == 0)
        {
            Debug.LogError($"Issue picking loot due to missing options");
            return null;
        }

        // Stores the pick in the table's selectedOption as well as returning it.
        LootDropTable.selectedOption = options[Utils.DetermineRandomWeighted(options.Select(option => (float)option.Probability).ToArray())];
        return LootDropTable.selectedOption;
    }
    #endregion

    #region Unlock
    public void UnlockEquipment(bool skipChestAnimation)
    {
        isUnlocked = true;
        // A chest that is already used up stays non-interactable and gets no animation or minimap
        // marker.
        SetInteractable(!WasUsedUp);

        if (WasUsedUp)
        {
            return;
        }

        // Skipping jumps straight to the loop animation, as loading does when it restores an
        // unlocked chest.
        if (skipChestAnimation)
        {
            Visual.PlayLoopAnimation();
        }
        else
        {
            Visual.PlayUnlockChestAnimation();
        }

        if (Group != null)
        {
            Minimap.Instance.AddEquipmentDrop(transform.position, Group);
        }
    }
    #endregion

    #region Interaction
    public override bool CanBeInteracted()
    {
        return !WasUsedUp && base.CanBeInteracted();
    }

    protected override void StartInteraction()
    {
        base.StartInteraction();

        // Chests the generation gave no reward (placed in a premade scene) roll it like an overworld loot drop
        if (SelectedLoot == null)
        {
            TilemapTier tier = LevelGenerator.Instance.GetCurrentTierSettings();
            SelectReward(tier.OverworldCommonDropChance, tier.OverworldRareDropChance, tier.OverworldEpicDropChance);
        }

        // Marked used before any reward is handed out, so CanBeInteracted already refuses a second
        // opening.
        WasUsedUp = true;
        SetInteractable(false);
        PlayerInteractionController.Instance.RemoveAvailableInteractable(this);
        PlayerMovementController.Instance.StopMovement(true, true, GetInteractablePosition() - PlayerMovementController.Instance.transform.position);
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);

        // The queue keeps the order of the option's reward list.
        pendingRewards = new Queue<LootDropTable.LootReward>(SelectedLoot.LootRewards);
        GiveNextReward();
    }

    private void GiveNextReward()
    {
        if (pendingRewards.Count == 0)
        {
            FinishOpening();
            return;
        }

        LootDropTable.LootReward reward = pendingRewards.Dequeue();
        switch (reward.RewardType)
        {
            case LootDropTable.Reward.Equipment:
                // the equipment selection is shown until the player equipped or discarded it
                GameStateManager.Instance.RemoveStateLayer(this);
                // Shows the instance rolled in SelectLoot. GiveNextRewardAfterMenu is the callback
                // that pushes the layer again and continues the queue.
                UIController.Instance.SetEquipmentSelectionVisibility(true, GiveNextRewardAfterMenu, Equipment);
                return;

            case LootDropTable.Reward.ExtraEXP:
                GameStateManager.Instance.RemoveStateLayer(this);
                // Gives the amount as experience through the post-combat menu to one random active
                // monster, then resumes from the callback.
                UIController.Instance.PostCombatMenu.Open(Utils.DetermineRandom(MonsterManager.Instance.Active), reward.Amount, 0, GiveNextRewardAfterMenu);
                return;

            case LootDropTable.Reward.MonsterSoul:
                InventoryManager.Instance.AddMonsterSoul(reward.Amount);
                break;

            case LootDropTable.Reward.Gold:
                InventoryManager.Instance.AddGold(reward.Amount);
                break;

            case LootDropTable.Reward.SkillReroll:
                InventoryManager.Instance.AddSkillReroll(reward.Amount);
                break;

            case LootDropTable.Reward.AetherCrystals:
                ProgressManager.Instance.AddAetherCrystals(reward.Amount);
                break;

            case LootDropTable.Reward.Artifact:
                // Amount counts separate draws, each from the current area's pool, so the same
                // consumable can come up more than once.
                for (int i = 0; i < reward.Amount; i++)
                {
                    Consumable artifact = Utils.DetermineRandom(GameController.Instance.ItemManager.GetConsumablesForArea());
                    InventoryManager.Instance.AddConsumable(new ConsumableInstance(artifact));
                }
                break;

            case LootDropTable.Reward.BlankMemento:
                InventoryManager.Instance.AddBlankMemento(reward.Amount);
                break;
        }

        // Rewards without a menu recurse straight into the next one. Recursion ends when the queue
        // is empty and FinishOpening runs.
        GiveNextReward();
    }

    private void GiveNextRewardAfterMenu()
    {
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InCinematic);
        GiveNextReward();
    }

    private void FinishOpening()
    {
        // Removes the minimap marker for grouped chests and for chests placed under a generated
        // epic loot drop.
        if (Group != null || IsGeneratedEpicLootDrop())
        {
            Minimap.Instance.RemoveEquipmentDrop(Group);
        }

        Visual.PlayDissolveAnimation();
        EndInteraction();
    }

    private bool IsGeneratedEpicLootDrop()
    {
        // Matches a chest nested at any depth below one of the generated epic drops; null drops
        // are skipped.
        return LevelGenerator.Instance != null && LevelGenerator.Instance.PropGenerator.GeneratedEpicLootDrop.Any(drop => drop != null && transform.IsChildOf(drop.transform));
    }

    public override string InteractionText()
    {
        return Loca.TEXT(InteractionString);
    }
    #endregion

    #region Save & Load
    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        SerializableChestInteractable data = (SerializableChestInteractable)loadedData;

        WasUsedUp = data.WasUsedUp;
        if (WasUsedUp)
        {
            SetInteractable(false);
            // Hides the visual's parent object, so a chest loaded as used does not appear at all.
            Visual.transform.parent.gameObject.SetActive(false);
            return;
        }

        // The saved rarity goes through the overwrite path, so any later roll keeps it.
        if ((ERarity)data.Rarity != Rarity)
        {
            OverwriteLootDropRarity((ERarity)data.Rarity);
        }
        // Restores the unlock without animation, guarded so that an already unlocked chest is not
        // unlocked a second time.
        if (data.IsUnlocked && !isUnlocked)
        {
            UnlockEquipment(true);
        }
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableChestInteractable savedData = new SerializableChestInteractable
        {
            WasUsedUp = WasUsedUp,
            Rarity = (int)Rarity,
            IsUnlocked = isUnlocked
        };
        // Each chest appends one entry to the shared chest list in the save data.
        data.Interactables.ChestInteractables.Add(savedData);
    }
    #endregion
}
