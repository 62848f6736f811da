/*
 * Base component for one entry in a menu list. It fills its text, icon and info renderers from an
 * IMenuListDisplayable, or from a plain string. It tracks locked, disabled and selected state and
 * recolours itself from the matching colour set. Setting IsSelected runs OnSelect or OnDeselect
 * and fires hover tweens. It also reports a world-space bounds rectangle and a click area that can
 * be overridden. Subclasses extend Navigate, Confirm and the selection hooks to add sliders,
 * toggles and animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base class for all menu items in menu lists.
/// </summary>
public class MenuListItem : MonoBehaviour, ISelectionViewSelectable
{
    [Header("Base Infos")]
    public TMPro.TextMeshPro Text;
    public TMPro.TextMeshPro InfoText;
    public SpriteRenderer Icon;
    public SpriteRenderer Background;

    [Header("Additional Infos")]
    public Vector2 ItemSize;
    /// <summary>
    /// Added to the bounds origin, and used as the click offset unless OverrideClickSize is set.
    /// </summary>
    public Vector2 ItemOffset;
    public bool UseItemSizeForBounds;

    [Space]
    [Localisation]
    [SerializeField] public string ItemDescription;

    public ButtonViewSettings[] InputOptions;

    [Space]
    public bool DisplayWhenEmpty;
    public List<GameObject> AdditionalElements;

    public bool FixedItemPosition;
    public bool OverrideClickSize;
    [DrawIf("OverrideClickSize", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector2 ClickSize;
    [DrawIf("OverrideClickSize", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector2 ClickOffset;

    [Header("Color Settings")]
    public MenuListColorSetting LockedColors = new MenuListColorSetting
    {
        AdditionalElementColor = new Color(0.4f, 0.4f, 0.4f),
        MainTextColor = new Color(0.3f, 0.3f, 0.3f),
        InfoTextColor = new Color(0.3f, 0.3f, 0.3f),
        BackgroundColor = new Color(0.7f, 0.7f, 0.7f)
    };
    public MenuListColorSetting DisabledColors = new MenuListColorSetting
    {
        AdditionalElementColor = new Color(0.6f, 0.6f, 0.6f),
        MainTextColor = new Color(0.6f, 0.6f, 0.6f),
        InfoTextColor = new Color(0.6f, 0.6f, 0.6f),
        BackgroundColor = Color.white
    };
    public MenuListColorSetting SelectedColors = new MenuListColorSetting
    {
        AdditionalElementColor = Color.white,
        MainTextColor = Color.white,
        InfoTextColor = Color.white,
        BackgroundColor = Color.white
    };
    public MenuListColorSetting DeselectedColors = new MenuListColorSetting
    {
        AdditionalElementColor = Color.white,
        MainTextColor = Color.white,
        InfoTextColor = Color.white,
        BackgroundColor = Color.white
    };
    /// <summary>
    /// When false, UpdateColor does nothing, so state changes leave all colours as they are.
    /// </summary>
    public bool UpdateColors = true;

    public UnityEvent<MenuListItem> OnItemSelected;
    public UnityEvent<MenuListItem> OnItemHovered;

    protected const float ChangePositionTime = 0.08f;

    public IMenuListDisplayable Displayable { get; protected set; }
    public bool IsLocked { get; protected set; }
    public bool IsDisabled { get; protected set; }
    public bool IsSelectable { get; set; }
    public UIOpeningAnim UIOpeningAnim { get; set; }

    internal bool isSelected = false;
    /// <summary>
    /// Assigning the current value again returns early, so OnSelect and the tweens fire only on a
    /// real change.
    /// </summary>
    public virtual bool IsSelected
    {
        get { return isSelected; }
        set
        {
            if (isSelected == value)
            {
                return;
            }

            // The field is stored before the hooks run, so the UpdateColor call inside OnSelect or
            // OnDeselect already sees the new selection state.
            isSelected = value;

            if (isSelected)
            {
                OnSelect();
                Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverStart);

                return;
            }

            OnDeselect();
            Utils.TriggerTweens(gameObject, ETweenTrigger.OnHoverEnd);
        }
    }

    /// <summary>
    /// UIOpeningAnim is optional and may be null. OnHovered and OnHoveredEnd guard it with the
    /// null-conditional operator.
    /// </summary>
    protected virtual void Awake()
    {
        IsSelectable = true;
        UIOpeningAnim = this.GetComponent<UIOpeningAnim>();
    }

    /// <summary>
    /// Works in two stages. Visibility and selectability are settled first from DisplayWhenEmpty,
    /// then the content is filled only when the displayable is non-null. Colours are refreshed at
    /// the end in every case.
    /// </summary>
    public virtual void SetDisplayable(IMenuListDisplayable displayable)
    {
        Displayable = displayable;

        if (DisplayWhenEmpty)
        {
            // The "empty" text is written only for a null displayable; a non-null one gets its
            // name written below.
            if ((Displayable == null) && (Text != null))
            {
                Text.text = Loca.TEXT("empty");
            }

            if (Icon != null)
            {
                Icon.gameObject.SetActive(Displayable != null);
            }

            if (InfoText != null)
            {
                InfoText.gameObject.SetActive(Displayable != null);
            }

            IsSelectable = true;

            gameObject.SetActive(true);
        }

        else
        {
            gameObject.SetActive(Displayable != null);
            IsSelectable = (Displayable != null);
        }

        if (Displayable != null)
        {
            if (Text != null)
            {
                Text.text = displayable.GetName();
            }

            // Display runs after the name is written but before the icon and info text are set. It
            // can therefore change the name, but whatever it puts on Icon or InfoText is
            // overwritten below.
            displayable.Display(this);

            if (Icon != null)
            {
                if (displayable.GetIcon() != null)
                {
                    Icon.sprite = displayable.GetIcon();
                    Icon.gameObject.SetActive(true);
                }
                else
                {
                    Icon.gameObject.SetActive(false);
                }
            }

            if (InfoText != null)
            {
                var info = displayable.GetInfoText();
                // Only an exactly empty string hides the info text; any other value, including
                // null, activates it.
                if (info != string.Empty)
                {
                    InfoText.gameObject.SetActive(true);
                    InfoText.text = info;
                }
                else
                {
                    InfoText.gameObject.SetActive(false);
                }
            }
        }

        UpdateColor();
    }

    /// <summary>
    /// Shows a plain label with no backing data. It clears Displayable, hides the icon and info
    /// text, and forces the item visible and selectable. Text must be assigned, and colours are not
    /// refreshed here.
    /// </summary>
    public virtual void SetText(string textValue)
    {
        Text.text = textValue;
        Displayable = null;

        if (Icon != null)
        {
            Icon.gameObject.SetActive(false);
        }

        if (InfoText != null)
        {
            InfoText.gameObject.SetActive(false);
        }

        gameObject.SetActive(true);
        IsSelectable = true;
    }

    /// <summary>
    /// Returns a world-space rectangle centred on the item's position and shifted by ItemOffset.
    /// Sizing comes from ItemSize if flagged, otherwise Text bounds when there is no Background,
    /// otherwise Background bounds; with neither it returns Rect.zero. For example, position (10,5)
    /// with ItemSize (4,2) gives x 8, y 4, width 4, height 2.
    /// </summary>
    public virtual Rect GetBounds()
    {
        if (UseItemSizeForBounds)
        {
            return new Rect(gameObject.transform.position - new Vector3(ItemSize.x / 2, ItemSize.y / 2) + (Vector3)ItemOffset, ItemSize);
        }
        else if (Background == null)
        {
            if (Text != null)
            {
                return new Rect(gameObject.transform.position - new Vector3(Text.bounds.size.x / 2, Text.bounds.size.y / 2) + (Vector3)ItemOffset, Text.bounds.size);
            }
            else
            {
                return Rect.zero;
            }
        }

        return new Rect(gameObject.transform.position - new Vector3(Background.bounds.size.x / 2, Background.bounds.size.y / 2) + (Vector3)ItemOffset, Background.bounds.size);
    }
    internal virtual void OnSelect()
    {
        UpdateColor();
    }

    internal virtual void OnDeselect()
    {
        UpdateColor();
    }

    internal virtual void OnHovered()
    {
        UIOpeningAnim?.Open(true);
    }
    internal virtual void OnHoveredEnd()
    {
        UIOpeningAnim?.Close();
    }

    internal virtual void OnPositionUpdated()
    {
    }

    public virtual void SetDisabled(bool disabled)
    {
        IsDisabled = disabled;
        UpdateColor();
    }

    public virtual void SetLocked(bool isLocked)
    {
        IsLocked = isLocked;
        UpdateColor();
    }

    /// <summary>
    /// Returning false means the direction was not consumed. Subclasses return true when they
    /// handle horizontal input.
    /// </summary>
    public virtual bool Navigate(Vector2 direction)
    {
        // 'Abstract' base stub
        return false;
    }

    public virtual void Confirm()
    {
        // 'Abstract' base stub
    }

    public virtual void UpdateColor()
    {
        if (!UpdateColors)
        {
            return;
        }

        if (IsLocked)
        {
            UpdateColorBaseElements(LockedColors.AdditionalElementColor);
            UpdateColorForElement(Text, LockedColors.MainTextColor);
            UpdateColorForElement(InfoText, LockedColors.InfoTextColor);
            UpdateColorForElement(Background, LockedColors.BackgroundColor);
        }
        else if (IsDisabled)
        {
            UpdateColorBaseElements(DisabledColors.AdditionalElementColor);
            UpdateColorForElement(Text, DisabledColors.MainTextColor);
            UpdateColorForElement(InfoText, DisabledColors.InfoTextColor);
            UpdateColorForElement(Background, DisabledColors.BackgroundColor);
        }
        else if (IsSelected)
        {
            UpdateColorBaseElements(SelectedColors.AdditionalElementColor);
            UpdateColorForElement(Text, SelectedColors.MainTextColor);
            UpdateColorForElement(InfoText, SelectedColors.InfoTextColor);
            UpdateColorForElement(Background, SelectedColors.BackgroundColor);
        }
        else
        {
            UpdateColorBaseElements(DeselectedColors.AdditionalElementColor);
            UpdateColorForElement(Text, DeselectedColors.MainTextColor);
            UpdateColorForElement(InfoText, DeselectedColors.InfoTextColor);
            UpdateColorForElement(Background, DeselectedColors.BackgroundColor);
        }
    }

    /// <summary>
    /// Recolours the Icon and, for each additional element, its SpriteRenderer and TextMeshPro.
    /// Components an element lacks come back null and are skipped in UpdateColorForElement.
    /// </summary>
    protected virtual void UpdateColorBaseElements(Color color)
    {
        UpdateColorForElement(Icon, color);

        if (AdditionalElements == null)
        {
            return;
        }

        for (int count = 0; count < AdditionalElements.Count; count++)
        {
            UpdateColorForElement(AdditionalElements[count].GetComponent<SpriteRenderer>(), color);
            UpdateColorForElement(AdditionalElements[count].GetComponent<TMPro.TextMeshPro>(), color);
        }
    }

    protected virtual void UpdateColorForElement(Component element, Color color)
    {
        if (element == null)
        {
            return;
        }

        // The colour goes through SpriteColor, with this item passed as the third argument.
        SpriteColor.SetColor(element.gameObject, color, this);
    }

    /// <summary>
    /// Click size and offset switch together: both come from the override fields, or both from
    /// ItemSize and ItemOffset.
    /// </summary>
    public Vector2 GetClickSize()
    {
        if (OverrideClickSize)
        {
            return ClickSize;
        }

        return ItemSize;
    }

    public Vector2 GetClickOffset()
    {
        if (OverrideClickSize)
        {
            return ClickOffset;
        }

        return ItemOffset;
    }

    #region Color Setting Classes
    [System.Serializable]
    public class MenuListColorSetting
    {
        public Color AdditionalElementColor;
        public Color MainTextColor;
        public Color InfoTextColor;
        public Color BackgroundColor;
    }
    #endregion
}
