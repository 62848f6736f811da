/*
 * Runs the aether spring's choice menu, where the player picks one of two boons offered by a
 * spring, sees a preview of it and confirms or cancels. Open binds the spring and fills the two
 * options from its boons at index 0 and 1. It also pushes an in-menu game state layer and enables
 * this menu's input. Close reverses those steps and fires the close callbacks once. Navigation
 * keeps the preview index in step with the chosen side, left for 0 and right for 1, while confirm
 * and cancel pass the outcome to the spring and ask UIController to hide the menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class AetherSpringMenu : MonoBehaviour
{
    [Header("References - Self")]
    public GameObject UiParent;
    public AetherSpringElementSelection ElementSelection;
    public MenuInputReminder InputReminder;

    [Header("Selecting the first element")]
    public GameObject FirstElementBoonContainer;
    [Tooltip("For previewing the first element + earth")]
    public AetherSpringBoonDisplay EarthPreview;
    [Tooltip("For previewing the first element + fire")]
    public AetherSpringBoonDisplay FirePreview;
    [Tooltip("For previewing the first element + water")]
    public AetherSpringBoonDisplay WaterPreview;
    [Tooltip("For previewing the first element + wind")]
    public AetherSpringBoonDisplay WindPreview;

    [Header("Selecting the second element")]
    public GameObject SecondElementBoonContainer;
    public AetherSpringBoonDisplay ResultPreview;

    [Header("Settings")]
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;

    [Header("Events")]
    public UnityEvent OnClose;

    /// <summary>
    /// Whether the menu is open is read from the UI root's active state in the hierarchy, not from
    /// a separate flag.
    /// </summary>
    public bool IsOpen { get { return UiParent.activeInHierarchy; } }

    private InputActions Input;

    private AetherSpringInteractable AetherSpring;

    private void Awake()
    {
        // Replaces any listeners assigned in the inspector with a fresh event, so only callbacks
        // passed to Open are invoked.
        OnClose = new UnityEvent();

        Input = new InputActions();
        // Handlers are bound to the started phase, so holding an input triggers one step rather
        // than repeating.
        Input.Main.Navigate.started += value => OnNavigate(value.ReadValue<Vector2>());
        Input.Main.LeftMonster.started += _ => OnGoLeft();
        Input.Main.RightMonster.started += _ => OnGoRight();
        Input.Main.Confirm.started += _ => OnConfirm();
        Input.Main.Cancel.started += _ => OnCancel();

        // Input starts disabled and the UI hidden until Open is called.
        Input.Disable();
        UiParent.SetActive(false);
    }


    // ---------------------------------------------------------------------------
    // - Show/Hide
    // ---------------------------------------------------------------------------

    public void Open(AetherSpringInteractable aetherSpring, UnityAction closeCallback)
    {
        AetherSpring = aetherSpring;

        UiParent.SetActive(true);

        if (closeCallback != null)
        {
            // Close invokes the listeners and then clears them, so the callback from each Open
            // fires at most once.
            OnClose.AddListener(closeCallback);
        }

        // The left option gets boon 0 and the right option boon 1. UpdateDisplays(0) matches the
        // default left selection made by SetOptions.
        ElementSelection.SetOptions(AetherSpring.GetAvailableBoon(0), AetherSpring.GetAvailableBoon(1));
        UpdateDisplays(0);

        // The callback turns this menu's input off while another layer covers it and back on when
        // it is uncovered.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);

        InputReminder.Show(InputProxy);
        Input.Enable();
        DynamicTutorialManager.Instance.ShowTutorial(ETutorial.AetherSpringIntroduction);
    }

    public void Close()
    {
        UiParent.SetActive(false);

        GameStateManager.Instance.RemoveStateLayer(this);
        Input.Disable();

        // Invoking first and removing afterwards lets this Open's listeners run once without
        // carrying over to the next Open.
        OnClose?.Invoke();
        OnClose.RemoveAllListeners();

        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        if (isActiveLayer)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    private void UpdateDisplays(int index)
    {
        // The first-element container is always hidden here, and only the single result preview is
        // shown.
        FirstElementBoonContainer.SetActive(false);
        SecondElementBoonContainer.SetActive(true);

        ResultPreview.SetBoon(AetherSpring.GetAvailableBoon(index));
    }

    private void OnNavigate(Vector2 direction)
    {
        // Only the horizontal axis counts; vertical input is ignored.
        if (direction.x < 0)
        {
            OnGoLeft();
        }

        if (direction.x > 0)
        {
            OnGoRight();
        }
    }

    public void OnGoLeft()
    {
        // Checking that the map is enabled stops these public handlers from acting while the menu
        // is closed or covered by another state layer. Moving left when the left option is already
        // selected does nothing and plays no sound.
        if (Input.Main.enabled && ElementSelection.SelectedOption == ElementSelection.RightOption)
        {
            ElementSelection.SetSelected(true);
            UpdateDisplays(0);

            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
        }
    }

    public void OnGoRight()
    {
        if (Input.Main.enabled && ElementSelection.SelectedOption == ElementSelection.LeftOption)
        {
            ElementSelection.SetSelected(false);
            UpdateDisplays(1);

            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
        }
    }

    public void OnConfirm()
    {
        if (Input.Main.enabled)
        {
            AetherSpring.SetInteractable(false);
            AetherSpring.ActivateAetherSpring(ElementSelection.GetSelectedBoon());
            // Confirm does not call Close itself; hiding the menu goes through UIController.
            UIController.Instance.SetAetherSpringMenuVisibility(false);

            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");
        }
    }

    private void OnCancel()
    {
        // Cancel has no enabled check, but it is bound only to the Cancel action, which fires only
        // while the input is enabled.
        UIController.Instance.SetAetherSpringMenuVisibility(false);

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_cancel");
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiClosed);

        // The spring is told about the cancel only after the menu has been asked to hide.
        AetherSpring.CancelSelection();
    }
}
