/*
 * Shows modal popups one at a time: each request becomes a queue entry, and only the entry at the
 * head of the queue is on screen. SetupPopup rebuilds the button menu from the entry's button
 * list, fills the texts and then opens the popup. Opening resizes the background and frame to the
 * text, shades the screen and pushes an InMenu game state layer. Confirming, cancelling or a mouse
 * click removes that layer and closes the popup. Close drops the head entry and replays the next
 * one, so popups requested while one is showing appear in order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static MouseInputController;

public class PopupController : UIDisableBaseClass
{
    [Header("References - Self")]
    public TextMeshPro Header;
    public TextMeshPro Description;
    public SpriteRenderer Background;
    public SpriteRenderer Frame;
    public UIOpeningAnim OpeningAnim;
    public MenuList ConfirmMenu;
    public GameObject PopUpButtonMenuItem;
    public GameObject MenuItemParent;
    public float AdditionalHeightStart;
    /// <summary>
    /// Cancel handler of the popup on screen; OnMenuCancelled does nothing while it is null, so
    /// such a popup can only be left through a button.
    /// </summary>
    private PopupDelegate cancelDelegate;

    /// <summary>
    /// Buttons of the popup on screen, in the same order as the created menu items, so an item's
    /// index in ConfirmMenu.List picks its delegate.
    /// </summary>
    private List<PopUpButtonItem> currentPopUpButtonItems;

    [Header("Settings")]
    [Localisation]
    public string BaseConfirmText = "Confirm";

    [Localisation]
    public string BaseCancelText = "Cancel";

    [Header("Scaling Infos")]
    public bool UseScaling = true;

    public float AdditionalHeightEnd = 15;
    public float ExtraMarginsHeight = 5;
    public float ExtraMarginsSides = 8;

    public bool IsOpen { get; set; }
    /// <summary>
    /// Index 0 is the popup on screen, and Close removes it and shows the next. The list is created
    /// in Start, so Open must not run before Start.
    /// </summary>
    private List<PopUpQueueItem> popUpQueueItems;

    public delegate void PopupDelegate();

    private float startingWidth;
    private float startingHeight;

    private bool animate;

    /// <summary>
    /// Static Instance of the Popupcontroller.
    /// Because there is only one Popup in my whole game i use a simple Singleton and not a Factory.
    /// </summary>
    public static PopupController Instance
    {
        get
        {
            return UIController.Instance.PopupController;
        }
    }

    private void Start()
    {
        gameObject.SetActive(false);

        popUpQueueItems = new List<PopUpQueueItem>();

        // The original background width is the smallest width CalculateSize starts from.
        startingHeight = Background.size.y;
        startingWidth = Background.size.x;

        // Keyboard or pad selection and cancel on the menu go to the same handlers as the mouse.
        ConfirmMenu.OnItemSelected = OnMenuItemSelected;
        ConfirmMenu.OnSelectionCancelled = OnMenuCancelled;

        MouseInputController.Instance.OnLeftMousePressed += OnLeftMousePressed;
        MouseInputController.Instance.OnLeftMouseReleased += OnLeftMouseReleased;
    }

    private bool mousePressedOnThisObject;

    protected void Open(PopUpQueueItem popUpQueueItem)
    {
        // Replays a queued entry: newPopUpEntry is false, so it is not queued a second time, and
        // its stored select index is kept.
        Open(popUpQueueItem.Headline, popUpQueueItem.Message, popUpQueueItem.PopUpButtonItems, popUpQueueItem.Animate, popUpQueueItem.IsPriorityLayer,
            false, popUpQueueItem.CancelDelegate, popUpQueueItem.FreezeTime, false, popUpQueueItem.SelectIndex);
    }

    /// <summary>
    /// Builds one confirm button and, only when cancelDelegate is set, a second cancel button. The
    /// same cancelDelegate also answers a cancel input. A null text override falls back to the
    /// localized default in SetupPopup.
    /// </summary>
    public void Open(string headline, string message, PopupDelegate confirmDelegate = null, PopupDelegate cancelDelegate = null, bool animate = true,
        bool isPriorityLayer = false, bool newPopUpEntry = true, string confirmTextOverride = null, string cancelTextOverride = null, bool freezeTime = false, bool addToBack = true)
    {
        this.animate = animate;

        List<PopUpButtonItem> popUpButtonItems = new List<PopUpButtonItem>() { new PopUpButtonItem(confirmTextOverride, confirmDelegate) };

        if (cancelDelegate != null)
            popUpButtonItems.Add(new PopUpButtonItem(cancelTextOverride, cancelDelegate));

        Open(headline, message, popUpButtonItems, animate, isPriorityLayer, newPopUpEntry, cancelDelegate, freezeTime, addToBack);
    }

    public void Open(string headline, string message, List<PopUpButtonItem> buttonItems, bool animate = true, bool isPriorityLayer = false,
        bool newPopUpEntry = true, PopupController.PopupDelegate cancelDelegate = null, bool freezeTime = false, bool addToBack = true, int selectIndex = 0)
    {
        this.animate = animate;

        // A new entry goes to the back of the queue, or to the front when addToBack is false. A
        // replay (newPopUpEntry false) skips the queue and is only set up.
        if(newPopUpEntry && addToBack)
        {
            popUpQueueItems.Add(new PopUpQueueItem()
            {
                Headline = headline,
                Message = message,
                PopUpButtonItems = buttonItems,
                Animate = animate,
                IsPriorityLayer = isPriorityLayer,
                FreezeTime = freezeTime,
                CancelDelegate = cancelDelegate,
                SelectIndex = selectIndex
            });

            // Another popup is already on screen, so this one waits until Close reaches it.
            if (popUpQueueItems.Count > 1)
                return;
        }
        else if (newPopUpEntry)
        {
            // Shown at once in front of the current popup, which moves to index 1. For example,
            // [A] becomes [B, A]; Close then drops B and reopens A.
            popUpQueueItems.Insert(0, new PopUpQueueItem()
            {
                Headline = headline,
                Message = message,
                PopUpButtonItems = buttonItems,
                Animate = animate,
                IsPriorityLayer = isPriorityLayer,
                FreezeTime = freezeTime,
                CancelDelegate = cancelDelegate,
                SelectIndex = selectIndex
            });
        }

        // Reached for a first back-queued entry, a front insert, or a replay.
        SetupPopup(headline, message, buttonItems, isPriorityLayer, cancelDelegate, freezeTime, selectIndex);
    }

    private void SetupPopup(string headline, string message, List<PopUpButtonItem> buttonItems, bool isPriorityLayer, PopupDelegate cancelDelegate, bool freezeTime, int selectIndex)
    {
        currentPopUpButtonItems = buttonItems;

        // Cleared at the start so that a press recorded for the previous popup does not confirm
        // this one.
        this.cancelDelegate = cancelDelegate;

        //Reset Mouse Stuff
        mousePressedOnThisObject = false;

        //Destroy all Items from last time
        foreach (MenuListItem item in ConfirmMenu.List)
            Destroy(item.gameObject);
        // Buttons are built fresh for every popup, so the old items are destroyed and the list is
        // emptied before new ones are added.
        ConfirmMenu.List.Clear();

        //Apply the texts
        Header.text = headline;
        Description.text = message;

        for (int buttonItemIndex = 0; buttonItemIndex < buttonItems.Count; buttonItemIndex++)
        {
            PopUpButtonItem buttonItem = buttonItems[buttonItemIndex];

            //Create the Buttons manually
            GameObject newOption = Instantiate(PopUpButtonMenuItem, MenuItemParent.transform);

            MenuListItemWithAnimator menuItem = newOption.GetComponent<MenuListItemWithAnimator>();

            TextMeshPro text = menuItem.Text;
            // When a button has no name, the first falls back to the localized confirm text and
            // the second to the localized cancel text. Any further unnamed button gets a fixed
            // error label.
            switch (buttonItemIndex)
            {
                case 0:
                    text.text = buttonItem.ButtonName != null ? buttonItem.ButtonName : Loca.Localize(BaseConfirmText);
                    break;
                case 1:
                    text.text = buttonItem.ButtonName != null ? buttonItem.ButtonName : Loca.Localize(BaseCancelText);
                    break;
                default:
                    text.text = buttonItem.ButtonName != null ? buttonItem.ButtonName : "Error: Please Report!";
                    break;
            }

            ConfirmMenu.AddMenuItem(menuItem, null);
        }

        if(ConfirmMenu.List.Count > 0)
            ConfirmMenu.Open(true);

        Open(isPriorityLayer, freezeTime);

        // Only a non-zero index is applied here, after the menu has been opened.
        if (selectIndex != 0)
        {
            ConfirmMenu.SelectByIndex(selectIndex);
        }
    }

    /// <summary>
    /// Open this Popup. This will also add an 'InMenu' gamestate layer so this state can be used as basis for blocking the Player from moving and other 'forbidden' actions!
    /// </summary>
    protected void Open(bool isPriorityLayer, bool freezeTime)
    {
        IsOpen = true;

        gameObject.SetActive(true);

        ShadeLayer.Instance.Open(gameObject, 0.3f);

        if (UseScaling)
            CalculateSize();

        if (animate)
            OpeningAnim?.Open(true, false);

        // The callback turns menu selection on or off as the state manager reports whether this
        // layer is active.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction, isPriorityLayer, freezeTime);
    }

    /// <summary>
    /// Close the Popup and open the next queued one, if there is any.
    /// </summary>
    public void Close()
    {
        IsOpen = false;

        // Assumes a popup is queued; the one being closed is always at index 0.
        popUpQueueItems.RemoveAt(0);

        ShadeLayer.Instance.Close(gameObject, 0.3f);

        if (ConfirmMenu.IsOpen)
            ConfirmMenu.Close(true, false);

        // With animation the closing tween is started; otherwise the object is hidden at once.
        if (animate && OpeningAnim != null)
        {
            OpeningAnim.Close(false);
        }
        else
            gameObject.SetActive(false);

        // A queued popup is replayed right away, and its Open reactivates the object.
        if(popUpQueueItems.Count > 0)
        {
            Open(popUpQueueItems[0]);
        }
    }

    public void Cleanup()
    {
        OpeningAnim?.CleanupTweens();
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
        // The top edge is at half the total height, and each element is placed below it at a
        // growing offset. Example with AdditionalHeightStart 10, header 20, description 40, one
        // button 12, margins 5 and end 15: the total is 112 and the half is 56. The header goes to
        // 46, the description to 21 and the button to (int)(56 - 88.5) = -32.
        gameObject.transform.localScale = Vector3.one;

        (float totalHeightFirst, float totalWidthFirst) = GetTotalHeightAndWidth();
        float totalHeight = totalHeightFirst;
        float currentWidth = totalWidthFirst;

        Vector3 totalHeightVector = Vector3.up * totalHeight / 2f;

        float totalHeightOffset = AdditionalHeightStart;

        PositionElement(Header.transform, Header, totalHeightVector.y, ref totalHeightOffset);
        PositionElement(Description.transform, Description, totalHeightVector.y, ref totalHeightOffset);

        //Fix the position of the confirm menu items
        foreach (MenuListItem menuItem in ConfirmMenu.List)
        {
            float confirmMenuHeight = GetHeight(menuItem.Text) + ExtraMarginsHeight;
            totalHeightOffset += confirmMenuHeight / 2f;
            // Buttons are centred in their own slot (half the height before, half after). The int
            // cast truncates toward zero and snaps positions to whole units.
            menuItem.transform.localPosition = new Vector3(0, (int)(totalHeightVector.y - totalHeightOffset), menuItem.transform.localPosition.z);
            totalHeightOffset += confirmMenuHeight / 2f;
        }

        Background.size = new Vector2(currentWidth, totalHeight);

        Frame.size = new Vector2(currentWidth, totalHeight);
    }

    private (float totalHeight, float totalWidth) GetTotalHeightAndWidth()
    {
        // Each element with text adds ExtraMarginsHeight plus its rendered height. The width is
        // the widest text but never less than the starting width, and then side margins are added
        // on both sides.
        float totalHeight = AdditionalHeightStart;
        //Increase Totalheight based on the Texts and the Distances between the Elements
        float totalWidth = startingWidth;

        UpdateSize(Header.transform, Header, ref totalWidth, ref totalHeight);
        UpdateSize(Description.transform, Description, ref totalWidth, ref totalHeight);

        foreach (MenuListItem item in ConfirmMenu.List)
        {
            item.transform.localScale = Vector3.one;
            UpdateSize(item.transform, item.Text, ref totalWidth, ref totalHeight);
        }

        totalHeight += AdditionalHeightEnd;
        totalWidth += ExtraMarginsSides * 2;

        return (totalHeight, totalWidth);
    }

    /// <summary>
    /// An empty text adds no height; PositionElement skips it the same way, so both passes agree.
    /// </summary>
    private void UpdateSize(Transform transform, TextMeshPro text, ref float totalWidth, ref float totalHeight)
    {
        if (!string.IsNullOrEmpty(text.text))
            UpdateElementSize(transform, text, ref totalWidth, ref totalHeight);
    }

    private void PositionElement(Transform transform, TextMeshPro text, float halfTotalHeightY, ref float currentYOffset)
    {
        if (!string.IsNullOrEmpty(text.text))
        {
            // Unlike buttons, header and description are placed by their pivot at the current
            // offset, not centred in their slot.
            transform.localPosition = new Vector3(0, (int)(halfTotalHeightY - currentYOffset), transform.localPosition.z);
            currentYOffset += GetHeight(text) + ExtraMarginsHeight;
        }
    }

    /// <summary>
    /// The rect is shrunk to the rendered height. The position set here is only provisional and is
    /// replaced by PositionElement or the button loop in CalculateSize.
    /// </summary>
    private void UpdateElementSize(Transform element, TextMeshPro text, ref float totalWidth, ref float totalHeight)
    {
        text.ForceMeshUpdate();
        text.rectTransform.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x, text.renderedHeight);

        totalWidth = Mathf.Max(totalWidth, text.renderedWidth);

        totalHeight += ExtraMarginsHeight;
        element.transform.localPosition = new Vector3(0, totalHeight, element.transform.localPosition.z);
        totalHeight += text.renderedHeight;
    }

    private float GetHeight(TextMeshPro text)
    {
        // Forces a mesh rebuild so renderedHeight reflects the current text.
        text.ForceMeshUpdate();
        return text.renderedHeight;
    }

    private void OnLeftMousePressed()
    {
        // A press only counts while a popup with buttons is open.
        if (IsOpen && ConfirmMenu.List.Count > 0)
        {
            mousePressedOnThisObject = true;
        }
    }

    private void OnLeftMouseReleased()
    {
        if (IsOpen && ConfirmMenu.List.Count > 0)
        {
            if (mousePressedOnThisObject)
            {
                // Confirms the menu's current selection once a press and a release both happen
                // while it is open.
                OnMenuItemSelected(ConfirmMenu.CurrentSelected);
            }
        }
        mousePressedOnThisObject = false;
    }

    /// <summary>
    /// The state layer is removed before the button delegate runs, and Close runs after it. A popup
    /// opened from the delegate is therefore queued behind this one and shown when Close drops it.
    /// </summary>
    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        //Play Audio
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");

        //Remove gamestate
        GameStateManager.Instance.RemoveStateLayer(this);

        currentPopUpButtonItems[ConfirmMenu.List.IndexOf(menuItem)].SelectDelegate?.Invoke();

        Close();
    }

    private void OnMenuCancelled()
    {
        if (cancelDelegate != null)
        {
            // Cached because Close may replay the next popup, and SetupPopup replaces the
            // cancelDelegate field.
            PopupDelegate cancelDelegateCached = cancelDelegate;

            //Play Audio
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_confirm");

            GameStateManager.Instance.RemoveStateLayer(this);

            Close();

            cancelDelegateCached();
        }
    }

    /// <summary>
    /// Stored arguments of one Open request, replayed by Open(PopUpQueueItem).
    /// </summary>
    public class PopUpQueueItem
    {
        public string Headline;
        public string Message;
        public List<PopUpButtonItem> PopUpButtonItems;
        public bool Animate = true;
        public bool IsPriorityLayer;
        public bool FreezeTime;
        public PopupDelegate CancelDelegate;
        public int SelectIndex;
    }
}
