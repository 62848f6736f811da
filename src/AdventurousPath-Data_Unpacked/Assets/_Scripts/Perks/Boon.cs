/*
 * Holds a boon's localised texts, tier, element, effect kind, duration in combats, gained value
 * and chance, target type and optional perk. GetDescription fills the localised description with
 * these values according to the effect kind, then always appends the localised sidenote.
 */
using UnityEngine;

public class Boon : Referenceable, IMenuListDisplayable
{
    public enum BoonEffect { None, Combat, EquipmentDrop, Gold, Purifying, Experience, Perk }

    [Localisation] public string Name;
    [TextArea(2, 5)][Localisation] public string Description;
    [TextArea(2, 5)][Localisation] public string Sidenote;
    [TextArea(2, 5)][Localisation] public string CombatPopupDescription;
    public bool IsDiscovered;
    public int Tier;
    public bool SpecialBoon;

    public EElement Element;

    public BoonEffect Effect;

    public int BoonDuration;

    [SerializeField] private int gainedValue;
    [SerializeField] private float gainedChance;
    
    public MonsterType MonsterType;

    [SerializeField] private ETargetType targetType;
    
    public Perk AppliedPerk;

    public bool IsAltarTableBoon = false;

    public float ChanceGained => gainedChance;
    public int ValueGained => gainedValue;

    public ETargetType BoonTarget => targetType;

    public string GetName()
    {
        return Loca.Localize(Name);
    }

    public string GetInfoText()
    {
        // The info text is just the localised name.
        return GetName();
    }

    public string GetDescription(SkillInstance instance = null)
    {
        // For Gold and Purifying, only {0} is filled, with the value; the second parameter stays
        // null.
        if (Effect == BoonEffect.Gold || Effect == BoonEffect.Purifying)
        {
            string[] parameters = new string[2];
            parameters[0] = ColorCodes.InfoText(ValueGained.ToString());
            return string.Format(Loca.Localize(Description), parameters) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote));
        } 
        if (Effect == BoonEffect.Experience) 
        {
            string[] parameters = new string[2];

            // The chance is a fraction shown as a percentage, so 0.25 becomes "25%". The value
            // goes into {1}.
            parameters[0] = ColorCodes.InfoText((ChanceGained * 100).ToString() + "%");
            parameters[1] = ColorCodes.InfoText(ValueGained.ToString());
            
            return string.Format(Loca.Localize(Description), parameters) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote));
        }
        else if (Effect == BoonEffect.EquipmentDrop)
        {
            string[] parameters = new string[2];
            
            // For equipment drops, only {0} is filled, with the chance.
            parameters[0] = ColorCodes.InfoText((ChanceGained * 100).ToString() + "%");

            return string.Format(Loca.Localize(Description), parameters) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote));
        }

        // All other effects leave placeholder substitution to Utils.ReplaceDescriptionParameters,
        // passing this boon and the optional skill instance.
        return Utils.ReplaceDescriptionParameters(Loca.Localize(Description), this, instance) + Loca.Space + ColorCodes.Sidenote(Loca.Localize(Sidenote));
    }

    public Sprite GetIcon()
    {
        return null;
    }

    public void Display(MenuListItem menuItem)
    {

    }
}
