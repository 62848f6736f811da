/*
 * Spends a configured number of monster souls, then cleanses the monster picked as the first
 * selection of the current interaction by lowering its corruption by its maximum health.
 */
using UnityEngine;

public class GardenProtectorDialogueEventManager : SmallEventDialogueEventManager
{
    [SerializeField] private int SacrificedSoulsCount;

    public void SacrificeSouls()
    {
        // Remove Souls
        InventoryManager.Instance.RemoveMonsterSouls(SacrificedSoulsCount);

        Monster monster = (Monster)CurrentInteraction.GetSelection(0);

        // Cleanse monster
        monster.ModifyCorruption(-1 * monster.MaxHealth, ECorruptionSource.Any);
    }

}
