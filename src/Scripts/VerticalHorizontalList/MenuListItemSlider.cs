/*
 * Menu item holding a numeric value shown as a bar. Horizontal navigation steps the value by
 * Increment, clamped to MinValue..MaxValue. Each change redraws the bar width and value text and
 * can raise OnValueChanged. Colour updates extend the base scheme to the bar renderers and value
 * text.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuListItemSlider : MenuListItem
{
    /// <summary>
    /// Horizontal input counts only when its x component reaches this magnitude. For example, (0.5,
    /// 0.9) is not consumed.
    /// </summary>
    internal const float ACTIVATION_THRESHOLD = 0.75f;

    [Header("Slider Settings")]

    public SpriteRenderer BarRenderer;
    public SpriteRenderer BarBackgroundRenderer;
    public TMPro.TextMeshPro BarValueText;
    public float MaxWidth;

    public float MinValue = 0;
    public float Increment = 0.1f;
    public float MaxValue = 1;
    public bool ShowPercent = true;

    public UnityEvent<float> OnValueChanged;

    internal float currentFill = 0;

    /// <summary>
    /// Calls the base Awake explicitly, so selectability and UIOpeningAnim are set up before the
    /// bar is first drawn.
    /// </summary>
    internal void Awake()
    {
        base.Awake();

        UpdateBar();
    }

    internal void OnEnable()
    {
        UpdateBar();
    }

    /// <summary>
    /// No clamping happens here; Navigate clamps before calling. Passing false for shouldFireEvent
    /// updates the display without notifying listeners.
    /// </summary>
    public void SetValue(float value, bool shouldFireEvent = true)
    {
        currentFill = value;

        UpdateBar();

        if (shouldFireEvent)
        {
            OnValueChanged?.Invoke(value);
        }
    }

    public override bool Navigate(Vector2 direction)
    {
        base.Navigate(direction);

        // Strong horizontal input is reported as handled even while disabled; the value just does
        // not change.
        if ((direction.x >= ACTIVATION_THRESHOLD))
        {
            if (!IsDisabled)
            {
                SetValue(Mathf.Clamp(currentFill += Increment, MinValue, MaxValue));
            }
            return true;
        }
        else if ((direction.x <= -ACTIVATION_THRESHOLD))
        {
            if (!IsDisabled)
            {
                SetValue(Mathf.Clamp(currentFill -= Increment, MinValue, MaxValue));
            }
            return true;
        }

        return false;
    }

    public void UpdateBar()
    {
        var size = BarRenderer.size;
        // Width scales with value divided by MaxValue, not by the span from MinValue. With
        // MaxWidth 2, MaxValue 1 and value 0.5, the bar is 1 unit wide.
        size.x = Mathf.Lerp(0f, MaxWidth, currentFill / MaxValue);
        BarRenderer.size = size;

        // P0 shows the value times 100 as a percentage with no decimals; F0 shows the raw value
        // with no decimals.
        BarValueText.text = currentFill.ToString(ShowPercent ? "P0" : "F0");
    }

    /// <summary>
    /// After the base recolour, the bar and value text take the active state's colours. In the
    /// deselected state they keep whatever colour they last had.
    /// </summary>
    public override void UpdateColor()
    {
        base.UpdateColor();

        if (IsLocked)
        {
            UpdateColorForBar(LockedColors.AdditionalElementColor);
            UpdateColorForElement(BarValueText, LockedColors.MainTextColor);
        }
        else if (IsDisabled)
        {
            UpdateColorForBar(DisabledColors.AdditionalElementColor);
            UpdateColorForElement(BarValueText, DisabledColors.MainTextColor);
        }
        else if (IsSelected)
        {
            UpdateColorForBar(SelectedColors.AdditionalElementColor);
            UpdateColorForElement(BarValueText, SelectedColors.MainTextColor);
        }
    }

    private void UpdateColorForBar(Color color)
    {
        UpdateColorForElement(BarRenderer, color);
        UpdateColorForElement(BarBackgroundRenderer, color);
    }
}
