/*
 * Menu item combining an on/off toggle with a slider that works only while on and not disabled.
 * Keyboard input and clicks on the left or right controls step the value by Increment through
 * Navigate. Pressing on the bar starts a drag: Update then maps the pointer's x position onto
 * MinValue..MaxValue each frame, and the global left-mouse release ends it. Changing the toggle
 * swaps the toggle sprite, recolours the bar and switches the attached mouse handlers on or off.
 * Step changes raise OnSliderValueChanged, drag changes raise OnSliderValueDragged, and toggling
 * raises OnToggle.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuListItemSliderAndToggle : MenuListItem
{
    internal const float ACTIVATION_THRESHOLD = 0.75f;

    [Header("Slider Settings")]

    public SpriteRenderer BarRenderer;
    public TMPro.TextMeshPro BarValueText;
    public SpriteRenderer[] AdditionalBarElements;
    public float MaxWidth;

    public float Increment = 0.1f;
    public float MinValue = 0;
    public float MaxValue = 1;

    /// <summary>
    /// These handlers are enabled only while the toggle is on and the item is not disabled, so the
    /// bar ignores the mouse otherwise.
    /// </summary>
    public System.Collections.Generic.List<MouseEventHandler> MouseEvents;

    [Header("Toggle Settings")]

    public SpriteRenderer ToggleRenderer;
    public Sprite ActiveSprite;
    public Sprite InactiveSprite;

    /// <summary>
    /// Applied to the bar, value text and every additional bar element while on and enabled.
    /// InactiveBarColor is used in every other case.
    /// </summary>
    public Color ActiveBarColor = Color.white;
    public Color InactiveBarColor = Color.white;

    [Header("Events")]

    public UnityEvent<float> OnSliderValueChanged;
    public UnityEvent<float> OnSliderValueDragged;
    public UnityEvent<bool> OnToggle;

    internal float currentFill = 0;
    /// <summary>
    /// Scene-set colours of the bar and value text, captured in Awake before UpdateBar recolours
    /// them.
    /// </summary>
    internal Color barBaseColor;
    internal Color textBaseColor;
    internal bool isOn;

    /// <summary>
    /// Set by MousePressedOnBar and cleared by the global mouse release or when the object is
    /// disabled.
    /// </summary>
    internal bool isMouseDraggingBar = false;

    internal void Awake()
    {
        base.Awake();

        barBaseColor = BarRenderer.color;
        textBaseColor = BarValueText.color;

        UpdateBar();
    }

    /// <summary>
    /// Listens to the global release rather than a bar event, so a drag ends even if the pointer is
    /// released off the bar. MouseInputController.Instance must exist by Start.
    /// </summary>
    internal void Start()
    {
        var inputController = MouseInputController.Instance;
        inputController.OnLeftMouseReleased += MouseReleasedOnBar;
    }

    /// <summary>
    /// Clears the drag so Update does not resume it when the object is enabled again.
    /// </summary>
    internal void OnDisable()
    {
        isMouseDraggingBar = false;
    }

    /// <summary>
    /// After the base recolour, mouse handlers and bar colours are refreshed, since both depend on
    /// IsDisabled.
    /// </summary>
    public override void SetDisabled(bool disabled)
    {
        base.SetDisabled(disabled);

        UpdateMouseEvents();
        UpdateBar();
    }

    private void UpdateMouseEvents()
    {
        if (MouseEvents != null)
        {
            foreach (var item in MouseEvents)
            {
                item.enabled = !IsDisabled && isOn;
            }
        }
    }

    /// <summary>
    /// Ignored while disabled; the value is not clamped and the toggle state is not checked here.
    /// The drag path passes false for shouldFireEvent and true for shouldFireDragEvent, so dragging
    /// raises only OnSliderValueDragged.
    /// </summary>
    public void SetSliderValue(float value, bool shouldFireEvent = true, bool shouldFireDragEvent = false)
    {
        if (IsDisabled)
        {
            return;
        }

        currentFill = value;

        UpdateBar();

        if (shouldFireEvent)
        {
            OnSliderValueChanged?.Invoke(value);
        }

        if (shouldFireDragEvent)
        {
            OnSliderValueDragged?.Invoke(value);
        }
    }
    /// <summary>
    /// Marks the click as consumed for this frame, then steps down through Navigate; x = -1 passes
    /// the threshold.
    /// </summary>
    public void MouseClickedLeft()
    {
        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
        Navigate(new Vector2(-1, 0));
    }

    public void MouseClickedRight()
    {
        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
        Navigate(new Vector2(1, 0));
    }

    public void MousePressedOnBar()
    {
        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
        isMouseDraggingBar = true;
    }

    public void MouseReleasedOnBar()
    {
        isMouseDraggingBar = false;
    }


    private void Update()
    {
        if (isMouseDraggingBar)
        {
            var position = MouseInputController.Instance.GetMouseUIPosition();
            // Progress is measured from the bar's transform x across MaxWidth. For example, a bar
            // at x 3 with MaxWidth 4 and the pointer at 5 gives 0.5, so the value is halfway
            // between MinValue and MaxValue. Clamp01 pins a pointer beyond either end to the
            // limit.
            float progress = Mathf.Clamp01((position.x - BarRenderer.transform.position.x) / MaxWidth);
            float newValue = Mathf.Lerp(MinValue, MaxValue, progress);

            // Skipping unchanged values keeps a stationary drag from firing the drag event every
            // frame.
            if (newValue != currentFill)
            {
                SetSliderValue(newValue, shouldFireEvent: false, shouldFireDragEvent: true);
            }
        }
    }

    /// <summary>
    /// Steps only while on; disabled items are stopped inside SetSliderValue. Strong horizontal
    /// input returns true either way, so it is consumed even when nothing changes.
    /// </summary>
    public override bool Navigate(Vector2 direction)
    {
        base.Navigate(direction);

        if ((direction.x >= ACTIVATION_THRESHOLD))
        {
            if (isOn)
            {
                SetSliderValue(Mathf.Clamp(currentFill + Increment, MinValue, MaxValue));
            }
            return true;
        }
        else if ((direction.x <= -ACTIVATION_THRESHOLD))
        {
            if (isOn)
            {
                SetSliderValue(Mathf.Clamp(currentFill - Increment, MinValue, MaxValue));
            }
            return true;
        }

        return false;
    }

    internal void UpdateBar()
    {
        var size = BarRenderer.size;
        size.x = Mathf.Lerp(0f, MaxWidth, currentFill / MaxValue);
        BarRenderer.size = size;

        // Always formatted as a percentage, with no option for a plain number.
        BarValueText.text = currentFill.ToString("P0");

        if (isOn && !IsDisabled)
        {
            SpriteColor.SetColor(BarRenderer.gameObject, ActiveBarColor, this);
            SpriteColor.SetColor(BarValueText.gameObject, ActiveBarColor, this);
            foreach (var element in AdditionalBarElements)
            {
                SpriteColor.SetColor(element.gameObject, ActiveBarColor, this);
            }
        }
        else
        {
            SpriteColor.SetColor(BarRenderer.gameObject, InactiveBarColor, this);
            SpriteColor.SetColor(BarValueText.gameObject, InactiveBarColor, this);
            foreach (var element in AdditionalBarElements)
            {
                SpriteColor.SetColor(element.gameObject, InactiveBarColor, this);
            }
        }
    }

    /// <summary>
    /// Ignored while disabled. Mouse handlers, sprite and bar colours are updated before OnToggle
    /// fires, so listeners see the finished state.
    /// </summary>
    public void SetToggleState(bool isOn, bool shouldFireEvent = true)
    {
        if (IsDisabled)
        {
            return;
        }

        this.isOn = isOn;

        UpdateMouseEvents();
        UpdateToggleSprite();
        UpdateBar();

        if (shouldFireEvent)
        {
            OnToggle.Invoke(isOn);
        }
    }

    /// <summary>
    /// Confirming flips the toggle; SetToggleState blocks this while disabled.
    /// </summary>
    public override void Confirm()
    {
        base.Confirm();

        SetToggleState(!isOn);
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
