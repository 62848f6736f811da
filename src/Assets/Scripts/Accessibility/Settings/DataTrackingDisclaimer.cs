/*
 * Shows a two-item menu that asks whether data tracking may be used. Open activates the panel,
 * opens the shade layer for it, fills the MenuList with Accept and Decline, and pushes an InMenu
 * state layer; choosing Decline or cancelling both go through Decline. Either way, Close stores
 * the choice, marks the disclaimer as shown, undoes what Open did, and then fires OnClose. After
 * firing, it drops the added listeners, so a callback given to one Open is not run again by a
 * later close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Explains which data is tracked before the player allows it. Accepting allows the data tracking, declining keeps it off.
/// </summary>
public class DataTrackingDisclaimer : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public TextMeshPro DescriptionText;
    public MenuList MenuList;
    public MenuListItem AcceptItem;
    public MenuListItem DeclineItem;

    [Header("Events")]
    public UnityEvent OnClose = new UnityEvent();

    public bool IsOpen => UiParent.activeInHierarchy;

    private void Awake()
    {
        MenuList.OnItemSelected = OnItemSelected;
        MenuList.OnSelectionCancelled = Decline;
        UiParent.SetActive(false);
    }

    public void Open(UnityAction closeCallback)
    {
        if (closeCallback != null)
        {
            OnClose.AddListener(closeCallback);
        }

        UiParent.SetActive(true);
        ShadeLayer.Instance.Open(gameObject);

        // The list is cleared before the two items are added, so opening the menu again does not
        // show them twice.
        MenuList.Clear(false);
        MenuList.AddMenuItem(AcceptItem);
        MenuList.AddMenuItem(DeclineItem);
        MenuList.Open();

        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, MenuList.SetSelecting);
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_open");
    }

    private void OnItemSelected(MenuListItem menuItem)
    {
        if (menuItem == AcceptItem)
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
            Close(true);
        }
        else
        {
            Decline();
        }
    }

    private void Decline()
    {
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
        Close(false);
    }

    private void Close(bool allowDataTracking)
    {
        GameController.Instance.GameSettingsController.SetAllowDataTracking(allowDataTracking);
        // Accepting and declining both count as having shown the disclaimer.
        GameController.Instance.GameSettingsController.SetDataTrackingDisclaimerDisplayed(true);

        MenuList.Close(true, false);
        UiParent.SetActive(false);
        ShadeLayer.Instance.Close(gameObject);
        GameStateManager.Instance.RemoveStateLayer(this);

        OnClose.Invoke();
        OnClose.RemoveAllListeners();
    }
}
