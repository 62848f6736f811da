using UnityEngine;

/// <summary>
/// Anything that can be shown as an entry of a <see cref="MenuList"/> (skills, items, boons, buffs, upgrades...).
/// </summary>
public interface IMenuListDisplayable
{
    string GetName();

    string GetInfoText();

    Sprite GetIcon();

    /// <summary>
    /// Lets the displayable fill additional parts of the menu item it is shown in.
    /// </summary>
    void Display(MenuListItem menuItem);
}
