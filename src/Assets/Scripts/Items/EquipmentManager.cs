/*
 * Holds a monster's single equipped item. Equip moves ownership of the item and all its affixes to
 * the monster, and both Equip and Unequip recalculate stats, passing the negation of isPreview.
 * Cleanup drops the item without recalculating.
 */
using UnityEngine;
using UnityEngine.Events;

public class EquipmentManager : MonoBehaviour
{
    public EquipmentInstance Equipment { get; set; }
    public Monster Monster { get; set; }
    void Awake()
    {
        Monster = GetComponent<Monster>();
    }

    public EquipmentInstance GetEquipment()
    {
        return Equipment;
    }

    public void Equip(EquipmentInstance equipment, bool isPreview = false)
    {
        equipment.Owner = Monster;
        foreach (PerkInstance equipmentAffix in equipment.Affixes)
        {
            equipmentAffix.Owner = Monster;
        }

        Equipment = equipment;

        Monster.Stats.Calculate(!isPreview);
    }

    public void Unequip(bool isPreview = false)
    {
        if (Equipment != null)
        {
            Equipment = null;
        }
        Monster.Stats.Calculate(!isPreview);
    }

    public void Cleanup()
    {
        // Unlike Unequip, this does not recalculate the monster's stats.
        Equipment = null;
    }
}
