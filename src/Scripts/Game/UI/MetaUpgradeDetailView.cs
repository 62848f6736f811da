/*
 * Fills a detail panel from one MetaUpgrade. Null hides the content root and leaves the old texts
 * behind it; otherwise title and icon are set, and the description and cost follow the upgrade's
 * state.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Description panel of the meta upgrade menu for the hovered upgrade. Empty when no upgrade is shown.
/// </summary>
public class MetaUpgradeDetailView : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject ContentRoot;
    public TextMeshPro Title;
    public TextMeshPro Description;
    public TextMeshPro CostText;
    public SpriteRenderer Icon;

    public MetaUpgrade DisplayedUpgrade { get; private set; }

    public void Show(MetaUpgrade upgrade)
    {
        DisplayedUpgrade = upgrade;
        ContentRoot.SetActive(upgrade != null);

        if (upgrade == null)
        {
            return;
        }

        Title.text = upgrade.GetName();
        Icon.sprite = upgrade.GetIcon();

        // Unlocked shows the info text with a localised "Unlocked" label. Unlockable shows the
        // info text and cost. Anything else shows the locked description with the cost.
        if (upgrade.IsUnlocked())
        {
            Description.text = upgrade.GetInfoText();
            CostText.text = Loca.TEXT("Unlocked");
        }
        else if (upgrade.CanUnlockMetaUpgrade())
        {
            Description.text = upgrade.GetInfoText();
            CostText.text = upgrade.Cost.ToString();
        }
        else
        {
            Description.text = upgrade.GetLockedDescription();
            CostText.text = upgrade.Cost.ToString();
        }
    }
}
