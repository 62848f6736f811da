/*
 * Keeps an ordered list of menu items, lays them out in columns, and turns Navigate, Confirm and
 * Cancel presses into selection changes and callbacks. Open activates the object, moves the list
 * to the end of the static MenuStack, lays the items out, selects an item without sound, and
 * enables input after an unscaled delay. Close reverses this but keeps CurrentIndex. Input is
 * gated twice: the actions are enabled only while the list is open and selecting, and each Input
 * method also refuses while the list is locked. Per-item callbacks live in dictionaries keyed by
 * item, and items the list instantiated itself are tracked so Clear can destroy them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of <see cref="MenuListItem"/>s that can be navigated with the Navigate input (or the mouse, see <see cref="MouseInputController"/>),
/// confirmed with Confirm and left with Cancel. Items are laid out vertically in columns; <see cref="MenuListHorizontal"/> lays them out in rows.
/// Every opened list is on the <see cref="MenuStack"/>, the last one being the topmost.
/// </summary>
public class MenuList : MonoBehaviour
{
    /// <summary>
    /// The hovered and end-hover delegates have the same shape but are distinct types, so a handler
    /// of one cannot be assigned where the other is expected.
    /// </summary>
    public delegate void ItemSelectedFunction(MenuListItem menuItem);
    public delegate void SelectionCancelledFunction();
    public delegate void ItemHoveredFunction(MenuListItem menuItem);
    public delegate void EndItemHoverFunction(MenuListItem menuItem);

    #region Inspector
    [Header("References")]
    [Tooltip("Prefab used for the items created by AddTextItem and AddDisplayable")]
    public MenuListItem MenuItemPrefab;
    [Tooltip("Parent of the created items. The list itself if empty")]
    public GameObject RootElement;

    [Header("Layout")]
    [Tooltip("Items after which a new column (or row for horizontal lists) begins")]
    public int MaxItemsPerColumn = 10;
    [Tooltip("Number of columns (or rows for horizontal lists) on one page")]
    public int ColumnCount = 1;
    [Tooltip("Centers the items around the list's position instead of starting at it")]
    public bool VariableSize;
    [Tooltip("Items keep the positions they have in the scene")]
    public bool FixedItemPositions;
    #endregion

    #region Properties
    /// <summary>
    /// Static and shared by all lists. Open moves a list to the end, and Close and OnDestroy remove
    /// it, so each list appears at most once.
    /// </summary>
    public static List<MenuList> MenuStack = new List<MenuList>();

    /// <summary>
    /// Order here is both selection order and layout order. Changing the list directly instead of
    /// through Insert or Remove leaves CurrentIndex and MenuItemCount unadjusted.
    /// </summary>
    public List<MenuListItem> List = new List<MenuListItem>();

    /// <summary>
    /// Input of this list. It is only enabled while the list is open and selecting.
    /// </summary>
    public InputActions Input
    {
        get
        {
            // Created on first access, so a list whose input is never read allocates none. The
            // handlers bound here stay for the list's lifetime; the checks in each Input method
            // decide whether they act.
            if (input == null)
            {
                input = new InputActions();
                // Each action fires on started, once per press, not every frame it is held.
                input.Main.Navigate.started += context => InputNavigate(context.ReadValue<Vector2>());
                input.Main.Confirm.started += context => InputConfirm();
                input.Main.Cancel.started += context => InputCancel();
                // Starts disabled; only SetSelecting enables it, and only while the list is open.
                input.Disable();
            }

            return input;
        }
    }

    public bool IsOpen { get; private set; }
    public bool IsSelecting { get; private set; }
    public bool IsLocked { get; private set; }

    /// <summary>
    /// -1 means no selection; it is also the value after Clear, and after removing the selected
    /// item from a closed list.
    /// </summary>
    public int CurrentIndex { get; private set; } = -1;

    public MenuListItem CurrentSelected
    {
        get
        {
            // Also guards against an index left stale when List is shortened directly.
            if (CurrentIndex < 0 || CurrentIndex >= List.Count)
            {
                return null;
            }

            return List[CurrentIndex];
        }
    }

    /// <summary>
    /// Kept equal to List.Count by Insert and Remove and zeroed by Clear. VariableSize layout
    /// centres on it.
    /// </summary>
    public int MenuItemCount { get; set; }

    public ItemSelectedFunction OnItemSelected;
    public ItemSelectedFunction OnMouseItemSelected;
    public SelectionCancelledFunction OnSelectionCancelled;
    public ItemHoveredFunction OnItemHovered;
    public EndItemHoverFunction OnEndItemHover;
    /// <summary>
    /// Called before the list navigates. Returning false stops the navigation.
    /// </summary>
    public Func<Vector2, bool> OnNavigate;

    /// <summary>
    /// Pages are numbered from 1.
    /// </summary>
    protected int CurrentPageIndex { get; set; } = 1;
    /// <summary>
    /// The lists show all their items on one page.
    /// </summary>
    protected bool HasPaging => false;
    /// <summary>
    /// With the defaults this is 10 × 1 = 10; both factors are clamped to at least 1, so it is
    /// never 0 as a divisor.
    /// </summary>
    protected int MaxItemsPerPage => Mathf.Max(1, MaxItemsPerColumn) * Mathf.Max(1, ColumnCount);
    #endregion

    #region Members
    /// <summary>
    /// One callback per item; registering again for the same item replaces the earlier one.
    /// </summary>
    private readonly Dictionary<MenuListItem, ItemSelectedFunction> itemSelectedCallbacks = new Dictionary<MenuListItem, ItemSelectedFunction>();
    private readonly Dictionary<MenuListItem, ItemHoveredFunction> itemHoveredCallbacks = new Dictionary<MenuListItem, ItemHoveredFunction>();
    /// <summary>
    /// Holds only items made by CreateItem. RemoveMenuItem drops an item from this set without
    /// destroying it, so a removed created item is left to the caller.
    /// </summary>
    private readonly HashSet<MenuListItem> createdItems = new HashSet<MenuListItem>();
    private Coroutine selectionDelayRoutine;
    private InputActions input;
    #endregion

    #region Runtime
    protected virtual void OnDestroy()
    {
        // Keeps the static stack from holding a destroyed list.
        MenuStack.Remove(this);
        // Input that was never read is still null, so nothing is created just to disable it.
        input?.Disable();
    }
    #endregion

    #region Open / Close
    /// <param name="resetSelection">Selects the first item, otherwise the previous selection is kept</param>
    /// <param name="selectionDelay">Time (unscaled) before the list reacts to input, so the input that opened it is not taken for it</param>
    public void Open(bool resetSelection = true, float selectionDelay = 0.1f)
    {
        // Activated first because StartCoroutine below needs an active object.
        gameObject.SetActive(true);
        IsOpen = true;

        // Remove then Add moves a reopened list to the top without adding it twice.
        MenuStack.Remove(this);
        MenuStack.Add(this);

        // Positions are updated before selecting, so the hovered item is already in place.
        UpdateItemPositions(false);

        if (resetSelection || CurrentSelected == null)
        {
            // Starting at -1 with step 1 finds the first selectable item. If there is none the
            // result is -1, which SelectByIndex ignores.
            SelectByIndex(GetNextSelectableIndex(-1, 1, false), false);
        }
        else
        {
            // Re-applies the hover on the kept index. Since the item is already the current one,
            // no end-hover runs.
            SelectByIndex(CurrentIndex, false);
        }

        StopSelectionDelay();
        // The delay uses WaitForSecondsRealtime, so it also elapses while Time.timeScale is 0. If
        // an inactive parent keeps the list out of the hierarchy, the coroutine cannot run and
        // input is enabled at once.
        if (selectionDelay > 0f && gameObject.activeInHierarchy)
        {
            selectionDelayRoutine = StartCoroutine(StartSelectingDelayed(selectionDelay));
        }
        else
        {
            SetSelecting(true);
        }
    }

    /// <param name="animate">Ends the hover of the selected item, so its hover animation plays</param>
    /// <param name="deactivate">Deactivates the list's GameObject</param>
    public void Close(bool animate = true, bool deactivate = true)
    {
        // Stops a pending delayed start so it cannot re-enable input on a closed list.
        StopSelectionDelay();

        IsOpen = false;
        SetSelecting(false);
        MenuStack.Remove(this);

        // CurrentIndex is kept, so Open(resetSelection: false) returns to this item.
        MenuListItem selected = CurrentSelected;
        if (selected != null)
        {
            selected.IsSelected = false;
            if (animate)
            {
                selected.OnHoveredEnd();
            }
        }

        // A closed list opens again unlocked (menus lock their list while a sub-menu is on top, then close both)
        SetLocked(false);

        // With deactivate false the list stays visible but ignores input.
        if (deactivate)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Removes all items. Items created by the list itself (AddTextItem, AddDisplayable) are destroyed.
    /// </summary>
    /// <param name="animate">Ends the hover of the selected item, so its hover animation plays</param>
    /// <param name="resetPage">Goes back to the first page; otherwise the refilled list stays on its page</param>
    public void Clear(bool animate = true, bool resetPage = true)
    {
        MenuListItem selected = CurrentSelected;
        if (selected != null)
        {
            selected.IsSelected = false;
            if (animate)
            {
                selected.OnHoveredEnd();
            }
        }

        // Only created items are destroyed; items passed to AddMenuItem merely leave the list.
        // Destroy takes effect at the end of the frame.
        foreach (MenuListItem item in createdItems)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }

        createdItems.Clear();
        itemSelectedCallbacks.Clear();
        itemHoveredCallbacks.Clear();
        List.Clear();

        MenuItemCount = 0;
        // Reset without calling OnEndItemHover; only the item's own hover end runs above.
        CurrentIndex = -1;
        if (resetPage)
        {
            CurrentPageIndex = 1;
        }
    }

    public void SetSelecting(bool isSelecting)
    {
        // Any explicit call cancels a pending delayed start, so SetSelecting(false) during the
        // delay keeps input off.
        StopSelectionDelay();

        IsSelecting = isSelecting;

        // SetSelecting(true) on a closed list only stores the flag; input waits for Open.
        if (IsSelecting && IsOpen)
        {
            Input.Enable();
        }
        else
        {
            Input.Disable();
        }
    }

    /// <param name="isLocked">A locked list ignores all input</param>
    /// <param name="updateItems">Shows the items in their locked colors</param>
    public void SetLocked(bool isLocked = true, bool updateItems = true)
    {
        // Locking does not disable the input actions; each Input method checks IsLocked instead.
        IsLocked = isLocked;

        if (!updateItems)
        {
            return;
        }

        foreach (MenuListItem item in List)
        {
            if (item != null)
            {
                item.SetLocked(isLocked);
            }
        }
    }

    private IEnumerator StartSelectingDelayed(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        // Cleared before SetSelecting, which calls StopSelectionDelay and would otherwise stop
        // this running coroutine.
        selectionDelayRoutine = null;
        SetSelecting(true);
    }

    private void StopSelectionDelay()
    {
        if (selectionDelayRoutine != null)
        {
            StopCoroutine(selectionDelayRoutine);
            selectionDelayRoutine = null;
        }
    }
    #endregion

    #region Adding / Removing Items
    public void AddMenuItem(MenuListItem item, ItemSelectedFunction onItemSelected = null, ItemHoveredFunction onItemHovered = null)
    {
        // Index -1 appends.
        InsertMenuItem(item, -1, onItemSelected, onItemHovered);
    }

    public MenuListItem AddTextItem(string text, int index = -1, ItemSelectedFunction onItemSelected = null, ItemHoveredFunction onItemHovered = null)
    {
        MenuListItem item = CreateItem();
        item.SetText(text);
        InsertMenuItem(item, index, onItemSelected, onItemHovered);
        return item;
    }

    public MenuListItem AddDisplayable(IMenuListDisplayable displayable, int index = -1, ItemSelectedFunction onItemSelected = null, ItemHoveredFunction onItemHovered = null)
    {
        MenuListItem item = CreateItem();
        item.SetDisplayable(displayable);
        InsertMenuItem(item, index, onItemSelected, onItemHovered);
        return item;
    }

    /// <param name="updatePositions">Lays out the remaining items again</param>
    public void RemoveMenuItem(MenuListItem item, bool updatePositions = true)
    {
        // An item that is not in the list is ignored.
        int index = List.IndexOf(item);
        if (index < 0)
        {
            return;
        }

        bool wasSelected = index == CurrentIndex;
        if (wasSelected)
        {
            item.IsSelected = false;
        }

        List.RemoveAt(index);
        itemSelectedCallbacks.Remove(item);
        itemHoveredCallbacks.Remove(item);
        createdItems.Remove(item);
        MenuItemCount = List.Count;

        // Keeps the selection on the same item: with the selection at 3, removing index 1 makes it
        // 2.
        if (index < CurrentIndex)
        {
            CurrentIndex--;
        }
        else if (wasSelected)
        {
            CurrentIndex = -1;
            if (IsOpen)
            {
                // The search starts one before the removed slot, so the item that moved into that
                // slot is tried first. Example: removing the selected index 2 of 5 selects the
                // former index 3, now 2. Removing the last item falls back to the new last one if
                // it is selectable.
                SelectByIndex(GetNextSelectableIndex(Mathf.Max(index - 1, -1), 1, false), false);
            }
        }

        if (updatePositions)
        {
            UpdateItemPositions(false);
        }
    }

    private MenuListItem CreateItem()
    {
        Transform parent = RootElement != null ? RootElement.transform : transform;
        MenuListItem item = Instantiate(MenuItemPrefab, parent);
        // Makes the copy shown even from an inactive prefab, which also lets InsertMenuItem mark
        // it selectable.
        item.gameObject.SetActive(true);
        createdItems.Add(item);
        return item;
    }

    private void InsertMenuItem(MenuListItem item, int index, ItemSelectedFunction onItemSelected, ItemHoveredFunction onItemHovered)
    {
        if (item == null)
        {
            return;
        }

        // An item already in the list keeps its place, but its callbacks and state below are still
        // updated.
        if (!List.Contains(item))
        {
            if (index < 0 || index >= List.Count)
            {
                List.Add(item);
            }
            else
            {
                List.Insert(index, item);
                // Keeps the selection on the same item: with the selection at 2, inserting at 2
                // moves it to 3.
                if (index <= CurrentIndex)
                {
                    CurrentIndex++;
                }
            }
        }

        // A null callback leaves an earlier registration for the item in place.
        if (onItemSelected != null)
        {
            itemSelectedCallbacks[item] = onItemSelected;
        }

        if (onItemHovered != null)
        {
            itemHoveredCallbacks[item] = onItemHovered;
        }

        item.IsSelected = false;
        // New items take on the list's current lock state.
        item.SetLocked(IsLocked);
        // An item added while its menu is still hidden has not run its Awake yet: a shown item is selectable
        if (item.gameObject.activeSelf)
        {
            item.IsSelectable = true;
        }
        MenuItemCount = List.Count;

        UpdateItemPositions(false);
    }
    #endregion

    #region Selection
    public void SelectByIndex(int index, bool playSound = true)
    {
        // Out-of-range indices, including -1, are ignored without any effect.
        if (index < 0 || index >= List.Count)
        {
            return;
        }

        SelectMenuItem(List[index], playSound);
    }

    public void SelectMenuItem(MenuListItem item, bool playSound = true)
    {
        int index = List.IndexOf(item);
        if (index < 0)
        {
            return;
        }

        MenuListItem previous = CurrentSelected;
        // Re-selecting the current item ends no hover and plays no sound, but its hover and all
        // callbacks below run again.
        if (previous != null && previous != item)
        {
            previous.IsSelected = false;
            previous.OnHoveredEnd();
            OnEndItemHover?.Invoke(previous);
        }

        CurrentIndex = index;

        // Always false here, so the page check is skipped.
        if (HasPaging)
        {
            int page = GetPageNumber(item);
            if (page != CurrentPageIndex)
            {
                CurrentPageIndex = page;
                UpdateItemPositions(false);
            }
        }

        if (playSound && previous != item)
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");
        }

        // Order: the item's own hover, its registered callback, the list's OnItemHovered, then the
        // item's OnItemHovered.
        item.IsSelected = true;
        item.OnHovered();

        if (itemHoveredCallbacks.TryGetValue(item, out ItemHoveredFunction hoveredCallback))
        {
            hoveredCallback?.Invoke(item);
        }

        OnItemHovered?.Invoke(item);
        item.OnItemHovered?.Invoke(item);
    }

    /// <summary>
    /// Confirms the given item: the item reacts itself, then the item's and the list's callbacks are called.
    /// </summary>
    public void ItemSelected(MenuListItem item)
    {
        // Callable directly, without the open, locked and disabled checks that InputConfirm
        // applies.
        if (item == null)
        {
            return;
        }

        // The item reacts before any callback, so callbacks see its confirmed state.
        item.Confirm();

        if (itemSelectedCallbacks.TryGetValue(item, out ItemSelectedFunction selectedCallback))
        {
            selectedCallback?.Invoke(item);
        }

        OnItemSelected?.Invoke(item);
        item.OnItemSelected?.Invoke(item);
    }
    #endregion

    #region Input
    public void InputConfirm()
    {
        if (!IsOpen || !IsSelecting || IsLocked)
        {
            return;
        }

        MenuListItem item = CurrentSelected;
        if (item == null)
        {
            return;
        }

        // A disabled item only plays the disabled sound; no callback runs.
        if (item.IsDisabled)
        {
            WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_disabled");
            return;
        }

        ItemSelected(item);
    }

    public void InputCancel()
    {
        if (!IsOpen || !IsSelecting || IsLocked)
        {
            return;
        }

        // The list does not close itself on cancel; the handler decides.
        OnSelectionCancelled?.Invoke();
    }

    public void InputNavigate(Vector2 direction)
    {
        if (!IsOpen || !IsSelecting || IsLocked || direction == Vector2.zero)
        {
            return;
        }

        // A handler returning false consumes the direction.
        if (OnNavigate != null && !OnNavigate(direction))
        {
            return;
        }

        MenuListItem selected = CurrentSelected;
        // The selected item may consume the direction itself; the list then does not move.
        if (selected != null && selected.Navigate(direction))
        {
            return;
        }

        int step = GetNavigationStep(direction);
        if (step == 0)
        {
            return;
        }

        // Wraps around: with 4 items at index 3, step 1 reaches 0. With 15 items at index 12, a
        // sideways step of 10 gives Modulo(22, 15) = 7.
        int index = GetNextSelectableIndex(CurrentIndex, step, true);
        // An equal index means the current item is the only selectable one.
        if (index >= 0 && index != CurrentIndex)
        {
            SelectByIndex(index);
        }
    }

    /// <summary>
    /// Converts a direction into an index offset: along the list one step, across it one column (or row).
    /// </summary>
    private int GetNavigationStep(Vector2 direction)
    {
        // On a vertical list, down (y = -1) gives along = 1, the next index. On a horizontal list,
        // right does.
        bool horizontal = this is MenuListHorizontal;
        float along = horizontal ? direction.x : -direction.y;
        float across = horizontal ? -direction.y : direction.x;
        int lineLength = Mathf.Max(1, MaxItemsPerColumn);

        // Ties go along the list: a diagonal such as (0.7, -0.7) moves one step, not one column.
        if (Mathf.Abs(along) >= Mathf.Abs(across))
        {
            return along > 0 ? 1 : -1;
        }

        // With a single column there is nothing sideways, so the press is ignored.
        if (List.Count <= lineLength)
        {
            return 0;
        }

        return across > 0 ? lineLength : -lineLength;
    }

    private int GetNextSelectableIndex(int startIndex, int step, bool wrap)
    {
        int count = List.Count;
        if (count == 0)
        {
            return -1;
        }

        int index = startIndex;
        // At most count tries, so the loop ends even when no item is selectable.
        for (int tries = 0; tries < count; tries++)
        {
            index += step;

            if (index < 0 || index >= count)
            {
                if (!wrap)
                {
                    // A forward search from -1 that runs off the end found nothing, and index -1
                    // is not a valid fallback.
                    if (startIndex < 0 && step > 0 && index >= count)
                    {
                        return -1;
                    }

                    // Without wrapping, the search stops at the edge and keeps the start if it is
                    // still selectable.
                    return IsItemSelectable(startIndex) ? startIndex : -1;
                }

                index = Utils.Modulo(index, count);
            }

            if (IsItemSelectable(index))
            {
                return index;
            }
        }

        return -1;
    }

    private bool IsItemSelectable(int index)
    {
        if (index < 0 || index >= List.Count)
        {
            return false;
        }

        MenuListItem item = List[index];
        // Uses activeSelf, so an item hidden only by an inactive parent still counts.
        return item != null && item.IsSelectable && item.gameObject.activeSelf;
    }
    #endregion

    #region Layout
    /// <summary>
    /// Places the items in columns below each other. Items on other pages are hidden when paging is used.
    /// </summary>
    protected virtual void UpdateItemPositions(bool animate)
    {
        if (FixedItemPositions)
        {
            return;
        }

        // Clamped to 1 because page numbers start at 1.
        if (CurrentPageIndex < 1)
        {
            CurrentPageIndex = 1;
        }

        int lineLength = Mathf.Max(1, MaxItemsPerColumn);

        for (int count = 0; count < List.Count; count++)
        {
            MenuListItem item = List[count];
            if (item == null)
            {
                continue;
            }

            if (HasPaging)
            {
                item.gameObject.SetActive(GetPageNumber(item) == CurrentPageIndex);
            }

            if (item.FixedItemPosition)
            {
                continue;
            }

            // Example with 10 per column: index 13 gives column 1, row 3.
            int calcIndex = HasPaging ? GetIndexOnPage(count) : count;
            int column = calcIndex / lineLength;
            int row = calcIndex - column * lineLength;

            // Rows go downwards from the list's origin.
            float y = -row * item.ItemSize.y;
            if (VariableSize)
            {
                // Example: 3 items and 10 per column give rows at y = h, 0 and -h around the
                // origin. The count is capped at the column length, so with 13 items every column
                // is centred as if it held 10.
                int itemsInColumn = Mathf.Min(HasPaging ? MaxItemsPerPage : MenuItemCount, lineLength);
                y = ((itemsInColumn - 1) / 2f - row) * item.ItemSize.y;
            }

            // x advances one ItemSize.x per column; z is always -2 in the parent's space.
            item.transform.localPosition = new Vector3(column * item.ItemSize.x, y, -2);
            item.OnPositionUpdated();
        }
    }

    protected int GetIndexOnPage(int index)
    {
        // Example with 10 per page: index 23 is 3 on its page.
        return index % MaxItemsPerPage;
    }

    /// <summary>
    /// Page of the item, starting at 1.
    /// </summary>
    protected int GetPageNumber(MenuListItem item)
    {
        // An item not in the list gives IndexOf -1, clamped to 0, so it reports page 1.
        int index = Mathf.Max(0, List.IndexOf(item));
        return HasPaging ? index / MaxItemsPerPage + 1 : 1;
    }

    /// <summary>
    /// Row (for horizontal lists) or column (for vertical lists) of the item on the given page.
    /// </summary>
    protected int GetRowIndexOnPage(MenuListItem item, int pageNumber)
    {
        int index = Mathf.Max(0, List.IndexOf(item));
        if (HasPaging)
        {
            index -= (pageNumber - 1) * MaxItemsPerPage;
        }

        return index / Mathf.Max(1, MaxItemsPerColumn);
    }
    #endregion
}
