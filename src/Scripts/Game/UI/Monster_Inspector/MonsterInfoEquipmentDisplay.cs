/*
 * Shows one equipment slot in the monster info view: its name, its short description with keywords
 * coloured in, and its icon. An empty slot shows a localized "Empty" label, a blank description
 * and no icon.
 */
using UnityEngine;

//EquipmentDisplay but monsterinfo
public class ExplorationMonsterInfoEquipmentDisplay : MenuListItem
{
    [Header("References - Self")]
    public TMPro.TextMeshPro EquipmentName;
    public TMPro.TextMeshPro EquipmentDescription;
    public SpriteRenderer EquipmentIcon;

    public EquipmentInstance DisplayedEquipment;

    public void SetEquipment(EquipmentInstance equipment)
    {
        // The slot value is stored even when it is null, so readers of DisplayedEquipment see the
        // empty slot.
        DisplayedEquipment = equipment;

        EquipmentName.text = equipment != null ? equipment.Equipment.GetName() : Loca.TEXT("Empty");
        if(equipment != null)
        {
            string description = equipment.Equipment.GetShortDescription(equipment);
            // The description is passed by reference and coloured in place before it is shown.
            KeywordManager.Instance.FindAndColorizeKeywords(ref description);
            EquipmentDescription.text = description;
        }
        else
        {
            EquipmentDescription.text = "";
        }

        EquipmentIcon.sprite = equipment != null ? equipment.Equipment.GetIcon() : null;
    }
}
