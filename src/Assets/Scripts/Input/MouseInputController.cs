/*
 * Turns raw mouse state into menu navigation and click events: each frame it finds the menu item
 * under the cursor, selects it on hover, and confirms it when a press and a release both land on
 * that same item. Clicks that land on no item are passed on through OnLeftMousePressed and
 * OnLeftMouseReleased. Other code can set ClickInputConsumedThisFrame to suppress this frame's
 * click handling. Update also hides the cursor after it has been idle for a while, and it feeds
 * the hold timer that GetLeftMouseButtonDownContinuous reads to repeat a held click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseInputController : MonoBehaviour
{
    /// <summary>
    /// Only one instance exists: Awake destroys any later copy and keeps the first one alive across
    /// scene loads.
    /// </summary>
    public static MouseInputController Instance { get; private set; }

    public delegate void MouseClickDelegate();

    public MouseClickDelegate OnLeftMouseReleased { get; set; }
    public MouseClickDelegate OnLeftMousePressed { get; set; }

    public InputActions Input { get; set; }

    /// <summary>
    /// Update clears this at its end, so a value set by another script only blocks the click
    /// handling still to run in this frame or the next Update.
    /// </summary>
    public bool ClickInputConsumedThisFrame { get; set; }

    private Vector2 oldMousePos;

    private bool isContinuousMouseInput;

    /// <summary>
    /// Seconds the left button has been held without a press or release edge; Update adds to it and
    /// GetLeftMouseButtonDownContinuous drains it.
    /// </summary>
    private float continuousMouseDownTime;

    private bool wasFocusedLastFrame;

    /// <summary>
    /// The menu item under the cursor when the button went down; a release confirms only if it
    /// lands on this same item.
    /// </summary>
    private MenuListItem mousePressedOnMenuListItem;

    private float timeSinceMouseMoved;

    /// <summary>
    /// Compared with seconds summed from Time.deltaTime, so the cursor hides after more than 5 s
    /// without movement.
    /// </summary>
    private const float MOUSE_DISAPPEAR_TIMER = 5;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        Input = new InputActions();
    }

    private void Update()
    {
        // While unfocused, clicks are marked consumed and the early return skips the reset at the
        // end, so the flag stays set until a focused frame reaches that reset.
        if (!Application.isFocused)
        {
            ClickInputConsumedThisFrame = true;

            wasFocusedLastFrame = false;
            return;
        }

        // The first focused frame is only used to set the flag that WasLeftMouseButtonPressed and
        // WasLeftMouseButtonReleased require, so a click that brings focus back is not acted on.
        if (!wasFocusedLastFrame)
        {
            wasFocusedLastFrame = true;
            return;
        }


        Vector2 mousePos = GetMousePosition();


        if (mousePos != oldMousePos)
        {
            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }

            timeSinceMouseMoved = 0.0f;

            oldMousePos = mousePos;

            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }

            MenuList menuList;
            MenuListItem menuListItem = GetHoveredMenuListItem(out menuList);

            // Hovering over an item that is not already selected selects it and plays a navigation
            // sound, so mouse movement drives the same selection that other navigation uses.
            if (menuListItem != null && menuListItem != menuList.CurrentSelected)
            {
                WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate_mouse");
                menuList.SelectMenuItem(menuListItem);
            }
        }
        else
        {
            timeSinceMouseMoved += Time.deltaTime;
            if (timeSinceMouseMoved > MOUSE_DISAPPEAR_TIMER)
            {
                Cursor.visible = false;
            }
        }

        // Releasing ends the repeat mode of a held button and clears its timer.
        if (WasLeftMouseButtonReleased() && !ClickInputConsumedThisFrame)
        {
            isContinuousMouseInput = false;
            continuousMouseDownTime = 0f;

            MenuList menuList;
            MenuListItem menuListItem = GetHoveredMenuListItem(out menuList);

            // A click counts only if press and release land on the same item, so a press on one
            // item and a release on another does nothing.
            if (menuListItem != null && menuListItem == mousePressedOnMenuListItem)
            {
                if (menuList.CurrentSelected != menuListItem)
                {
                    menuList.SelectMenuItem(menuListItem);
                }

                menuList.InputConfirm();
                menuList.OnMouseItemSelected?.Invoke(menuListItem);
                // This return skips the reset at the end, so the flag stays set through the next
                // frame and that frame's click handling is skipped as well.
                ClickInputConsumedThisFrame = true;
                return;
            }
            else
            {
                mousePressedOnMenuListItem = null;

                if (!ClickInputConsumedThisFrame)
                {
                    OnLeftMouseReleased?.Invoke();
                }
            }

        }
        else if (WasLeftMouseButtonPressed() && !ClickInputConsumedThisFrame)
        {
            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }


            MenuList menuList;
            MenuListItem menuListItem = GetHoveredMenuListItem(out menuList);

            // A press over no item goes to the general listener; a press over an item is only
            // recorded and waits for the release.
            if (menuListItem == null)
            {
                OnLeftMousePressed?.Invoke();
            }
            else
            {
                mousePressedOnMenuListItem = menuListItem;
            }


            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }
        }
        else if (Mouse.current.leftButton.isPressed)
        {
            // Only frames with no press or release edge add hold time, so the frame of the press
            // itself adds nothing.
            continuousMouseDownTime += Time.deltaTime;
        }

        ClickInputConsumedThisFrame = false;
    }



    public bool WasLeftMouseButtonReleased()
    {
        return wasFocusedLastFrame && Mouse.current.leftButton.wasReleasedThisFrame;
    }

    public bool WasLeftMouseButtonPressed()
    {
        return wasFocusedLastFrame && Mouse.current.leftButton.wasPressedThisFrame;
    }
    public bool IsLeftMouseButtonPressed()
    {
        return Mouse.current.leftButton.isPressed;
    }

    /// <summary>
    /// Acts like key repeat: true on the press frame, then true once more after over 0.3 s of
    /// holding, which switches to repeat mode, then true each time over 0.05 s has built up.
    /// </summary>
    public bool GetLeftMouseButtonDownContinuous()
    {
        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            return true;
        }


        if (isContinuousMouseInput)
        {
            if (continuousMouseDownTime > 0.05f)
            {
                continuousMouseDownTime = 0f;
                return true;
            }
        }
        else
        {
            if (continuousMouseDownTime > 0.3f)
            {
                continuousMouseDownTime = 0f;
                isContinuousMouseInput = true;
                return true;
            }
        }

        return false;
    }

    public Vector2 GetMousePosition()
    {
        return Mouse.current.position.ReadValue();
    }

    /// <summary>
    /// The z of the screen position is 0, so the point is found at zero distance from the UI
    /// camera.
    /// </summary>
    public Vector3 GetMouseUIPosition()
    {
        var mousePos = GetMousePosition();
        return CameraController.Instance.UiCamera.ScreenToWorldPoint(mousePos);
    }

    private MenuListItem GetHoveredMenuListItem(out MenuList hoveredMenuList)
    {
        // Lists are tried in the enumeration order of MenuStack, and the first list that is
        // selecting, not locked and has an item under the cursor wins.
        foreach(MenuList menuList in MenuList.MenuStack)
        {
            if (menuList != null && menuList.IsSelecting && !menuList.IsLocked)
            {
                MenuListItem item = GetHoveredMenuItemFromMenuList(menuList);
                if (item != null)
                {
                    hoveredMenuList = menuList;
                    return item;
                }
            }
        }


        hoveredMenuList = null;
        return null;
    }

    private MenuListItem GetHoveredMenuItemFromMenuList(MenuList menuList)
    {
        for(int i = 0; i < menuList.List.Count; i++)
        {
            var item = menuList.List[i];

            if (!item.IsSelectable || !item.gameObject.activeInHierarchy)
                continue;

            // The hit box is the item's click size scaled by the list's world scale and centred on
            // the item position plus its click offset; for example size (2,1), scale (0.5,0.5) and
            // position (3,4) give a rect from (2.5,3.75) with size (1,0.5).
            Vector2 clickSize = item.GetClickSize();
            clickSize.x *= menuList.transform.lossyScale.x;
            clickSize.y *= menuList.transform.lossyScale.y;

            Vector2 position = new(item.transform.position.x, item.transform.position.y);
            position += item.GetClickOffset();

            // Items are tested in list order, so where hit boxes overlap the earlier item wins.
            if (IsMouseInside(new Rect(position - clickSize / 2, clickSize)))
            {
                return item;
            }
        }

        return null;
    }

    public bool IsMouseInside(Rect rect, bool isWorldSpace = false)
    {
        var mousePos = GetMousePosition();

        // The rect is passed with isWorldSpace left false and compared with the screen position of
        // the mouse.
        Rect worldRect = Utils.WorldRectToScreenRect(rect, isWorldSpace);

        return worldRect.Contains(mousePos);
    }
}
