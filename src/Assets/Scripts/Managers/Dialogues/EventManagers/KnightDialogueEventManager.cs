/*
 * Handles the knight NPC event, which deals in monster equipment. When dialogue variables are
 * assigned, it picks the refuse gold for the biome tier. The handlers read EquipmentManager and
 * equipment or perk entries from the end of PreviousSelection to swap, grant, upgrade or sell
 * equipment, and they pay gold on a sale or a refusal. Every handler except GainNewEquipment ends
 * the event directly; GainNewEquipment hands EndEvent to the equipment selection UI instead.
 */
using UnityEngine;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/KnightDialogueEventManager.cs
// Declared types: class KnightDialogueEventManager : NPCDialogueEventManager
#endregion
public class KnightDialogueEventManager : NPCDialogueEventManager
{
    [Header("Settings")]
    public int MonsterEquipmentPrice = 30;

    /// <summary>
    /// Per-tier refuse payouts, one of which is copied into CalculatedRefuseGoldAmount by
    /// AssignRefuseGoldAmount.
    /// </summary>
    public int T1RefuseGoldAmount;
    public int T2RefuseGoldAmount;
    public int T3RefuseGoldAmount;

    [Header("Calculated at runtime")]
    public int CalculatedRefuseGoldAmount;

    public void Awake()
    {
        PropGenerator.Instance.AddNPCEvent(this.gameObject);
    }

    public override void AssignDialogueVariables()
    {
        // Calls the base method first - if not overridden, assigns defaults
        base.AssignDialogueVariables();

        // Knight specific variables
        AssignRefuseGoldAmount();
    }

    public void TradeEquipment()
    {
        // Expects the EquipmentManager as the second-to-last selection and the replacement
        // EquipmentInstance as the last. Unequipping first clears the slot before the new item
        // goes in.
        EquipmentManager monster = (EquipmentManager)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 2];
        EquipmentInstance newEquipment = (EquipmentInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        monster.Unequip(false);
        monster.Equip(newEquipment, false);

        EndEvent();
    }

    public void GainNewEquipment()
    {
        EquipmentInstance newEquipment = (EquipmentInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        // The UI receives EndEvent as its callback, so the event closes from there rather than
        // here.
        UIController.Instance.SetEquipmentSelectionVisibility(true, EndEvent, newEquipment);
    }

    public void UpgradeExistingEquipment()
    {
        EquipmentManager monster = (EquipmentManager)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 2];
        // If no Upgrade is defined, the item keeps its source and only gains the affix below. If
        // one is defined, Source is swapped to the upgrade before the affix is added.
        if(monster.Equipment.Equipment.Upgrade != null) 
        {
            Equipment upgradeEquipment = monster.Equipment.Equipment.Upgrade;
            monster.Equipment.Source = upgradeEquipment;
        }

        PerkInstance addedPerk = (PerkInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];
        monster.Equipment.AddAffix(addedPerk);

        EndEvent();
    }

    public void SellExistingEquipment()
    {
        // Here the EquipmentManager is the last selection, and unequipping goes through its
        // Monster's Equipment.
        EquipmentManager monster = (EquipmentManager)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        monster.Monster.Equipment.Unequip(false);
        // MonsterEquipmentPrice is read from this, not from CurrentInteraction.
        InventoryManager.Instance.AddGold(MonsterEquipmentPrice);

        EndEvent();
    }

    public void RefuseEvent()
    {
        InventoryManager.Instance.AddGold(((KnightDialogueEventManager)CurrentInteraction).CalculatedRefuseGoldAmount);

        EndEvent();
    }


    private void AssignRefuseGoldAmount()
    {
        // Tiers outside 1 to 3 keep whatever CalculatedRefuseGoldAmount held before, which is 0 by
        // default.
        switch (LevelGenerator.Instance.Map.LevelBiome.Tier)
        {
            case 1:
                CalculatedRefuseGoldAmount = T1RefuseGoldAmount;
                break;
            case 2:
                CalculatedRefuseGoldAmount = T2RefuseGoldAmount;
                break;
            case 3:
                CalculatedRefuseGoldAmount = T3RefuseGoldAmount;
                break;
        }
    }
}
