/*
 * Shows a series of tutorial texts one after another in a single popup, and can move the camera to
 * a point while it is shown. Open displays the entry at an index and advances
 * CurrentTutorialIndex. Close either reopens with the next entry or, after the last one, runs the
 * callbacks, removes the shade and state layer and returns the camera. Confirming is blocked until
 * the popup has been open for the time lock set in the options.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using static MouseInputController;

public class TutorialPopupController : UIDisableBaseClass
{
    [Header("References - Self")]
    public TextMeshPro Description;
    public SpriteRenderer Background;
    public SpriteRenderer Shadow;
    public SpriteRenderer Frame;
    public UIOpeningAnim OpeningAnim;
    public MenuList ConfirmMenu;
    public MenuListItem ConfirmItem;

    /// <summary>
    /// Both callbacks are carried from entry to entry and only run after the last one.
    /// </summary>
    protected PopupDelegate confirmDelegate;
    protected UnityEvent callbackAfterTutorial;

    private bool isMovedToPosition;
    private Coroutine cameraTargetCoroutine;

    private List<string> currentTutorialData;

    [Header("Settings")]
    public bool UseScaling = true;

    public float ExtraMarginsHeight = 5;
    public float ExtraMarginsSides = 8;
    public float StartAndEndYMargin = 10f;
    public float ShadowWidthReduction = 9f;
    public float ShadowHeightReduction = 4f;

    [Space]
    public float MoveToTargetDuration = 0.5f;

    public bool IsOpen { get; set; }

    public ETutorial CurrentTutorialType { get; set; }
    public int CurrentTutorialIndex { get; set; }

    public delegate void PopupDelegate();

    private float startingWidth;
    private float startingHeight;

    private bool freezeTime;
    private bool openShadeLayer;
    private bool animate;
    private Vector3 popupOffset;

    /// <summary>
    /// Captured in Awake so that each Open places the popup at this position plus its own offset,
    /// without offsets adding up.
    /// </summary>
    private Vector3 originalPosition;

    private bool mousePressedOnThisObject;
    private float timeOpen;
    private float timeLocked => OptionsManager.Instance.TutorialTimeLock;

    /// <summary>
    /// Static Instance of the Popupcontroller.
    /// Because there is only one Popup in my whole game i use a simple Singleton and not a Factory.
    /// </summary>
    public static TutorialPopupController Instance
    {
        get
        {
            return UIController.Instance.TutorialPopupController;
        }
    }

    private void Awake()
    {
        originalPosition = this.transform.localPosition;
    }

    private void Start()
    {
        gameObject.SetActive(false);

        startingHeight = Background.size.y;
        startingWidth = Background.size.x;

        ConfirmMenu.OnItemSelected = onMenuItemSelected;

        MouseInputController.Instance.OnLeftMouseReleased += OnMousePressed;
        MouseInputController.Instance.OnLeftMouseReleased += OnMouseReleased;
    }

    private void Update()
    {
        // Unscaled time keeps counting when the tutorial freezes game time. It only advances while
        // the object is active.
        timeOpen += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Shows currentTutorial[overwriteIndex] as a localization key, then points
    /// CurrentTutorialIndex at the following entry. The shade layer and state layer are only added
    /// when requested, and Close's follow-up opens pass false for the state layer so only the first
    /// one adds it.
    /// </summary>
    public void Open(List<string> currentTutorial, ETutorial currentTutorialType, Vector3 popupOffset, PopupDelegate confirmDelegate = null,
        UnityEvent callbackAfterTutorial = null, bool freezeTime = true, bool openShadeLayer = false, int overwriteIndex = 0, bool animate = true, bool addGameStateLayer = true)
    {
        this.animate = animate;
        this.freezeTime = freezeTime;
        this.openShadeLayer = openShadeLayer;
        this.popupOffset = popupOffset;
        CurrentTutorialType = currentTutorialType;

        mousePressedOnThisObject = false;
        timeOpen = 0;

        CurrentTutorialIndex = overwriteIndex;

        //Apply the texts
        Description.text = Loca.Localize(currentTutorial[CurrentTutorialIndex]);

        this.transform.localPosition = originalPosition + popupOffset;

        currentTutorialData = currentTutorial;
        CurrentTutorialIndex += 1;

        //Add the delegates
        this.confirmDelegate = confirmDelegate;
        this.callbackAfterTutorial = callbackAfterTutorial;

        // The menu holds the single reusable ConfirmItem, so it is cleared, reactivated and added
        // again on every open.
        ConfirmMenu.Clear(false, false);
        ConfirmMenu.List.Clear();
        ConfirmItem.gameObject.SetActive(true);

        ConfirmMenu.AddMenuItem(ConfirmItem, null, null);

        if (openShadeLayer)
            ShadeLayer.Instance.Open(gameObject, -1f);

        if (ConfirmMenu.List.Count > 0)
            ConfirmMenu.Open(true, 0);

        if (addGameStateLayer)
            GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu,
                GameStateManagerCallBackFunction, true, freezeTime);

        Open();
    }

    public void FollowTarget(Vector3 position)
    {
        // Only one camera move at a time; a second request is rejected until Close ends the first.
        if(cameraTargetCoroutine != null)
        {
            Debug.LogError("Currently already following a target. Please cancel the follow before you select a new Target!");
            return;
        }

        CameraController.Instance.StopFollowingTarget();
        // isMovedToPosition tells the last Close to resume camera following.
        cameraTargetCoroutine = CameraController.Instance.MoveToPosition(position, MoveToTargetDuration, true, true);

        isMovedToPosition = true;
    }

    /// <summary>
    /// Open this Popup.
    /// </summary>
    protected void Open()
    {
        IsOpen = true;

        gameObject.SetActive(true);

        if (UseScaling)
            CalculateSize();

        if (animate)
            OpeningAnim?.Open(true, false);
    }

    /// <summary>
    /// Close the Popup and show the next tutorial entry, if there is any.
    /// </summary>
    public void Close()
    {
        IsOpen = false;

        // Fields are cleared first and the callbacks passed on through local copies, so a reopen
        // carries them forward and the final branch runs them once.
        var confirmDelegateCashed = confirmDelegate;
        var callbackAfterTutorialCashed = callbackAfterTutorial;

        confirmDelegate = null;
        callbackAfterTutorial = null;

        if (ConfirmMenu.IsOpen)
            ConfirmMenu.Close(true, false);

        if (animate)
            OpeningAnim?.Close(false);
        else
            gameObject.SetActive(false);

        //If one is further open call their showing
        if (currentTutorialData.Count > CurrentTutorialIndex)
            Open(currentTutorialData, CurrentTutorialType, popupOffset, confirmDelegateCashed, callbackAfterTutorialCashed, freezeTime, openShadeLayer, CurrentTutorialIndex, true, false);
        else
        {
            // The confirm delegate runs before the UnityEvent, and both run before the shade and
            // state layer are removed.
            confirmDelegateCashed?.Invoke();
            callbackAfterTutorialCashed?.Invoke();

            //Remove Shade Layer
            if (openShadeLayer)
                ShadeLayer.Instance.Close(gameObject, -1f);

            //Remove Gamestate
            GameStateManager.Instance.RemoveStateLayer(this);

            if (isMovedToPosition)
            {
                CameraController.Instance.StartFollowingTarget(false);

                if(cameraTargetCoroutine != null)
                {
                    StopCoroutine(cameraTargetCoroutine);
                    cameraTargetCoroutine = null;
                }

                isMovedToPosition = false;
            }
        }
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        ConfirmMenu.SetSelecting(isActiveLayer);
    }

    /// <summary>
    /// Based on the content adapt the texts inside and change the size of the background/frame properly.
    /// </summary>
    protected void CalculateSize()
    {
        // Height is built bottom-up from 0, adding twice ExtraMarginsHeight before each element.
        // Example with margin 5, button 10 and text 31: the button goes to 10, the text to 30, and
        // the height reaches 61. The menu then moves to -30.5 and the text to -0.5, and the final
        // height is 61 + 5 + 10 = 76.
        gameObject.transform.localScale = Vector3.one;
        ConfirmItem.transform.localScale = Vector3.one;

        //Increase Totalheight based on the Texts and the Distances between the Elements
        float totalWidth = startingWidth;
        float totalHeight = 0;

        UpdateElementSizeWithRef(ConfirmItem.transform, ConfirmItem.Text, ref totalWidth, ref totalHeight);
        UpdateElementSizeWithRef(Description.transform, Description, ref totalWidth, ref totalHeight);

        //Position the ConfirmMenu
        ConfirmMenu.transform.localPosition = Vector3.down * totalHeight / 2f;

        //Move down the text as well
        Description.transform.localPosition += Vector3.down * totalHeight / 2f;

        //Add the Margins as well
        totalWidth += ExtraMarginsSides * 2;

        //Add the Margins as well
        totalHeight += ExtraMarginsHeight + StartAndEndYMargin;

        Background.size = new Vector2(totalWidth, totalHeight);

        Frame.size = new Vector2(totalWidth, totalHeight);

        //Adjust Shadow
        Shadow.size = new Vector2(totalWidth - ShadowWidthReduction, Shadow.size.y);

        Vector3 shadowPosition = Shadow.transform.localPosition;
        // The shadow keeps its own height and is narrowed. Its top is placed at the rounded half
        // height minus half its size and the reduction; with height 76 that is 38 - h/2 - 4.
        Shadow.transform.localPosition = new Vector3(shadowPosition.x, Mathf.Round(totalHeight / 2) - (Shadow.size.y / 2) - ShadowHeightReduction, shadowPosition.z);
    }

    private void UpdateElementSizeWithRef(Transform element, TextMeshPro text, ref float totalWidth, ref float totalHeight)
    {
        text.ForceMeshUpdate();
        text.rectTransform.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x, text.renderedHeight);

        totalWidth = Mathf.Max(totalWidth, text.renderedWidth);

        totalHeight += ExtraMarginsHeight * 2;
        element.transform.localPosition = new Vector3(0, totalHeight, element.transform.localPosition.z);
        totalHeight += text.renderedHeight;
    }

    private void UpdateElementSize(Transform element, TextMeshPro text, float totalWidth, float totalHeight)
    {
        text.ForceMeshUpdate();
        text.rectTransform.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x, text.renderedHeight);

        totalHeight += ExtraMarginsHeight;
        element.transform.localPosition = new Vector3(0, totalHeight, element.transform.localPosition.z);
    }

    public void OnMousePressed()
    {
        // Mouse input is ignored while the menu's Main input map is disabled.
        if (!ConfirmMenu.Input.Main.enabled)
            return;

        mousePressedOnThisObject = true;
    }

    public void OnMouseReleased()
    {
        if (!ConfirmMenu.Input.Main.enabled)
            return;

        if (mousePressedOnThisObject)
            onMenuItemSelected(ConfirmItem);

        mousePressedOnThisObject = false;
    }

    private void onMenuItemSelected(MenuListItem menuItem)
    {
        // Confirms are ignored until the popup has been open for the option's lock time; with a
        // lock of 1, clicks in the first second do nothing.
        if (timeOpen < timeLocked)
            return;

        //Play Audio
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");

        Close();
    }
}
