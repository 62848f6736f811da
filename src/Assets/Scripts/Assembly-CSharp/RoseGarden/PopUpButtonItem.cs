/*
 * Pairs a button label with the PopupController delegate to call when that button is chosen.
 */
using UnityEngine;

public class PopUpButtonItem
{
    public string ButtonName;
    public PopupController.PopupDelegate SelectDelegate;
    public PopUpButtonItem(string buttonName, PopupController.PopupDelegate selectDelegate)
    {
        ButtonName = buttonName;
        SelectDelegate = selectDelegate;
    }
}
