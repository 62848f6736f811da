/*
 * Raises press, click, held, release and hover events for one object by polling
 * MouseInputController every frame, and tints the listed objects while the mouse is over them. The
 * hit area is a custom rectangle, a padded renderer bound or a selectable's bounds, checked in
 * that order. Nothing is processed without a mouse controller, while the application is unfocused
 * or while the cursor is hidden. When a linked input has its Main map disabled, the tint is reset
 * instead. A click fires only when the button is both pressed and released over this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MouseEventHandler : MonoBehaviour
{
    [Header("Click Area Settings")]
    public bool IsWorldSpace;
    public bool CustomClickArea;
    [DrawIf("CustomClickArea", true, DrawIfAttribute.DisablingType.DontDraw)]
    public Vector2 ClickAreaSize = new Vector2(32, 32);
    [DrawIf("CustomClickArea", true, DrawIfAttribute.DisablingType.DontDraw)]
    public Vector2 ClickOffset = new Vector2(0, 0);
    public Renderer ClickArea;
    public ISelectionViewSelectable ClickSelectable { get; set; }

    [Header("Hover Settings")]
    public List<GameObject> HoverColoredObjects;
    public Color MouseHoverColor = Color.yellow;
    public bool PlayHoverSFX;

    [Header("Input Events")]
    public UnityEvent OnMouseClicked;
    public UnityEvent OnMouseDownContinuous;
    public UnityEvent OnMouseHovered;
    public UnityEvent OnMouseHoveredOut;
    public UnityEvent OnMousePressed;
    public UnityEvent OnMouseReleased;
    
    public InputActions LinkedInput { get; set; }

    private bool mousePressedOnThisObject;
    private bool mouseInsideThisObject;

    internal void Update()
    {
        if (MouseInputController.Instance == null || !Application.isFocused)
            return;
        
        if (!Cursor.visible)
            return;

        // A handler without a linked input always reacts; with one, it reacts only while the Main
        // action map is enabled.
        if (LinkedInput == null || LinkedInput.Main.enabled)
        {
            if (MouseInputController.Instance.WasLeftMouseButtonReleased())
            {
                // A release already used by another handler this frame is ignored, but the press
                // flag below is still cleared.
                if (!MouseInputController.Instance.ClickInputConsumedThisFrame && IsMouseOverThisObject())
                {
                    // Releasing over the object always fires OnMouseReleased, but OnMouseClicked
                    // also needs the press to have started here.
                    if (mousePressedOnThisObject)
                    {
                        OnMouseClicked?.Invoke();
                    }

                    OnMouseReleased?.Invoke();
                }

                mousePressedOnThisObject = false;
            }
            else
            {
                // Press and held checks run only in frames without a release, so a press and
                // release reported in the same frame are handled as a release only.
                if (MouseInputController.Instance.WasLeftMouseButtonPressed())
                {
                    if (IsMouseOverThisObject())
                    {
                        mousePressedOnThisObject = true;
                        OnMousePressed?.Invoke();
                    }
                }

                if (mousePressedOnThisObject)
                {
                    if (MouseInputController.Instance.GetLeftMouseButtonDownContinuous())
                    {
                        if (IsMouseOverThisObject())
                        {
                            OnMouseDownContinuous?.Invoke();
                        }
                    }
                }
            }

            // mouseInsideThisObject makes hover enter and exit fire once per transition instead of
            // every frame.
            if (!mouseInsideThisObject && IsMouseOverThisObject())
            {
                mouseInsideThisObject = true;
                OnMouseHovered?.Invoke();
                SetColor(MouseHoverColor);
                if (PlayHoverSFX)
                    WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate_mouse");
            }
            else if (mouseInsideThisObject && !IsMouseOverThisObject())
            {
                mouseInsideThisObject = false;
                OnMouseHoveredOut?.Invoke();
                SetColor(Color.white);
            }
        }
        else
        {
            // The hover flag is left as it was here, so disabling input raises no
            // OnMouseHoveredOut and re-enabling with the cursor still inside raises no new
            // OnMouseHovered.
            SetColor(Color.white);
        }
    }

    private void OnDisable()
    {
        // Both flags are cleared so a re-enabled object does not finish an old click or skip its
        // next hover event.
        mouseInsideThisObject = false;
        mousePressedOnThisObject = false;
        SetColor(Color.white);
    }

    private bool IsMouseOverThisObject()
    {
        if (CustomClickArea)
        {
            // The rectangle is centred on the transform and then shifted by ClickOffset: at
            // position (100, 50) with size 32×32 and no offset it spans (84, 34) to (116, 66).
            return MouseInputController.Instance.IsMouseInside(
                new Rect(new Vector2(transform.position.x - (ClickAreaSize.x / 2), transform.position.y - (ClickAreaSize.y / 2)) + ClickOffset, ClickAreaSize),
                IsWorldSpace);
        }

        if (ClickArea != null)
        {
            var bounds = ClickArea.bounds;

            //Padding
            bounds.extents += new Vector3(3f * Mathf.Abs(transform.lossyScale.x), 3f * Mathf.Abs(transform.lossyScale.y), 0); //Scaling

            return MouseInputController.Instance.IsMouseInside(new Rect(bounds.min, bounds.size), IsWorldSpace);
        }

        if (ClickSelectable != null)
        {
            var bounds = ClickSelectable.GetBounds();
            return MouseInputController.Instance.IsMouseInside(bounds, IsWorldSpace);
        }

        // With no custom area, renderer or selectable, the object can never be hovered or clicked.
        return false;
    }

    private void SetColor(Color color)
    {
        // A null list means there is nothing to tint.
        if (HoverColoredObjects == null)
            return;

        foreach (var item in HoverColoredObjects)
        {
            SpriteColor.SetColor(item, color, this);
        }
    }
}
