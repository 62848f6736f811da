using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A passive bonus a monster holds (default perks, worthiness perks, equipment affixes, event rewards).
/// Its effects are the PassiveEffect components on the same object; PerkInstance applies them with a multiplier.
/// </summary>
public class Perk : Referenceable, IMenuListDisplayable
{
    [Localisation] public string Name;
    [TextArea(2, 5)][Localisation] public string ShortDescription;
    [TextArea(2, 5)][Localisation] public string Description;
    [TextArea(2, 5)][Localisation] public string Sidenote;
    public Sprite Icon;
    public EPerkTag PerkTag;
    public bool IsRare;

    public string GetName()
    {
        return Loca.Localize(Name);
    }

    public string GetInfoText()
    {
        return GetName();
    }

    public Sprite GetIcon()
    {
        return Icon;
    }

    public void Display(MenuListItem menuItem)
    {
        SkillTooltip skillTooltip = menuItem.GetComponent<SkillTooltip>();
        if (skillTooltip != null)
        {
            skillTooltip.Open(new PerkInstance(this, null, 1f));
        }
    }

    /// <summary>
    /// The one-line effect, e.g. "+10% Crit Chance", with the values of the instance (highlighted or plain).
    /// </summary>
    public string GetShortDescription(PerkInstance instance, bool highlightValues)
    {
        string text = Utils.ReplaceDescriptionParameters(Loca.Localize(ShortDescription), this, instance);
        return highlightValues ? text : Regex.Replace(text, "<color=[^>]*>|</color>", string.Empty);
    }

    public string GetDescription(PerkInstance instance, bool includeSidenote = false)
    {
        string text = Utils.ReplaceDescriptionParameters(Loca.Localize(Description), this, instance);
        if (includeSidenote && !string.IsNullOrEmpty(Sidenote))
        {
            text += Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote));
        }
        return text;
    }

    /// <summary>
    /// Element conversion perks exclude each other as affixes of the same equipment.
    /// </summary>
    public bool IsElementalConversion()
    {
        return GetComponent<PassiveElementConversion>() != null;
    }
}
