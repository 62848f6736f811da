/*
 * Draws an input prompt: a row of key or button icons for the action mapped to InputType, next to
 * optional description text. Show builds the icons through UpdateKey and subscribes UpdateKey to
 * InputTracker device changes, so the icons are rebuilt when the player switches device; OnDisable
 * removes that subscription. UpdateKey resolves the bindings, reuses or spawns pooled
 * SingleButtonView instances in ButtonContainer, then raises OnLayoutChanged. Each frame, Update
 * handles hover tinting and click-on-release, but only when OnMouseClicked has persistent
 * listeners. ButtonViewSettings carries the values that ApplySettings applies from code.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class ButtonView : MonoBehaviour, ILayoutElement
{
    public EInputType InputType = EInputType.Interact;
    public EInputDisplayOverride InputDisplayOverride;
    public UnityEvent OnMouseClicked;

    public SpriteRenderer Background;
    public TextMeshPro DescriptionText;
    public HorizontalUiLayoutGroup ButtonContainer;
    public SingleButtonView ButtonPrefab; // reference to the SingleButtonView this button contains

    /// <summary>
    /// Works as a pool. It only grows, and entries beyond the current binding count are deactivated
    /// rather than destroyed.
    /// </summary>
    private List<SingleButtonView> buttonsList = new();  // list of spawned SingleButtonView
    public bool UpdateOnStart;
    public bool ForceKeyboardVisuals;
    public bool FixedDescriptionPosition;
    public bool HideDescription;

    public Color MouseHoverColor = Color.yellow;

    public UnityEvent OnLayoutChanged;
    protected Color KeyNameOriginalColor;
    public InputActions LinkedInput { get; set; }
    /// <summary>
    /// Static, so it is shared by every ButtonView. While set, any ButtonView that runs UpdateKey
    /// deactivates its own GameObject instead of building icons.
    /// </summary>
    public static bool Disabled;

    /// <summary>
    /// Hover state is tracked so that sound and tint change only on enter and exit. Both flags are
    /// cleared in OnDisable so that a re-enabled view starts with no hover and no pending press.
    /// </summary>
    private bool mouseInsideThisObject = false;
    private bool mousePressedOnThisObject = false;

    private void OnEnable()
    {
        // Without UpdateOnStart nothing is built or subscribed here, and the owner must call Show
        // itself.
        if (!UpdateOnStart)
        {
            return;
        }

        if (GameController.Instance == null)
        {
            return;
        }

        Show();
    }

    private void OnDisable()
    {
        if (GameController.Instance == null || InputTracker.Instance == null)
        {
            return;
        }

        InputTracker.Instance.RemoveDeviceChangedListener(UpdateKey);

        mouseInsideThisObject = false;
        mousePressedOnThisObject = false;
    }

    public void Show()
    {
        UpdateKey();

        if (DescriptionText != null)
        {
            if (HideDescription)
            {
                DescriptionText.gameObject.SetActive(false);
            }
            else
            {
                // Forces a mesh rebuild so that textBounds, which GetBounds and the hover test
                // read, reflect the current text straight away.
                DescriptionText.ForceMeshUpdate();
            }
        }

        if (GameController.Instance == null || InputTracker.Instance == null)
        {
            return;
        }

        // The subscription is added only when both singletons exist, and it is paired with the
        // removal in OnDisable.
        InputTracker.Instance.AddDeviceChangedListener(UpdateKey);
    }

    private void Update()
    {
        // skip if LinkedInput is set but disabled
        if (LinkedInput != null && !LinkedInput.Main.enabled)
        {
            return;
        }

        if (!Application.isFocused)
        {
            return;
        }

        if (!Cursor.visible)
        {
            return;
        }

        // GetPersistentEventCount counts only inspector-assigned listeners, so listeners added at
        // runtime with AddListener alone do not turn on mouse handling.
        if (OnMouseClicked != null && OnMouseClicked.GetPersistentEventCount() > 0)
        {
            if (MouseInputController.Instance.WasLeftMouseButtonReleased())
            {
                // A click fires on release only if the press also began over this object, the
                // cursor is still over it, and no other view has claimed the click this frame.
                // Setting the flag makes ButtonViews that update later in the same frame skip it.
                if (!MouseInputController.Instance.ClickInputConsumedThisFrame && IsMouseOverThisObject() && mousePressedOnThisObject)
                {
                    MouseInputController.Instance.ClickInputConsumedThisFrame = true;
                    OnMouseClicked?.Invoke();
                }
                // Cleared on every release, whether or not a click fired, so a later release
                // cannot reuse an old press.
                mousePressedOnThisObject = false;
            }
            else if (MouseInputController.Instance.WasLeftMouseButtonPressed())
                mousePressedOnThisObject = IsMouseOverThisObject();
            
            // The sound and hover tint fire only on the frame the cursor enters, and white is
            // restored only on the frame it leaves.
            if (!mouseInsideThisObject && IsMouseOverThisObject())
            {
                mouseInsideThisObject = true;
                WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate_mouse");
                SetColor(MouseHoverColor);
            }
            else if (mouseInsideThisObject && !IsMouseOverThisObject())
            {
                mouseInsideThisObject = false;
                SetColor(Color.white);
            }
        }
    }

    public bool IsMouseCurrentlyPressed()
    {
        return mousePressedOnThisObject;
    }

    // set the color of the EInputType sprite
    private void SetColor(Color color)
    {
        if (DescriptionText != null)
        {
            // Tints the description, each direct child of the container root and each grandchild.
            SpriteColor.SetColor(DescriptionText.gameObject, color, this);
        }

        // set the color of all the button sprites (buttons in the container are nested two children below)
        for (int i = 0; i < ButtonContainer.Root.childCount; ++i)
        {
            SpriteColor.SetColor(ButtonContainer.Root.GetChild(i).gameObject, color, this);

            for (int j = 0; j < ButtonContainer.Root.GetChild(i).childCount; ++j)
            {
                SpriteColor.SetColor(ButtonContainer.Root.GetChild(i).GetChild(j).gameObject, color, this);
            }
        }

        if (Background != null)
        {
            SpriteColor.SetColor(Background.gameObject, color);
        }
    }

    // Return true if mouse is over object
    private bool IsMouseOverThisObject()
    {
        Rect rect;
        if (Background != null)
        {
            // Converting the Vector3 bounds to Vector2 drops z, giving a screen-plane rectangle
            // from the sprite's min corner and size.
            rect = new Rect(Background.bounds.min, Background.bounds.size);
        }
        else
        {
            rect = GetBounds();
        }

        return MouseInputController.Instance.IsMouseInside(rect);
    }

    /// <summary>
    /// This function will set the inputtype directly and update the key sprites. 
    /// This is used to ensure that the correct sprites gets shown when this gameobject is used for something where it should not track the input type (example input bindings screen)
    /// </summary>
    /// <param name="inputType"></param>
    public void SetKeyType(EInputType inputType, EInputDisplayOverride displayOverride = EInputDisplayOverride.None, UnityEvent onMouseClicked = null)
    {
        InputType = inputType;
        InputDisplayOverride = displayOverride;
        // A null onMouseClicked replaces the existing event, and Update then skips all mouse
        // handling because it checks OnMouseClicked for null.
        OnMouseClicked = onMouseClicked;
        UpdateKey();
    }

    /// <summary>
    /// Applies settings that can be set from code and a linked input.
    /// </summary>
    /// <param name="settings">The ButtonViewSettings</param>
    /// <param name="linkedInput">the InputActions asset that this InputHint uses for displaying input type</param>
    public void ApplySettings(ButtonViewSettings settings, InputActions linkedInput = null)
    {
        LinkedInput = linkedInput;
        SetKeyType(settings.InputType, settings.DisplayOverride, settings.OnMouseClicked);
        if (HideDescription)
        {
            DescriptionText.gameObject.SetActive(false);
        }
        else
        {
            // Description holds a localisation key and is resolved through Loca; ForceMeshUpdate
            // refreshes textBounds for GetBounds.
            DescriptionText.text = Loca.Localize(settings.Description);
            DescriptionText.ForceMeshUpdate();
        }
    }

    private void UpdateKey()
    {
        if (Disabled)
        {
            gameObject.SetActive(false);
            return;
        }

        var action = InputUtils.GetAction(InputType);
        var bindings = GetBindings(action, InputDisplayOverride, InputTracker.Instance.RecentDevice);

        // reset color
        SetColor(mouseInsideThisObject ? MouseHoverColor : Color.white);

        // reverse the order of the buttons for right oriented button prompts
        if (ButtonContainer.LayoutDirection == HorizontalUiLayoutGroup.Direction.Right)
        {
            System.Array.Reverse(bindings);
        }

        // clear the linked container
        ButtonContainer.Clear(false);

        // create required count of SingleButtonViews
        while (bindings.Length > buttonsList.Count)
        {
            var obj = Instantiate(ButtonPrefab, ButtonContainer.Root);
            buttonsList.Add(obj);
        }

        // set visuals and add button views to container
        for (var i = bindings.Length - 1; i >= 0; --i)
        {
            var button = buttonsList[i];
            button.gameObject.SetActive(true);
            button.SetVisuals(InputUtils.GetBindingText(bindings[i]), GetButtonSprite(bindings[i], InputDisplayOverride));
            ButtonContainer.AddItem(button.transform);
        }

        // disable unused SingleButtonViews
        for (var i = bindings.Length; i < buttonsList.Count; ++i)
        {
            buttonsList[i].gameObject.SetActive(false);
        }

        OnLayoutChanged?.Invoke();
    }

    // Hides the keys/buttons/icons
    public void HideButtons()
    {
        // Raises OnLayoutChanged so listeners can react to the container's size change.
        ButtonContainer.gameObject.SetActive(false);
        OnLayoutChanged?.Invoke();
    }

    public void ShowButtons()
    {
        ButtonContainer.gameObject.SetActive(true);
        OnLayoutChanged?.Invoke();
    }

    // Gets all bindings for an action. Order should be the same as the input action asset. e.g. [Keyboard+Mouse, Gamepad/Xbox, Gamepad/PlayStation, Gamepad/Steam Deck]
    private InputBinding[] GetBindings(InputAction action, EInputDisplayOverride displayOverride, EInputDeviceType device)
    {
        // With no display override, this binding array is returned unchanged. Otherwise it is
        // expanded by the keyboard or gamepad override helper, depending on the device.
        var binding = InputUtils.GetFirstBindingForType(action, device);

        if (displayOverride == EInputDisplayOverride.None)
        {
            return binding;
        }

        if (device == EInputDeviceType.Keyboard)
        {
            return InputUtils.GetOverrideBindingsForKeyboard(binding, displayOverride);
        }
        else
        {
            return InputUtils.GetOverrideBindingsForGamepad(binding, displayOverride, device);
        }
    }

    private Sprite GetButtonSprite(InputBinding binding, EInputDisplayOverride displayOverride)
    {
        // Keyboard prompts all share one generic key sprite. Gamepad prompts look up a sprite by
        // the button type derived from the binding and the override.
        if (InputTracker.Instance.RecentDevice == EInputDeviceType.Keyboard)
        {
            return Prefabs.Instance.KeyboardButton;
        }

        var buttonSprites = InputUtils.GetButtonSprites();
        return buttonSprites[InputUtils.GetButtonType(binding, displayOverride)];
    }

    public Rect GetBounds()
    {
        var buttonContainerBounds = ButtonContainer.GetBounds();

        // The width runs from the container's left edge to the world-space right edge of the text.
        // For example, container min x 2 with text at x 5 and textBounds max x 3 gives 5 + 3 - 2 =
        // 6.
        float maxX = DescriptionText.transform.position.x + DescriptionText.textBounds.max.x - buttonContainerBounds.min.x;

        // The height is the taller of the text and the icon row, and the rect is anchored at the
        // container's min corner.
        float height = Mathf.Max(DescriptionText.textBounds.size.y, buttonContainerBounds.size.y);

        return new Rect(buttonContainerBounds.min, new Vector2(maxX, height));
    }

    public void AddLayoutListener(UnityAction callback)
    {
        // Null callbacks are ignored so they are never registered.
        if (callback == null)
        {
            return;
        }

        OnLayoutChanged.AddListener(callback);
    }

    public void RemoveLayoutListener(UnityAction callback)
    {
        if (callback == null)
        {
            return;
        }

        OnLayoutChanged.RemoveListener(callback);
    }
}

/// <summary>
/// Serializable so it can be filled in the inspector. The constructor leaves OnMouseClicked null,
/// and ApplySettings passes it to SetKeyType, which turns off mouse clicks unless it is assigned.
/// </summary>
[System.Serializable]
public class ButtonViewSettings
{
    public EInputType InputType;
    public EInputDisplayOverride DisplayOverride;
    [Localisation] public string Description;
    public UnityEvent OnMouseClicked;
    
    public ButtonViewSettings(EInputType type, EInputDisplayOverride displayOverride, string description)
    {
        InputType = type;
        DisplayOverride = displayOverride;
        Description = description;
    }
}
