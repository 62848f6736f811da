/*
 * Draws one row of the upgrade shop for a single MetaUpgrade and switches between three exclusive
 * containers: locked, purchased and available. Initialize stores the upgrade, sets the monster
 * memento icon and draws the row. The OnSelect and OnDeselect overrides redraw it, so colours and
 * the selected backgrounds follow the cursor. Each redraw reads the state again from the upgrade
 * and from ProgressManager, so the row shows a purchase the next time it is drawn.
 */
using UnityEngine;

public class MetaUpgradeItemDisplay : PauseMenuListItem
{
    [Header("References - Self")]
    public GameObject ContainerAvailable; 
    public TMPro.TextMeshPro AvailableItemName;
    public TMPro.TextMeshPro AvailableItemPrice;
    public SpriteRenderer AvailablePriceIcon;
    public SpriteRenderer MonsterMemento;

    [Space]
    public GameObject ContainerPurchased;
    public TMPro.TextMeshPro PurchasedItemName;
    public TMPro.TextMeshPro PurchasedLabel;

    [Space]
    public GameObject ContainerLocked;

    [Space]
    public GameObject ContainerBackground;
    [Space]
    public GameObject ContainerBackgroundSelected;
    public GameObject BackgroundSelected;

    [Header("References - Assets")]
    [SerializeField] Sprite AetherCrystalIcon;
    [SerializeField] Sprite LurkerTeethIcon;

    [Header("Settings")]
    public Color TextColorNormal;
    public Color TextColorSelected;
    public Color TextColorDisabled;

    public Color PriceColorNormal;
    public Color PriceColorSelected;
    public Color PriceColorDisabled; 

    public Color BackgroundColorNormal;
    public Color BackgroundColorPurchased;

    /// <summary>
    /// Set only by Initialize. UpdateDisplay falls back to the locked look while it is null.
    /// </summary>
    MetaUpgrade displayedUpgrade;
    public MetaUpgrade DisplayedUpgrade => displayedUpgrade;

    public void Initialize(MetaUpgrade displayedUpgrade)
    {
        this.displayedUpgrade = displayedUpgrade;


        // The memento icon comes from the monster's Normal shift. Upgrades that unlock no monster
        // hide the icon instead.
        if(displayedUpgrade.UnlockedMonster != null)
        {
            MonsterMemento.sprite = ItemManager.Instance.GetMementoForMonster(displayedUpgrade.UnlockedMonster.GetComponent<Monster>(), EMonsterShift.Normal).GetIcon();
        }
        else
        {
            MonsterMemento.gameObject.SetActive(false);
        }
        
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        if (displayedUpgrade == null)
        {
            Debug.LogWarning("Meta Upgrade Item Display - Trying to display an item, but the display is not initialized");
            ShowLocked();
            return;
        }

        // The checks run in a fixed order. An upgrade that fails CanUnlockMetaUpgrade shows as
        // locked even if it is already owned, and only unlockable, unowned upgrades reach
        // ShowAvailable.
        if (!displayedUpgrade.CanUnlockMetaUpgrade())
        {
            ShowLocked();
            return;
        }

        if (ProgressManager.Instance.HasMetaUpgrade(displayedUpgrade))
        {
            ShowPurchased();
            return;
        }
        
        ShowAvailable();
    }

    void ShowLocked()
    {
        ContainerAvailable.SetActive(false);
        ContainerPurchased.SetActive(false);
        ContainerLocked.SetActive(true);

        ContainerBackground.SetActive(true);
        // Locked rows keep the normal background. The selected frame follows IsSelected, and the
        // highlight stays off.
        ContainerBackgroundSelected.SetActive(IsSelected);
        BackgroundSelected.SetActive(false);
        
        
        MonsterMemento.gameObject.SetActive(false);
        PurchasedItemName.text = displayedUpgrade.GetName();
        // The name is written into the purchased text field even though that container is hidden
        // here, and the label is masked.
        PurchasedLabel.text = "?????";
    }

    void ShowPurchased()
    {
        ContainerAvailable.SetActive(false);
        ContainerPurchased.SetActive(true);
        ContainerLocked.SetActive(false);

        ContainerBackground.SetActive(true);
        ContainerBackgroundSelected.SetActive(IsSelected);
        BackgroundSelected.SetActive(false);
        
        MonsterMemento.gameObject.SetActive(true);
        PurchasedItemName.text = displayedUpgrade.GetName();
        PurchasedLabel.text = Loca.TEXT("Purchased");
        // Purchased rows tint the inherited Background with their own colour.
        SpriteColor.SetColor(Background.gameObject, BackgroundColorPurchased,null);
    }

    void ShowAvailable()
    {
        ContainerAvailable.SetActive(true);
        ContainerPurchased.SetActive(false);
        ContainerLocked.SetActive(false);

        AvailableItemName.text = displayedUpgrade.GetName();
        AvailableItemPrice.text = displayedUpgrade.Cost.ToString();
        MonsterMemento.gameObject.SetActive(true);

        // Any currency other than LurkerTeeth gets the crystal icon.
        if (displayedUpgrade.CostCurrency == ECollectibleLoot.LurkerTeeth)
        {
            AvailablePriceIcon.sprite = LurkerTeethIcon; 
        }
        else
        {
            AvailablePriceIcon.sprite = AetherCrystalIcon;
        }

        // Affordable rows take their text colours from the selection state, and only they show the
        // BackgroundSelected highlight. Unaffordable rows always use the disabled colours.
        if (displayedUpgrade.CanBeAfforded())
        {
            SpriteColor.SetColor(AvailableItemPrice.gameObject, IsSelected ? PriceColorSelected : PriceColorNormal, null);
            SpriteColor.SetColor(AvailablePriceIcon.gameObject, IsSelected ? PriceColorSelected : PriceColorNormal, null);
            SpriteColor.SetColor(AvailableItemName.gameObject, IsSelected ? TextColorSelected : TextColorNormal, null);
            // While selected, an affordable row hides the normal background and shows both
            // selected layers.
            ContainerBackground.SetActive(!IsSelected);
            ContainerBackgroundSelected.SetActive(IsSelected);
            BackgroundSelected.SetActive(IsSelected);
        }
        else
        {
            SpriteColor.SetColor(AvailableItemPrice.gameObject, PriceColorDisabled,null);
            SpriteColor.SetColor(AvailablePriceIcon.gameObject, PriceColorDisabled,null);
            SpriteColor.SetColor(AvailableItemName.gameObject, TextColorDisabled,null);
            ContainerBackground.SetActive(true);
            ContainerBackgroundSelected.SetActive(IsSelected);
            BackgroundSelected.SetActive(false);
        }
    }

    /// <summary>
    /// The row is redrawn after the base handling, so its colours and backgrounds match the new
    /// selection state.
    /// </summary>
    internal override void OnSelect()
    {
        base.OnSelect();
        UpdateDisplay();
    }

    internal override void OnDeselect()
    {
        base.OnDeselect();
        UpdateDisplay();
    }
}
