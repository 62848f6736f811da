/*
 * A pause menu list item that, when selected, moves itself or only its icon by SelectionOffset and
 * shows extra elements and its background. Deselecting reverses all of this. Both target positions
 * are worked out once in OnPositionUpdated and reused by OnSelect and OnDeselect.
 */
using TMPro;
using UnityEngine;

public class PauseMenuListItem : MenuListItem
{
    [Header("Additional Visuals")]
    public Vector3 SelectionOffset;
    public bool ApplyOffsetToIconOnly;

    internal Vector3 deselectedPosition;
    internal Vector3 selectedPosition;

    protected override void Awake()
    {
        base.Awake();
        OnPositionUpdated();

        foreach (GameObject element in AdditionalElements)
        {
            element.SetActive(false);
        }
    }

    /// <summary>
    /// Both positions come from the current world position. Calling this again while the item is
    /// still offset would make the offset spot the new resting position.
    /// </summary>
    internal override void OnPositionUpdated()
    {
        base.OnPositionUpdated();
        deselectedPosition = ApplyOffsetToIconOnly ? Icon.transform.position : transform.position;
        selectedPosition = ApplyOffsetToIconOnly ? Icon.transform.position + SelectionOffset : transform.position + SelectionOffset;
    }

    internal override void OnSelect()
    {
        base.OnSelect();

        // Extra elements appear only for enabled items, but the background is shown even for
        // disabled ones.
        if (!IsDisabled)
        {
            foreach (GameObject element in AdditionalElements)
            {
                element.SetActive(true);
            }
        }

        if (Background != null) { Background.gameObject.SetActive(true); }

        // Items with a fixed position never move, although their visuals still toggle.
        if (!FixedItemPosition)
        {
            if (ApplyOffsetToIconOnly)
            {
                Icon.transform.position = selectedPosition;
            }
            else
            {
                this.transform.position = selectedPosition;
            }
        }
    }

    internal override void OnDeselect()
    {
        base.OnDeselect();

        // Hides every extra element whether or not the item is disabled, undoing OnSelect.
        foreach (GameObject element in AdditionalElements)
        {
            element.SetActive(false);
        }

        if (Background != null) { Background.gameObject.SetActive(false); }

        if (!FixedItemPosition)
        {
            if (ApplyOffsetToIconOnly)
            {
                Icon.transform.position = deselectedPosition;
            }
            else
            {
                this.transform.position = deselectedPosition;
            }
        }
    }
}
