/*
 * Base for effects driven by an action sub-menu: its opening and cancelling, starting or
 * cancelling targeting for an item, and confirming a target.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ActionSubselectionVFX : MonoBehaviour
{
    public abstract void OnSubselectionOpened(List<MenuListItem> options, Monster selectedMonster);
    public abstract void OnSubselectionCancelled();
    public abstract void OnSubselectionTargetingStarted(MenuListItem selectedItem);
    public abstract void OnSubselectionTargetingCancelled();
    public abstract void OnSubselectionTargetSelected();
}
