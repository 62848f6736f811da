/*
 * Equipment item whose rarity sets its price, affix count, scrap value and coloured name. Its
 * PassiveEffect components form the base effects: InitializeReferenceable caches them, and
 * GetBaseDescription reads them again unless DescriptionOverride is set. Descriptions join that
 * base text with one bullet line per affix of an EquipmentInstance. OnValidate keeps Price matched
 * to the rarity while AutomaticallySetPrice is on.
 */
using System.Collections.Generic;
using UnityEngine;

public class Equipment : BaseItem
{
    public enum EEquipmentType
    {
        Weapon,
        Accessory,
    }

    public EEquipmentType EquipmentType;
    public ERarity EquipmentRarity;
    public Equipment Upgrade;

    public bool AutomaticallySetPrice = true;
    public bool Aura;

    [TextArea(2, 5)]
    [Localisation()]
    public string DescriptionOverride;

    /// <summary>
    /// Inclusive affix ranges per rarity. GetAffixCountForEquipment adds one to each max because
    /// the int form of Random.Range excludes its upper bound, so Rare rolls 1 or 2.
    /// </summary>
    public const int CommonAffixesMin = 0;
    public const int CommonAffixesMax = 1;

    public const int RareAffixesMin = 1;
    public const int RareAffixesMax = 2;

    public const int EpicAffixesMin = 2;
    public const int EpicAffixesMax = 3;
    public List<PassiveEffect> PassiveEffectList { get; set; }

    /// <summary>
    /// Prices written by OnValidate; they apply only while AutomaticallySetPrice is set.
    /// </summary>
    private const int CommonEquipmentCost = 5;
    private const int RareEquipmentCost = 15;
    private const int EpicEquipmentCost = 30;

    /// <summary>
    /// Gold granted by GetScrapGoldGain for each rarity.
    /// </summary>
    private const int CommonEquipmentScrapGold = 3;
    private const int RareEquipmentScrapGold = 8;
    private const int EpicEquipmentScrapGold = 15;

    protected void OnValidate()
    {
        if (AutomaticallySetPrice)
        {
            // A rarity without a case leaves Price unchanged.
            switch (EquipmentRarity)
            {
                case ERarity.Common:
                    Price = CommonEquipmentCost;
                    return;
                case ERarity.Rare:
                    Price = RareEquipmentCost;
                    return;
                case ERarity.Epic:
                    Price = EpicEquipmentCost;
                    return;
            }
        }
    }

    public override void InitializeReferenceable()
    {
        // Rebuilds the list from the current PassiveEffect components each time it runs.
        PassiveEffectList = new List<PassiveEffect>();
        PassiveEffectList.AddRange(GetComponents<PassiveEffect>());
    }

    public override string GetName()
    {
        // For a Rare item this gives the localized name, " - ", then the rarity string inside the
        // rare colour tag; the closing tag is fixed here, so the helper always has to emit the
        // opening tag.
        return Loca.Localize(Name) + Loca.Space + "-" + Loca.Space + GetColorForEquipmentRaritz() + Loca.GetRarityString(EquipmentRarity) + "</color>";
    }

    /// <summary>
    /// Builds an opening rich-text colour tag from the rarity's colour in hex; for example, pure
    /// red gives "&lt;color=#FF0000&gt;".
    /// </summary>
    private string GetColorForEquipmentRaritz()
    {
        string htmltext = "";
        switch (EquipmentRarity)
        {
            case ERarity.Common:
                htmltext = ColorUtility.ToHtmlStringRGB(ColorCodes.Instance.EquipmentColorCommon);
                break;

            case ERarity.Rare:
                htmltext = ColorUtility.ToHtmlStringRGB(ColorCodes.Instance.EquipmentColorRare);
                break;

            case ERarity.Epic:
                htmltext = ColorUtility.ToHtmlStringRGB(ColorCodes.Instance.EquipmentColorEpic);
                break;
        }

        return "<color=#" + htmltext + ">";
    }

    private string GetAffixBulletPoint(PerkInstance affix)
    {
        // Rare affixes get a star bullet and all others a dot.
        return (affix.IsRare ? "★" : "•") + Loca.Space;
    }

    public string GetDescription(EquipmentInstance equipmentInstance)
    {
        string returnString = GetBaseDescription(equipmentInstance);

        // A null Affixes list leaves only the base description.
        if (equipmentInstance.Affixes != null)
        {
            foreach (PerkInstance perkInst in equipmentInstance.Affixes)
            {
                // Each line reads bullet, short name, colon, then the full affix description
                // styled as a sidenote.
                returnString += GetAffixBulletPoint(perkInst) + perkInst.GetShortDescription() + Loca.Colon + Loca.Space + ColorCodes.Sidenote(perkInst.Perk.GetDescription(perkInst)) + Loca.NewLine; ;
            }
        }

        return returnString;
    }

    public string GetShortDescription(EquipmentInstance equipmentInstance, bool includeBaseEffect = true)
    {
        // The short form lists only affix names. With includeBaseEffect false the base effects are
        // left out, so an item without affixes yields an empty string.
        string returnString = includeBaseEffect ? GetBaseDescription(equipmentInstance) : string.Empty;

        if (equipmentInstance.Affixes != null)
        {
            foreach (PerkInstance perkInst in equipmentInstance.Affixes)
            {
                returnString += GetAffixBulletPoint(perkInst) + perkInst.GetShortDescription() + "\n";
            }
        }

        return returnString;
    }

    protected string GetBaseDescription(EquipmentInstance equipmentInstance)
    {
        // With an override, Utils.ReplaceDescriptionParameters fills in its parameters and
        // produces one line; otherwise each component effect contributes its own line.
        if (DescriptionOverride != string.Empty)
        {
            return GetAuraString() + Utils.ReplaceDescriptionParameters(DescriptionOverride, this, equipmentInstance) + Loca.NewLine;
        }
        else
        {
            string returnString = GetAuraString();

            // Fetched fresh from the components rather than from PassiveEffectList, so this works
            // even before InitializeReferenceable has run.
            PassiveEffect[] passiveEffects = GetComponents<PassiveEffect>();

            foreach (PassiveEffect effect in passiveEffects)
            {
                returnString += effect.GetDescription(equipmentInstance) + Loca.NewLine;
            }

            return returnString;
        }
    }

    private string GetAuraString()
    {
        if (Aura)
        {
            return Loca.TEXT("{Aura:}") + Loca.Space;
        }
        else
        {
            return string.Empty;
        }
    }

    public int GetAffixCountForEquipment()
    {
        // Rolls a fresh count on each call; for example, Common gives 0 or 1 and Epic gives 2 or
        // 3.
        switch (EquipmentRarity)
        {
            case ERarity.Common:
                return Random.Range(CommonAffixesMin, CommonAffixesMax + 1);
            case ERarity.Rare:
                return Random.Range(RareAffixesMin, RareAffixesMax + 1);
            case ERarity.Epic:
                return Random.Range(EpicAffixesMin, EpicAffixesMax + 1);
        }
        // A rarity without a case returns -1.
        return -1;
    }

    public int GetScrapGoldGain()
    {
        switch (EquipmentRarity)
        {
            case ERarity.Common:
                return CommonEquipmentScrapGold;
            case ERarity.Rare:
                return RareEquipmentScrapGold;
            case ERarity.Epic:
                return EpicEquipmentScrapGold;
        }
        // A rarity without a case returns -1.
        return -1;
    }
}
