/// <summary>
/// Wraps a BaseItem source for menu lists and forwards icon and name to it. Info text comes from
/// this class rather than the source: ExpItem sources get a fixed one-Exp line and all other
/// sources get an empty string.
/// </summary>
public class BaseItemInstance : IMenuListDisplayable
{
    public BaseItem Source;

    public BaseItemInstance(BaseItem source)
    {
        Source = source;
    }

    public void Display(MenuListItem menuItem)
    {
        
    }

    public UnityEngine.Sprite GetIcon()
    {
        return Source.GetIcon();
    }

    public string GetInfoText()
    {
        if(Source is ExpItem)
        {
            return Loca.TEXT_FORMAT("Grants{0} Exp to a random monster", ColorCodes.InfoText("1"));
        }

        return "";
    }

    public string GetName()
    {
        return Source.GetName();
    }
}
