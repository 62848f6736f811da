/*
 * Lays out menu items horizontally by writing each item's local position directly, with no
 * animation even though the flag is passed in. Items fill a row of MaxItemsPerColumn slots centred
 * on the list origin. Rows stack downward from a vertical centre based on ColumnCount. Z is always
 * -2.
 */
using UnityEngine;

public class MenuListHorizontal : MenuList
{
    protected override void UpdateItemPositions(bool animate)
    {
        if (FixedItemPositions) {
            return;
        }

        // Page numbering starts at 1, so any lower page index is raised to 1 before positions are
        // computed.
        if (CurrentPageIndex < 1) {
            CurrentPageIndex = 1;
        }

        for (int count = 0; count < List.Count; count++)
        {
            MenuListItem item = List[count];

            // With paging, the index is taken relative to the item's page, so every page is laid
            // out from its own first slot.
            int calcIndex = HasPaging ? GetIndexOnPage(count) : count;
            int calcRowIndex = GetRowIndexOnPage(item, GetPageNumber(item));

            Vector3 nextItemPosition;

            if (VariableSize)
            {
                int calcMax = Mathf.Min(MenuItemCount, MaxItemsPerColumn);

                if (HasPaging)
                {
                    calcMax = MaxItemsPerPage;
                }
                // Variable size offsets by half the slot count. For example, with calcMax 4 the
                // index 0 sits at -2 widths and index 3 at +1 width.
                nextItemPosition = new Vector3((calcIndex - (calcMax / 2f)) * item.ItemSize.x, ((ColumnCount / 2f) - calcRowIndex - 0.5f) * item.ItemSize.y, -2);
            }
            else
            {
                // This is calcIndex modulo MaxItemsPerColumn. With 4 per row, index 5 gives calcX
                // 1, placed at (1 - 1.5) = -0.5 item widths. Row 0 with ColumnCount 2 sits at +0.5
                // item heights.
                int calcX = calcIndex - ((calcIndex / MaxItemsPerColumn) * MaxItemsPerColumn);
                nextItemPosition = new Vector3((calcX - ((MaxItemsPerColumn - 1) / 2f)) * item.ItemSize.x, ((ColumnCount / 2f) - calcRowIndex - 0.5f) * item.ItemSize.y, -2);
            }

            item.transform.localPosition = nextItemPosition;
        }
    }
}
