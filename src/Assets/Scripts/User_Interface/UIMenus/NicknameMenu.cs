/*
 * Runs a single-field text entry menu for naming a monster, reachable through a static Instance
 * set in Awake. NicknamePopUp first asks through a confirm/cancel popup: confirming opens the
 * menu, and cancelling clears the nickname and runs the caller's action. Open pushes an in-menu
 * game state layer, builds the menu list on first use, fills the title and placeholder, focuses
 * the input field and enables input. Submitting calls Confirm, which stores the name. Close then
 * removes the layer, invokes the per-open delegate and then the OnClose listeners, and disables
 * input.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class NicknameMenu : MonoBehaviour
{
    [Header("Reference - Self")]
    public GameObject UIParent;
    public MenuInputReminder InputReminder;
    [Tooltip("Use this to change the description in the bottom of the menu")]
    public MenuListItem InputProxy;
    public TextMeshPro Title;
    public TextMeshPro Placeholder;

    [Header("References - Other")]
    public MenuList MenuList;
    public TMP_InputField NameInput;
    public EventSystem InputEventSystem;

    [Header("Menu Items - Main")]
    public MenuListItem NameInputField;

    [Header("Events")]
    public UnityEvent OnClose;

    public bool IsOpen { get; private set; }
    public InputActions Input { get; private set; }

    private bool isInitialized;
    private Monster currentMonster;
    private NicknameDelegate nicknameDelegate;

    private void Awake()
    {
        // Last instance to wake becomes the shared one.
        Instance = this;

        Input = new InputActions();

        UIParent.SetActive(false);
        // Input stays off until Open runs or the state layer becomes active.
        Input.Main.Disable();
    }

    private void InitializeMenuList()
    {
        MenuList.AddMenuItem(NameInputField);

        // Submit commits the name. Ending an edit without submitting re-focuses the field, so the
        // menu stays in text entry.
        NameInput.onSubmit.AddListener((string a) => Confirm(a));
        NameInput.onEndEdit.AddListener((string s) => NameInputActivation());

        // Guards against adding the item and the listeners again on later opens, which would make
        // submit fire Confirm several times.
        isInitialized = true;
    }

    public void NicknamePopUp(Monster monster, UnityAction action)
    {
        PopupController popupController = PopupController.Instance;

        string title = Loca.TEXT_FORMAT("Do you want to give {0} a Nickname?", monster.GetOriginalName());
        string message = "";

        List<PopUpButtonItem> popUpButtonItems = new List<PopUpButtonItem>();
        // The monster is fetched again by ID from MonsterManager when the button runs, rather than
        // using the passed reference.
        popUpButtonItems.Add(new PopUpButtonItem(PopupController.Instance.BaseConfirmText, () => Open(MonsterManager.Instance.GetMonster(monster.ID), ()=> action())));
        popUpButtonItems.Add(new PopUpButtonItem(PopupController.Instance.BaseCancelText, () => { MonsterManager.Instance.GetMonster(monster.ID).SetNickname(""); action(); }));

        popupController.Open(title, message, popUpButtonItems);
    }

    public void Open(Monster monster, NicknameDelegate nicknameDelegate = null)
    {
        // Registers GameStateManagerUpdateFunction as this layer's callback, which toggles the
        // event system, input and overlay keyboard.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerUpdateFunction, true, true);
        IsOpen = true;

        gameObject.SetActive(true);
        UIParent.SetActive(true);

        if (!isInitialized)
        {
            InitializeMenuList();
        }

        this.nicknameDelegate = nicknameDelegate;

        currentMonster = monster;
        Title.text = Loca.TEXT_FORMAT("New Nickname for {0}", currentMonster.GetOriginalName());
        // Shows the existing nickname when it is not blank, otherwise a localized "...".
        Placeholder.text = !string.IsNullOrWhiteSpace(currentMonster.Nickname) ? currentMonster.Nickname : Loca.TEXT("...");

        MenuList.Open();
        NameInputActivation();

        InputReminder.Show(InputProxy);
        Input.Main.Enable();
    }

    public void GameStateManagerUpdateFunction(bool isActive)
    {
        if (isActive)
        {
            InputEventSystem.enabled = true;
            Input.Main.Enable();

            Utils.ShowOverlayKeyboard(NameInputField, EOverlayKeyboardMode.SingleLine);
        }
        else
        {
            InputEventSystem.enabled = false;
            Input.Main.Disable();
        }
    }

    public void Confirm(string newNickname)
    {
        // Blank or whitespace input keeps the current nickname. For example, "  " leaves it
        // unchanged.
        currentMonster.SetNickname(string.IsNullOrWhiteSpace(newNickname) ? currentMonster.Nickname : newNickname);

        Close();
    }

    public void NameInputActivation()
    {
        InputEventSystem.enabled = true;
        MenuList.SelectMenuItem(NameInputField, false);

        NameInput.ActivateInputField();
        NameInput.Select();
        NameInput.OnSelect(null);
        NameInputField.OnSelect();
        // Text is cleared on every activation, including the re-focus from onEndEdit, so
        // unsubmitted text is discarded.
        NameInput.text = "";

        Utils.ShowOverlayKeyboard(NameInputField, EOverlayKeyboardMode.SingleLine);
    }

    public void Close()
    {
        IsOpen = false;

        MenuList.Close();
        UIParent.SetActive(false);
        GameStateManager.Instance.RemoveStateLayer(this);

        // The per-open delegate runs before the OnClose listeners.
        nicknameDelegate?.Invoke();

        FinishClosing();
    }

    private void FinishClosing()
    {
        OnClose?.Invoke();
        // OnClose listeners are one-shot. Callers must add them again for each opening.
        OnClose.RemoveAllListeners();

        Input.Main.Disable();
    }

    public delegate void NicknameDelegate();

    public static NicknameMenu Instance;
}
