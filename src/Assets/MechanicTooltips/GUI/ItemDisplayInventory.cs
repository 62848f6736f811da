/*
 * Shows one inventory slot: an item's icon with a shadow and a count label, plus a selected state
 * that raises the icon and shows a border and background. Awake records the icon's resting
 * position and hides everything. One of the SetUp overloads fills and shows the slot, Deactivate
 * empties it, and SetSelected toggles the highlight without changing what is shown.
 */
using TMPro;
using UnityEngine;

public class ItemDisplayInventory : MenuListItem
{
    [Header("References - Self")]
    public MenuListItem MenuItem;
    public SpriteRenderer ObjectToDisplay;
    public GameObject Shadow;
    public GameObject SelectedBorder;
    public GameObject SelectedBackground;
    public TextMeshPro Amount;

    [Header("Settings")]
    public float HeightIncreaseWhenSelected = 5;

    /// <summary>
    /// Captured once in Awake. selectedPosition is the same point raised by
    /// HeightIncreaseWhenSelected, so a resting y of 10 becomes 15 with the default of 5.
    /// </summary>
    private Vector3 basePosition;
    private Vector3 selectedPosition;
    /// <summary>
    /// Controls the count label in ShowObject: a negative value hides it, and zero or more shows
    /// it.
    /// </summary>
    private int amount;

    public BaseItem Item { get; set; }

    protected override void Awake()
    {
        base.Awake();
        basePosition = ObjectToDisplay.gameObject.transform.localPosition;
        selectedPosition = basePosition;
        selectedPosition.y += HeightIncreaseWhenSelected;
        SetSelected(false);
        ShowObject(false);
    }

    public void SetUp(ConsumableInstance consumableInstance)
    {
        ObjectToDisplay.sprite = consumableInstance.GetIcon();
        Item = consumableInstance.Consumable;
        // Zero keeps the label visible so that the charges text shows, for example "2/3".
        amount = 0;
        Amount.text = Loca.TEXT_FORMAT("{0}/{1}", consumableInstance.Charges, consumableInstance.GetMaxCharges());
        SetSelected(false);
        ShowObject(true);
    }

    public void SetUp(BaseItem item, int amount = -1)
    {
        Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverEnd, true);
        ObjectToDisplay.sprite = item.GetIcon();
        Item = item;
        // The default of -1 hides the count label. Only a positive amount rewrites the label text
        // as "x" followed by the amount.
        this.amount = amount;
        if (amount > 0)
            Amount.text = Loca.TEXT_FORMAT("x{0}", this.amount);
        SetSelected(false);
        ShowObject(true);
    }

    public void Deactivate()
    {
        ObjectToDisplay.sprite = null;
        Item = null;
        SetSelected(false);
        ShowObject(false);
    }

    public void SetSelected(bool active)
    {
        ObjectToDisplay.gameObject.transform.localPosition = active ? selectedPosition : basePosition;
        SelectedBorder.SetActive(active);
        SelectedBackground.SetActive(active);
    }

    private void ShowObject(bool showObject)
    {
        ObjectToDisplay.gameObject.SetActive(showObject);
        Shadow.SetActive(showObject);
        Amount.gameObject.SetActive(amount >= 0 & showObject);
    }
}
