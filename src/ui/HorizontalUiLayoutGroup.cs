/*
 * Lines up child items horizontally under Root, using the bounds each item reports through
 * ILayoutElement. Items can grow to the left or right of Root, or be centred on it, and each is
 * spaced by Padding. If HasMaxWidth is set and the items and padding reach MaxWidth, they are
 * spread across MaxWidth instead. Each added item gets UpdateLayout as a listener, so a change in
 * any item lays out the whole group again. After each layout pass, OnLayoutChanged fires, and an
 * outer group holding this one as an item reacts to it the same way.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HorizontalUiLayoutGroup : MonoBehaviour, ILayoutElement
{
    public List<Transform> Items
    {
        get
        {
            // The list is created on first access, so Items is never null, even before anything is
            // added.
            if (items == null) items = new List<Transform>();
            return items;
        }
    }

    [Header("References - Self")]
    public Transform Root;
    [Header("Settings")]
    public float Padding = 5f;
    public Direction LayoutDirection;
    public bool HasMaxWidth;
    public float MaxWidth = 120f;

    [Header("Events")]
    public UnityEvent OnLayoutChanged;

    public enum Direction
    {
        Left,
        Right,
        Center,
    }

    List<Transform> items;

    public void Clear(bool destroyChildren = true)
    {
        if (destroyChildren)
        {
            // This destroys every child of Root, including ones never passed to AddItem, and then
            // empties the list.
            foreach (Transform child in Root)
            {
                Destroy(child.gameObject);
            }
        }
        Items.Clear();
    }
    public void AddItem(Transform item)
    {
        // An item without an ILayoutElement gets a warning and is skipped, because every layout
        // pass asks each item for its bounds.
        if (item.GetComponent<ILayoutElement>() == null)
        {
            Debug.LogWarning(($"WARNING - Couldn't add {item.name} to the layout group since it is not a layout element"));
            return;
        }
        item.SetParent(Root);
        item.GetComponent<ILayoutElement>().AddLayoutListener(UpdateLayout);
        // Adding the same transform twice puts it in Items twice and registers the listener twice.
        Items.Add(item);

        UpdateLayout();
    }

    public void UpdateLayout()
    {
        if (HasMaxWidth)
        {
            UpdateLayoutForMaxWidth();
        }
        else
        {
            UpdateLayoutWithoutMaxWidth();
        }

        OnLayoutChanged?.Invoke();
    }
    /// <summary>
    /// Sums the item widths plus one Padding between each pair. For example, widths 30 and 40 with
    /// Padding 5 give 30+5+40+5-5 = 75. With MaxWidth 120 that is under the limit, so the normal
    /// layout is used.
    /// </summary>
    private void UpdateLayoutForMaxWidth()
    {
        float totalUsedWidth = 0f;

        // Calculate total width used with just paddings added
        foreach (Transform item in Items)
        {
            Rect bounds = item.GetComponent<ILayoutElement>().GetBounds();
            totalUsedWidth += bounds.width + Padding;
        }
        totalUsedWidth -= Padding;

        if (totalUsedWidth < MaxWidth)
        {
            UpdateLayoutWithoutMaxWidth();
        }
        else
        {
            EvenlySpaceAllItems();
        }
    }

    private void UpdateLayoutWithoutMaxWidth()
    {
        float lastWidth = 0f;

        // Each item is shifted by the difference between where its edge is and where it should be.
        // lastWidth collects the widths and paddings of the items already placed.
        foreach (Transform item in Items)
        {
            Rect bounds = item.GetComponent<ILayoutElement>().GetBounds();
            float dx = 0f;
            float dy = 0f;

            switch (LayoutDirection)
            {
                case Direction.Left:
                    // Items grow leftward, so the right edge goes lastWidth to the left of Root.
                    // The bottom edge is lined up with Root's y.
                    dx = Root.position.x - lastWidth - bounds.xMax;
                    dy = Root.position.y - bounds.yMin;
                    break;

                case Direction.Center:
                    // Centre first lays out like Right. The whole row is then moved back by half
                    // its width in the loop below.
                    dx = Root.position.x + lastWidth - bounds.xMin;
                    dy = Root.position.y - bounds.yMin;
                    break;

                case Direction.Right:
                    dx = Root.position.x + lastWidth - bounds.xMin;
                    dy = Root.position.y - bounds.yMin;
                    break;
            }

            item.transform.Translate(dx, dy, 0f);

            lastWidth += bounds.width + Padding;
        }

        if (LayoutDirection == Direction.Center)
        {
            // With widths 30 and 40 and Padding 5, GetBounds reports a width of 75, so every item
            // moves left by 37.5.
            float dx = GetBounds().width * 0.5f;
            foreach (Transform item in Items)
            {
                item.transform.Translate(-dx, 0f, 0f);
            }
        }
    }

    private void EvenlySpaceAllItems()
    {
        // The step comes from the first item's width alone. With MaxWidth 120, a first item 20
        // wide and 4 items, spacing is (120-20)/4 = 25. This path runs only when the combined
        // width reaches MaxWidth, which, with a positive MaxWidth and Padding that isn't negative,
        // means Items is not empty here.
        float totalIconWidth = Items[0].GetComponent<ILayoutElement>().GetBounds().width;
        float iconSpacing = (MaxWidth - totalIconWidth) / Items.Count;

        float lastWidth = 0f;

        for (int i = 0; i < Items.Count; i++)
        {
            Transform item = Items[i];
            Rect bounds = item.GetComponent<ILayoutElement>().GetBounds();
            float dx = 0;
            float dy = 0f;

            switch (LayoutDirection)
            {
                case Direction.Left:
                    dx = Root.position.x - lastWidth - bounds.xMax;
                    dy = Root.position.y - bounds.yMin;
                    break;

                case Direction.Center:
                    // Here the row is centred in the same pass by taking off half of MaxWidth, not
                    // the measured width.
                    dx = Root.position.x + lastWidth - bounds.xMin - MaxWidth * 0.5f;
                    dy = Root.position.y - bounds.yMin;
                    break;

                case Direction.Right:
                    dx = Root.position.x + lastWidth - bounds.xMin;
                    dy = Root.position.y - bounds.yMin;
                    break;
            }

            item.Translate(dx, dy, 0f);

            // Set the render order, so it renders in the correct order
            Vector3 localPos = item.localPosition;
            // Item i gets local z of -i, so each later item has a lower z than the one before it.
            localPos.z = -i;
            item.localPosition = localPos;

            lastWidth += iconSpacing;
        }
    }

    public Rect GetBounds()
    {
        float width = 0f;
        float height = 0f;
        foreach (Transform item in Items)
        {
            Rect bounds = item.GetComponent<ILayoutElement>().GetBounds();
            // Height is the tallest item. Width is the same padded sum as above, with no padding
            // after the last item, and 0 when the list is empty.
            height = Mathf.Max(height, bounds.height);
            width += bounds.width + Padding;
        }
        if (Items.Count > 0) width -= Padding;

        Vector3 origin = Root.position;
        if (LayoutDirection == Direction.Left)
        {
            // For Left the items sit to the left of Root, so the rect's origin moves left by the
            // full width. For Right and Centre it stays at Root.
            origin.x -= width;
        }

        return new Rect(origin, new Vector2(width, height));
    }

    /// <summary>
    /// The group is itself a layout element, so an outer group can subscribe its own UpdateLayout
    /// here. A null callback is ignored.
    /// </summary>
    public void AddLayoutListener(UnityAction callback)
    {
        if (callback == null) return;
        OnLayoutChanged.AddListener(callback);
    }

    public void RemoveLayoutListener(UnityAction callback)
    {
        if (callback == null) return;
        OnLayoutChanged.RemoveListener(callback);
    }
}
