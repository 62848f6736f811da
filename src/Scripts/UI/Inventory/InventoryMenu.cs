/*
 * Shows the player's inventory as a paged grid: a row of consumable slots comes first, then pages
 * of blank-memento, monster-soul and memento slots, all registered with a MenuList that handles
 * hovering and navigation. Open rebuilds the slots through SetUp, enables input, pushes an InMenu
 * layer onto GameStateManager and plays the opening animation. Close undoes these steps and fires
 * OnClose. MenuList calls back into this class on hover, on end of hover and on navigation.
 * CheckPageChange catches horizontal moves off the grid's edge, flips the page and then picks a
 * slot on the new page. SetUp recomputes the paging state in currentPage, pageCount and
 * artifactItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class InventoryMenu : MonoBehaviour
{
    [Header("Settings")]
    public int MementosPerPage = 15;
    public int ItemsPerColumn = 3;
    public int ItemsPerRow = 5;
    
    [Header("References - Self"), SerializeField]
    public MenuList MenuList;
    [SerializeField] public UIOpeningAnim OpeningAnim;
    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro Description;
    public TMPro.TextMeshPro PageDisplay;
    public List<ItemDisplayInventory> ArtifactItems;
    public List<ItemDisplayInventory> OtherItems;
    public MenuInputReminder InputReminder;
    public MenuListItem InputDescriptionProxy;

    [Header("Events")]
    public UnityEvent OnClose;
    
    public bool IsOpen { get; set; }
    
    private int artifactItems;
    
    private int currentPage;
    private int totalItems;
    private int pageCount;
    
    private InputActions Input;
    
    private void Awake()
    {
        // Replaces the serialized event, so listeners come only from Open's callback or from code
        // that runs after Awake.
        OnClose = new UnityEvent();
        Input = new InputActions();
        // Cancel reaches Close only while Input is enabled, which Open, Close and the game-state
        // callback control.
        Input.Main.Cancel.started += value => Close();



        MenuList.OnItemSelected = new MenuList.ItemSelectedFunction(OnMenuItemSelected);
        MenuList.OnItemHovered = new MenuList.ItemHoveredFunction(OnMenuItemHovered);
        MenuList.OnEndItemHover = new MenuList.EndItemHoverFunction(OnEndMenuItemHover);
        // Navigation goes through CheckPageChange so that moves off an edge can switch pages.
        MenuList.OnNavigate = CheckPageChange;
    }

    private void Start()
    {
        if (!IsOpen)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Close only clears IsOpen; the object is deactivated here on the next frame.
        if (!IsOpen)
        {
            gameObject.SetActive(false);
        }
    }

    public void Open(UnityAction callback)
    {
        IsOpen = true;
        if (callback != null)
        {
            // The callback fires once, because Close invokes OnClose and then removes every
            // listener.
            OnClose.AddListener(callback);
        }
        SetUp();

        Input.Enable();
        
        OpeningAnim?.Open();
        MenuList.Open();
        MenuList.SetLocked(false);

        InputReminder.Show(InputDescriptionProxy);

        // GameStateManager reports through GameStateManagerCallBackFunction whether this menu is
        // the top layer.
        GameStateManager.Instance.AddStateLayer(this, GameStateManager.EGameState.InMenu, GameStateManagerCallBackFunction);
        
        WwiseAudioController.Instance.SetWwiseUiState(E_WwiseUiState.UiOpened);
    }

    public void Close(bool callEndDelegate = true, bool showExplorationHud = true)
    {
        // Returns early when already closed, so the layer is removed and OnClose fires only once
        // per Open.
        if (!IsOpen)
        {
            return;
        }
        IsOpen = false;
        OpeningAnim?.Close(false);
        Input.Disable();
        
        MenuList.Close();
        
        GameStateManager.Instance.RemoveStateLayer(this);

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_close");
        
        OnClose?.Invoke();
        OnClose?.RemoveAllListeners();
    }

    private void GameStateManagerCallBackFunction(bool isActiveLayer)
    {
        // While another layer covers this menu, both selection and the Cancel binding are
        // suspended.
        MenuList.SetSelecting(isActiveLayer);
        if (isActiveLayer)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    private void SetUp(int setPage = 0)
    {
        MenuList.Clear();
        MenuList.MenuItemCount = 0;
        // Blank mementos and monster souls each take at most one slot, whatever their count. For
        // example, 3 blank mementos, 0 souls and 20 mementos give 1 + 0 + 20 = 21, so with 15 per
        // page pageCount is 2.
        totalItems = Math.Min(1, InventoryManager.Instance.BlankMemento) + Math.Min(1, InventoryManager.Instance.MonsterSouls) + InventoryManager.Instance.Mementos.Count;
        pageCount = Mathf.CeilToInt((float)totalItems / MementosPerPage);
        
        currentPage = setPage;
        if(currentPage > pageCount)
        {
            Debug.LogError("The current page you wanted to set was higher then the maximum Page count. Current page is set to 0");
            currentPage = 0;
        }

        // The page label is hidden when everything fits on one page.
        PageDisplay.gameObject.SetActive(pageCount > 1);
        PageDisplay.text = Loca.TEXT_FORMAT("Page {0}/{1}", currentPage + 1, pageCount);

        // Every slot is deactivated first, so slots this page doesn't fill stay hidden.
        foreach (var mementoItemBase in ArtifactItems)
        {
            mementoItemBase.Deactivate();
        }
        
        
        foreach (var mementoItemBase in OtherItems)
        {
            mementoItemBase.Deactivate();
        }

        // artifactItems counts the consumable slots added to MenuList. These come before the grid
        // items, so the column math subtracts them.
        artifactItems = 0;
        for (int i = 1; i < ArtifactItems.Count; i++)
        {
            var currentArtifactItem = ArtifactItems[i - 1];
            
            if (InventoryManager.Instance.Consumables.Count > i)
            {
                currentArtifactItem.SetUp(InventoryManager.Instance.Consumables[i]);
                MenuList.AddMenuItem(currentArtifactItem);
                artifactItems++;
            }
        }

        int offsetToSkip = 0;
        // The blank-memento and monster-soul stacks appear only on page 0, in the first OtherItems
        // slots, and offsetToSkip counts them.
        if (currentPage == 0 && InventoryManager.Instance.BlankMemento > 0)
        {
            OtherItems[offsetToSkip].SetUp(ItemManager.Instance.GetBlankMementoItem(), InventoryManager.Instance.BlankMemento);
            MenuList.AddMenuItem(OtherItems[offsetToSkip]);
            offsetToSkip++;
        }
        
        if (currentPage == 0 && InventoryManager.Instance.MonsterSouls > 0)
        {
            OtherItems[offsetToSkip].SetUp(ItemManager.Instance.GetMonsterSoulItem(), InventoryManager.Instance.MonsterSouls);
            MenuList.AddMenuItem(OtherItems[offsetToSkip]);
            offsetToSkip++;
        }
        
        for (int i = offsetToSkip; i < OtherItems.Count; i++)
        {
            var otherItem = OtherItems[i];
            int rest = offsetToSkip;
            // Maps a slot to a memento index. On page 0 the stack slots are skipped. Later pages
            // start at page * MementosPerPage minus the stack slots that page 0 used. For example,
            // with one blank memento and no souls, slot 1 of page 0 shows memento 0 and slot 0 of
            // page 1 shows memento 15 - 1 = 14.
            int finalIndex = i - rest + (currentPage * MementosPerPage - (currentPage > 0 ? Math.Min(1, InventoryManager.Instance.BlankMemento) + Math.Min(1, InventoryManager.Instance.MonsterSouls) : 0));
            // Slots past the end of the memento list stay deactivated and are not added to
            // MenuList.
            if (InventoryManager.Instance.Mementos.Count > finalIndex)
            {
                otherItem.SetUp(InventoryManager.Instance.Mementos[finalIndex]);
                MenuList.AddMenuItem(otherItem);
            }
        }
    }

    private void OnMenuItemHovered(MenuListItem menuItem)
    {
        var selectedItem = menuItem as ItemDisplayInventory;
        selectedItem.SetSelected(true);
        
        Utils.TriggerTweens(Title.gameObject, ETweenTrigger.OnHoverStart);
        Utils.TriggerTweens(Description.gameObject, ETweenTrigger.OnHoverStart);

        Title.text = selectedItem.Item.GetName();
        string infoText = selectedItem.Item.GetInfoText();
        // Keyword colouring rewrites infoText in place before it is shown.
        KeywordManager.Instance.FindAndColorizeKeywords(ref infoText, null);
        Description.text = infoText;
    }

    private bool CheckPageChange(Vector2 input)
    {
        // Returning true leaves the move to MenuList; returning false means this method switched
        // the page itself.
        if (pageCount <= 1)
        {
            return true;
        }
        
        int lastIndex = MenuList.CurrentIndex; 
        // Gives the column within the memento grid, counted after the consumable slots. For
        // example, artifactItems 2 and index 7 give (7 - 2) % 5 = 0, which is the left edge.
        int lastColumn = (lastIndex - artifactItems) % ItemsPerRow;
        
        if (lastColumn == 0 && input.x == -1)
        {
            // Adding pageCount before the modulo wraps from the first page to the last, e.g. (0 -
            // 1 + 2) % 2 = 1.
            SetUp((currentPage - 1 + pageCount) % pageCount);
            CheckSelectedMenuItem(lastIndex, lastColumn);
            return false;
        }

        // With the defaults, 15 / 3 - 1 = 4 is the rightmost column. Moving right from that
        // column, or from the last item, goes to the next page, wrapping round to page 0.
        if (lastColumn == MementosPerPage / ItemsPerColumn - 1 || MenuList.CurrentIndex == MenuList.List.Count - 1)
            if (input.x == 1)
            {
                SetUp((currentPage + 1) % pageCount);
                CheckSelectedMenuItem(lastIndex, lastColumn);
                return false;
            }
        return true;
    }

    private void CheckSelectedMenuItem(int lastIndex, int lastColumn)
    {
        if (lastColumn == 0)
        {
            // If the new page holds fewer grid items than one row, the last item is selected.
            if (MementosPerPage / ItemsPerColumn > MenuList.List.Count - artifactItems)
            {
                MenuList.SelectByIndex(MenuList.List.Count - 1);
                return;
            }
            for (int i = 0; i < 3; i++)
            {
                // When arriving from the left edge, this tries the right end of the same row, then
                // the same position in each row above. For example, lastIndex 7 with 5 per row
                // tests 11, then 6, then 1.
                int currentIndexToTest = lastIndex + ItemsPerRow - 1 - (i * ItemsPerRow);
                if (MenuList.List.Count > currentIndexToTest)
                {
                    MenuList.SelectByIndex(currentIndexToTest);
                    break;
                }
            }
        }
        else if (lastColumn == MementosPerPage / ItemsPerColumn - 1)
        {
            for (int i = 0; i < 3; i++)
            {
                // When arriving from the right edge, this tries the left end of the same row, then
                // the rows above. For example, lastIndex 9 tests 5 first.
                int currentIndexToTest = lastIndex - ItemsPerRow + 1 - (i * ItemsPerRow);
                
                if (MenuList.List.Count > currentIndexToTest)
                {
                    MenuList.SelectByIndex(currentIndexToTest);
                    break;
                }
            }
        }
        else
        {
            // Reached when the page flipped from the last item rather than from an edge column;
            // this selects the first grid item.
            MenuList.SelectByIndex(artifactItems);
        }
    }

    private void OnEndMenuItemHover(MenuListItem menuItem)
    {
        var selectedItem = menuItem as ItemDisplayInventory;
        selectedItem.SetSelected(false);
    }

    private void OnMenuItemSelected(MenuListItem menuItem)
    {
        // Selecting an item has no effect in this menu.
        Debug.Log("Inventory Item selected: Doing nothing :dev_shrug:");
    }
}
