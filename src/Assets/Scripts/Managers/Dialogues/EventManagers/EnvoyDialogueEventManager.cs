/*
 * Handles the envoy NPC event, which deals in consumables. When dialogue variables are assigned,
 * it picks a refuse gold amount for the biome tier. The handlers read consumables the dialogue
 * recorded in PreviousSelection, then add, swap or upgrade them in the inventory and end the
 * event. Refusing pays the tier's gold instead.
 */
using UnityEngine;

#region CLAUDE_CONTEXT
// Assembly: Assembly-CSharp | Namespace: global | File: Assets/Scripts/Managers/Dialogues/EventManagers/EnvoyDialogueEventManager.cs
// Declared types: class EnvoyDialogueEventManager : NPCDialogueEventManager
#endregion
public class EnvoyDialogueEventManager : NPCDialogueEventManager
{
    [Header("Settings")]
    public int T1RefuseGoldAmount;
    public int T2RefuseGoldAmount;
    public int T3RefuseGoldAmount;

    [Header("Calculated at runtime")]
    public int CalculatedRefuseGoldAmount;

    public void Awake()
    {
        // Registers this GameObject with PropGenerator on Awake, so PropGenerator.Instance must
        // already exist.
        PropGenerator.Instance.AddNPCEvent(this.gameObject);
    }

    public override void AssignDialogueVariables()
    {
        // Calls the base method first - if not overridden, assigns defaults
        base.AssignDialogueVariables();

        // Envoy specific variables
        AssignRefuseGoldAmount();
    }

    public void GainExtraArtifact()
    {
        // The most recent selection is the consumable to add.
        ConsumableInstance selectedConsumable = (ConsumableInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        InventoryManager.Instance.AddConsumable(selectedConsumable);

        EndEvent();
    }

    public void TradeArtifact()
    {
        // The first recorded selection is the consumable given away, and the last is the one
        // received. With a single selection both are the same object, which is removed and then
        // added back.
        ConsumableInstance removeConsumable = (ConsumableInstance)CurrentInteraction.PreviousSelection[0];
        InventoryManager.Instance.RemoveConsumable(removeConsumable);

        ConsumableInstance addConsumable = (ConsumableInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];
        InventoryManager.Instance.AddConsumable(addConsumable);

        EndEvent();
    }

    public void UpgradeArtifact()
    {
        ConsumableInstance selectedConsumable = (ConsumableInstance)CurrentInteraction.PreviousSelection[CurrentInteraction.PreviousSelection.Count - 1];

        // Upgrades the selected instance in place by one step. Nothing is added to the inventory
        // here.
        selectedConsumable.UpgradeConsumable(1);
        EndEvent();
    }

    public void RefuseEvent()
    {
        // The amount is read from CurrentInteraction, where AssignRefuseGoldAmount stored it.
        InventoryManager.Instance.AddGold(((EnvoyDialogueEventManager)CurrentInteraction).CalculatedRefuseGoldAmount);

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
