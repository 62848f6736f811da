/*
 * Shows a description and input-button hints for the hovered menu item. Show(MenuList) subscribes
 * to the menu's hover event so the display follows the selection, while Show(MenuListItem) draws
 * one item without subscribing. Each Show also listens for input-device changes. Disabling the
 * object removes that listener, and enabling it again redraws the last item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class MenuInputReminder : MonoBehaviour
{
    [Header("References - Self")]
    [SerializeField] public TextMeshPro SelectionDescription;
    [SerializeField] public HorizontalUiLayoutGroup ButtonViewContainer;

    [Header("References - Assets")]
    [SerializeField] public ButtonView ButtonViewPrefab;
    
    public MenuList Menu
    {
        get;
        set;
    }

    private MenuListItem lastSelectedItem;

    private void OnDisable()
    {
        // Unsubscribes so that device changes are not handled while the object is inactive.
        RemoveInputListener();
    }

    private void OnEnable()
    {
        // Redraws the last item, which also rebuilds its button views.
        if (lastSelectedItem != null)
        {
            UpdateDisplay(lastSelectedItem);
        }
    }

    public void Show(MenuList menu)
    {
        SetMenu(menu);
        AddInputListener();
    }

    public void Show(MenuListItem item)
    {
        UpdateDisplay(item);
        AddInputListener();
    }

    private void SetMenu(MenuList menu)
    {
        // Showing the same menu again skips resubscribing, so the hover handler stays attached
        // once.
        if (Menu == menu)
        {
            return;
        }

        if (Menu != null)
        {
            // Detaches from the previous menu so that it no longer drives this display.
            Menu.OnItemHovered -= UpdateDisplay;
        }

        Menu = menu;

        Menu.OnItemHovered += UpdateDisplay;

        UpdateDisplay(Menu.CurrentSelected);
    }

    private void UpdateDisplay(MenuListItem selectedItem)
    {
        lastSelectedItem = selectedItem;
        // A null or empty description gives empty text; any other description is localized.
        SelectionDescription.text = string.IsNullOrEmpty(selectedItem.ItemDescription) ? String.Empty : Loca.Localize(selectedItem.ItemDescription);
        // The button views are rebuilt from scratch on every update.
        ClearButtonViews();
        PopulateButtonViews(selectedItem);
    }

    public void ClearButtonViews()
    {
        ButtonViewContainer.Clear();
    }

    private void PopulateButtonViews(MenuListItem selectedItem)
    {
        foreach (var inputOption in selectedItem.InputOptions)
        {
            AddButtonView(inputOption);
        }
    }

    public void AddButtonView(ButtonViewSettings inputOption)
    {
        var buttonView = Instantiate(ButtonViewPrefab, ButtonViewContainer.Root);
        // Without a menu, as after the item-only Show, the button view gets no input actions.
        buttonView.ApplySettings(inputOption, Menu != null ? Menu.Input : null);
        ButtonViewContainer.AddItem(buttonView.transform);
        buttonView.Show();
    }

    private void AddInputListener()
    {
        // Does nothing when either singleton is missing.
        if (!GameController.Instance || !InputTracker.Instance)
        {
            return;
        }

        InputTracker.Instance.AddDeviceChangedListener(OnInputDeviceChanged);
    }

    private void RemoveInputListener()
    {
        if (!GameController.Instance || !InputTracker.Instance)
        {
            return;
        }

        InputTracker.Instance.RemoveDeviceChangedListener(OnInputDeviceChanged);
    }

    private void OnInputDeviceChanged()
    {
        // Unity can't start coroutines on inactive objects, so the update is skipped then;
        // OnEnable redraws in any case.
        if (this.isActiveAndEnabled)
        {
            StartCoroutine(HandleInputDeviceChanged());
        }
    }

    private IEnumerator HandleInputDeviceChanged()
    {
        // Waits one frame, then reflows the container.
        yield return null;
        ButtonViewContainer.UpdateLayout();
    }
}
