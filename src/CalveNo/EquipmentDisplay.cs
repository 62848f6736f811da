/*
 * Shows one equipment instance's icon, name and description, with keywords in the description
 * coloured by KeywordManager; a null instance hides all four display parts.
 */
using TMPro;
using UnityEngine;

public class EquipmentDisplay : MonoBehaviour
{
    public SpriteRenderer Icon;
    public TextMeshPro Name;
    public TextMeshPro Description;
    public TextMeshPro Subtext;
    public bool IsDetailedDescription;

    public void SetEquipment(EquipmentInstance equipment)
    {
        // Null hides every element, including Subtext, which this method otherwise activates but
        // never fills.
        if (equipment == null)
        {
            Icon.gameObject.SetActive(false);
            Name.gameObject.SetActive(false);
            Subtext.gameObject.SetActive(false);
            Description.gameObject.SetActive(false);
            return;
        }
        
        Icon.gameObject.SetActive(true);
        Name.gameObject.SetActive(true);
        Subtext.gameObject.SetActive(true);
        Description.gameObject.SetActive(true);
        
        Icon.sprite = equipment.GetIcon();
        Name.text = equipment.GetName();

        // IsDetailedDescription picks the full description over the short one.
        string desc = IsDetailedDescription ? equipment.Equipment.GetDescription(equipment) : equipment.Equipment.GetShortDescription(equipment, true);
        
        KeywordManager.Instance.FindAndColorizeKeywords(ref desc, null);

        Description.text = desc;
    }
}
