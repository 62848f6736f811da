/*
 * Base for items. It holds the name key, icon, price and action-bar icons, and supplies a virtual
 * GetName that localizes Name and a GetInfoText that is empty until a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseItem : Referenceable, IMenuListDisplayable, IActionBarDisplayable
{
    /// <summary>
    /// Localisation key rather than display text; GetName passes it through Loca.Localize.
    /// </summary>
    [Localisation()]
    public string Name;

    public Sprite Icon;

    public int Price;

    public Sprite ActionIconBig;
    public Sprite ActionIconSmall;

    

    public void Display(MenuListItem menuItem)
    {

    }

    public virtual Sprite GetIcon()
    {
        return Icon;
    }

    public Sprite GetBigIcon()
    {
        return ActionIconBig;
    }

    public Sprite GetSmallIcon()
    {
        return ActionIconSmall;
    }

    public Sprite GetCutSmallIcon()
    {
        return ActionIconSmall;
    }

    public virtual string GetInfoText()
    {
        return string.Empty;
    }

    public virtual string GetName()
    {
        return Loca.Localize(Name);
    }
}
