/*
 * Menu item with an on/off state shown by a sprite. Confirm flips the state unless the item is
 * disabled. SetState stores the value, swaps the sprite unless DisableUpdateToggleSprite is set,
 * and raises OnToggle when asked.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuListItemToggle : MenuListItem
{
    [Header("Toggle Settings")]

    public SpriteRenderer ToggleRenderer;
    public Sprite ActiveSprite;
    public Sprite InactiveSprite;
    public bool DisableUpdateToggleSprite;

    public UnityEvent<bool> OnToggle;

    internal bool isOn;

    /// <summary>
    /// Does not check IsDisabled, so code calling it directly can still change a disabled toggle;
    /// only Confirm is blocked.
    /// </summary>
    public void SetState(bool isOn, bool shouldFireEvent = true)
    {
        this.isOn = isOn;

        if (!DisableUpdateToggleSprite)
        {
            UpdateToggleSprite();
        }

        if (shouldFireEvent)
        {
            OnToggle.Invoke(isOn);
        }
    }

    public override void Confirm()
    {
        base.Confirm();

        if (!IsDisabled)
        {
            SetState(!isOn);
        }
    }

    internal void UpdateToggleSprite()
    {
        if (isOn)
        {
            ToggleRenderer.sprite = ActiveSprite;
        }
        else
        {
            ToggleRenderer.sprite = InactiveSprite;
        }
    }
}
