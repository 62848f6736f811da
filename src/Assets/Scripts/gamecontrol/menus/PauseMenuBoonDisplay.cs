/*
 * Fills the pause menu's boon panel with active boon names and descriptions, each list joined by "
 * | ". The panel hides itself when no area is set.
 */
using TMPro;
using UnityEngine;

public class PauseMenuBoonDisplay : MonoBehaviour
{
    [Header("References - Self")]
    public TextMeshPro BoonTitle;
    public TextMeshPro BoonDescription;

    public void Init()
    {
        gameObject.SetActive(ExplorationController.Instance.CurrentArea != EArea.None);

        var atviveBoons = ExplorationController.Instance.ActiveBoons;

        string bootNames = string.Empty;
        string boonDescriptions = string.Empty;

        if (atviveBoons != null)
        {
            atviveBoons.ForEach(x => bootNames += x.GetName() + " | ");
            atviveBoons.ForEach(x => boonDescriptions += x.GetDescription() + " | ");
        }

        
        // Strips the trailing " | ". For two boons, "A | B | " becomes "A | B". With no boons,
        // placeholders are shown instead.
        BoonTitle.text = (atviveBoons == null || atviveBoons.Count <= 0) ? Loca.TEXT("No Boon Active") : bootNames.Substring(0, bootNames.Length - 3);
        BoonDescription.text = (atviveBoons == null || atviveBoons.Count <= 0) ? "-" : boonDescriptions.Substring(0, boonDescriptions.Length - 3);
    }
}
