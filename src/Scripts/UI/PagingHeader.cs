/*
 * Ties a header's visual state to a paging menu. SetActive shows or hides the header decoration
 * and the page container together. On activation it rebuilds the menu from the configured items
 * and opens it. SetLocked and AddOnHoverFunction pass straight through to that same menu.
 */
using UnityEngine;

public class PagingHeader : MonoBehaviour
{
    [Header("References - Self")]
    [SerializeField] private TMPro.TextMeshPro label;
    [SerializeField] private GameObject decorationContainer;


    [Header("References - Scene")]
    [SerializeField] private GameObject pageContainer;
    [SerializeField] private MenuList pageMenu;
    [SerializeField] private MenuListItem[] pageMenuItems;

    /// <summary>
    /// Activation always rebuilds: the menu is cleared, refilled with pageMenuItems in array order,
    /// then opened, so items added to the menu by other code are dropped each time. Deactivation
    /// calls Close only when the menu reports IsOpen.
    /// </summary>
    public void SetActive(bool active)
    {
        decorationContainer.SetActive(active);
        pageContainer.SetActive(active);
        if (active)
        {
            pageMenu.Clear(false);

            foreach (var item in pageMenuItems)
            {
                pageMenu.AddMenuItem(item);
            }

            pageMenu.Open(true, 0f);
        }
        else
        {
            if (pageMenu.IsOpen)
            {
                pageMenu.Close(false);
            }
        }
    }

    public void SetLocked(bool isLocked = true)
    {
        pageMenu.SetLocked(isLocked, false);
    }

    public void AddOnHoverFunction(UnityEngine.Events.UnityAction<MenuListItem> action)
    {
        // The caller's action is wrapped in a new lambda on each call, so calling this twice
        // invokes the action twice per hover.
        pageMenu.OnItemHovered += (MenuListItem item) => { action.Invoke(item); };
    }
}
