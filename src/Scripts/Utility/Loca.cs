/*
 * Turns game terms, enum values and input bindings into display strings for the current language.
 * TEXT writes real line breaks as a backslash-n pair to form a lookup key, and Localize looks that
 * key up in the game's localisation table and then restores real line breaks. TEXT_FORMAT runs
 * string.Format on the localised result. The enum helpers map values to English source strings and
 * pass them through TEXT, so table entries are keyed on those exact English strings. The current
 * language comes from the GameSettingsController singleton and the table from the GameController
 * singleton, so those instances must exist before these members are used.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class Loca
{
    /// <summary>
    /// Word separator for composed text: Chinese and Japanese get no separator, and every other
    /// language gets a single space.
    /// </summary>
    public static string Space
    {
        get
        {
            if (GameSettingsController.Instance.CurrentLanguage == ELanguage.Chinese || GameSettingsController.Instance.CurrentLanguage == ELanguage.Japanese)
            {
                return "";
            }
            else
            {
                return " ";
            }
        }
    }
    /// <summary>
    /// These punctuation tokens are the same in every language, unlike Space and And.
    /// </summary>
    public static string Comma { get { return ","; } }
    public static string Point { get { return "."; } }
    public static string Colon { get { return ":"; } }
    public static string Percent { get { return "%"; } }
    public static string Plus { get { return "+"; } }
    /// <summary>
    /// Conjunction for joining two items: only Spanish gets the word y, and other languages use an
    /// ampersand.
    /// </summary>
    public static string And
    {
        get
        {
            if (GameSettingsController.Instance.CurrentLanguage == ELanguage.Spanish)
            {
                return "y";
            }
            return "&";
        }
    }
    public static string Multiple { get { return "x"; } }
    /// <summary>
    /// NewLine is a real line break, not the escaped backslash-n form used in table keys.
    /// </summary>
    public static string NewLine { get { return "\n"; } }
    public static string QuotationMarks { get { return "\""; } }
    /// <summary>
    /// Escapes line breaks and then
    /// tries to find the text in the current localisation, if the 
    /// localisation does not exist it will return the original string 
    /// </summary>

    public static string TEXT(string text)
    {
        // Table keys hold line breaks as a backslash followed by n, so real line breaks are
        // escaped before the lookup. For example, text with a line break between A and B is looked
        // up as A, backslash, n, B, and Localize turns that pair back into a real line break.
        text = text.Replace("\n", "\\n");
        return Localize(text);
    }
    /// <summary>
    /// Localises the format string before formatting, so the translated text carries the
    /// placeholders. If string.Format throws, for example when the translation contains {1} but
    /// only one value is passed, a warning is logged and the localised text is returned with its
    /// placeholders unfilled.
    /// </summary>
    public static string TEXT_FORMAT(string text, params object[] values)
    {
        try
        {
            return string.Format(TEXT(text), values);
        }
        catch
        {
            // The warning shows the key before localisation, which is the form to search for in
            // the table.
            Debug.LogWarning("TEXT_FORMAT exception with formating! string: " + text);
            return TEXT(text);
        }
    }

    /// <summary>
    /// Looks the key up as given, without escaping it. When there is no entry, or the entry's text
    /// for the current language is empty, the key itself is kept, so untranslated text falls back
    /// to the source string.
    /// </summary>
    public static string Localize(string text)
    {
        LocalisationData.LocalisationDataEntry entry = null;
        // TryGetValue leaves entry null on a miss, so an unknown key raises no exception and
        // simply falls through.
        GameController.Instance.LocalisationData.LocaEntries.TryGetValue(text, out entry);

        if (entry != null)
        {
            string localisedText = entry.GetLocalizedString(GameSettingsController.Instance.CurrentLanguage);
            if (localisedText != string.Empty)
            {
                text = localisedText;
            }
        }

        // This runs on both paths, so a source string written with backslash-n gets real line
        // breaks even when it has no table entry.
        text = text.Replace("\\n", "\n");
        return text;
    }

    /// <summary>
    /// Maps each stat to its English source string, which doubles as the lookup key. Some labels
    /// differ from the enum name; for example, DebuffMitigation is shown as Debuff Resistance.
    /// Stats not listed here return an empty string.
    /// </summary>
    public static string GetStatName(EStat stat)
    {
        switch (stat)
        {
            case EStat.MaxHealth:
                return TEXT("Max Health");
            case EStat.Attack:
                return TEXT("Attack");
            case EStat.Magic:
                return TEXT("Magic");
            case EStat.Defense:
                return TEXT("Defense");
            case EStat.ForceCritical:
                return TEXT("Force Critical");
            case EStat.CritDamageBonus:
                return TEXT("Crit Damage Bonus");
            case EStat.PoisonDamageBonus:
                return TEXT("Poison Damage Bonus");
            case EStat.BurnDamageBonus:
                return TEXT("Burn Damage Bonus");
            case EStat.TerrorDamageBonus:
                return TEXT("Terror Damage Bonus");
            case EStat.TerrorApplicationBonus:
                return TEXT("Terror Application");
            case EStat.DotDamageBonus:
                return TEXT("Dot Damage");
            case EStat.HealBonus:
                return TEXT("Healing");
            case EStat.AttachableSummonLimit:
                return TEXT("Attachable Summon Limit");
            case EStat.ShieldBonus:
                return TEXT("Shield Bonus");
            case EStat.AdditionalAetherPerTurn:
                return TEXT("Additional Aether Per Turn");
            case EStat.BaseDamageModifier:
                return TEXT("Base Damage Modifier");
            case EStat.DamageModifier:
                return TEXT("Damage Modifier");
            case EStat.DamageTakenModifier:
                return TEXT("Damage Taken Modifier");
            case EStat.CritChance:
                return TEXT("Crit Chance");
            case EStat.Evasion:
                return TEXT("Evasion");
            case EStat.MissChance:
                return TEXT("Miss Chance");
            case EStat.DebuffMitigation:
                return TEXT("Debuff Resistance");
            case EStat.NeutralDamageModifier:
                return TEXT("Neutral Damage Bonus");
            case EStat.FireDamageModifier:
                return TEXT("Fire Damage Bonus");
            case EStat.WaterDamageModifier:
                return TEXT("Water Damage Bonus");
            case EStat.WindDamageModifier:
                return TEXT("Wind Damage Bonus");
            case EStat.EarthDamageModifier:
                return TEXT("Earth Damage Bonus");
            case EStat.WorthinessModifier:
                return TEXT("Worthiness Modifier");
            case EStat.WildConversion:
                return TEXT("Wild Conversion");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The Any element is labelled Random, and unlisted elements return an empty string.
    /// </summary>
    public static string GetElementName(EElement element)
    {
        switch (element)
        {
            case EElement.Earth:
                return TEXT("Earth");
            case EElement.Fire:
                return TEXT("Fire");
            case EElement.Neutral:
                return TEXT("Neutral");
            case EElement.Water:
                return TEXT("Water");
            case EElement.Wind:
                return TEXT("Wind");
            case EElement.Physical:
                return TEXT("Physical");
            case EElement.Magical:
                return TEXT("Magical");
            case EElement.Wild:
                return TEXT("Wild");
            case EElement.Any:
                return TEXT("Random");
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// Unlisted buff types fall out of the switch and get the same label as Note.
    /// </summary>
    public static string GetBuffTypeName(EBuffType buffType)
    {
        switch (buffType)
        {
            case EBuffType.Buff:
                return TEXT("Buff");
            case EBuffType.Debuff:
                return TEXT("Debuff");
            case EBuffType.Note:
                return TEXT("Note");
            default:
                break;
        }

        return TEXT("Note");
    }
    /// <summary>
    /// Both loot-drop options share one format key and insert the localised rarity, so the Epic
    /// case renders as the translated Loot Drop ({0}) with Epic filled in. Unlisted values return
    /// an unlocalised message that names the enum value.
    /// </summary>
    public static string GetPortalCustomisationToString(EPortalCustomization ePortalCustomization)
    {
        switch (ePortalCustomization)
        {
            case EPortalCustomization.None:
                return Loca.TEXT("None");
            case EPortalCustomization.Witch:
                return Loca.TEXT("Witch");
            case EPortalCustomization.Knight:
                return Loca.TEXT("Knight");
            case EPortalCustomization.Merchant:
                return Loca.TEXT("Merchant");
            case EPortalCustomization.AetherSprings:
                return Loca.TEXT("Aether Spring");
            case EPortalCustomization.Gold:
                return Loca.TEXT("Gold");
            case EPortalCustomization.AetherDrop:
                return Loca.TEXT("Aether Drop");
            case EPortalCustomization.MysteryNPC:
                return Loca.TEXT("Mystery Npc");
            case EPortalCustomization.Cook:
                return Loca.TEXT("Cook");
            case EPortalCustomization.Envoy:
                return Loca.TEXT("Envoy");
            case EPortalCustomization.EpicLootDrop:
                return Loca.TEXT_FORMAT("Loot Drop ({0})", Loca.GetRarityString(ERarity.Epic));
            case EPortalCustomization.RareLootDrop:
                return Loca.TEXT_FORMAT("Loot Drop ({0})", Loca.GetRarityString(ERarity.Rare));
            default:
                return "No localised string for: " + ePortalCustomization.ToString();
        }
    }
    /// <summary>
    /// Unlisted monster types return an unlocalised message that contains the enum name, rather
    /// than an empty string.
    /// </summary>
    public static string GetTypeName(EMonsterType type)
    {
        switch (type)
        {
            case EMonsterType.Aether:
                return TEXT("Aether");
            case EMonsterType.Affliction:
                return TEXT("Affliction");
            case EMonsterType.Age:
                return TEXT("Age");
            case EMonsterType.Burn:
                return TEXT("Burn");
            case EMonsterType.Critical:
                return TEXT("Critical");
            case EMonsterType.Dodge:
                return TEXT("Dodge");
            case EMonsterType.Heal:
                return TEXT("Heal");
            case EMonsterType.Poison:
                return TEXT("Poison");
            case EMonsterType.Power:
                return TEXT("Power");
            case EMonsterType.Purge:
                return TEXT("Purge");
            case EMonsterType.Regeneration:
                return TEXT("Regeneration");
            case EMonsterType.Shield:
                return TEXT("Shield");
            case EMonsterType.Sidekick:
                return TEXT("Sidekick");
            case EMonsterType.SignatureTraits:
                return TEXT("Signature Traits");
            case EMonsterType.StartingActions:
                return TEXT("Starting Actions");
            case EMonsterType.Tank:
                return TEXT("Tank");
            case EMonsterType.Terror:
                return TEXT("Terror");
            case EMonsterType.Unknown:
                return TEXT("Unknown");
            case EMonsterType.UnusedActions:
                return TEXT("Unused Actions");
            case EMonsterType.Weakness:
                return TEXT("Weakness");
            case EMonsterType.Force:
                return TEXT("Force");
            case EMonsterType.Summon:
                return TEXT("Summon");
            default:
                return "No localised string for: " + type.ToString();
        }

    }
    /// <summary>
    /// Unlisted difficulties show the raw enum name.
    /// </summary>
    public static string GetDifficultyName(EDifficulty difficulty)
    {
        switch (difficulty)
        {
            case EDifficulty.Normal:
                return TEXT("Normal");
            case EDifficulty.Heroic:
                return TEXT("Heroic");
            case EDifficulty.Mythic:
                return TEXT("Mythic");
            default:
                return difficulty.ToString();
        }
    }

    /// <summary>
    /// Language names are written in their own language and never passed through TEXT, so each
    /// reads the same whatever language is active.
    /// </summary>
    public static string GetLanguageString(ELanguage language)
    {
        switch (language)
        {
            case ELanguage.English:
                return "English";
            case ELanguage.French:
                return "Français";
            case ELanguage.German:
                return "Deutsch";
            case ELanguage.Italian:
                return "Italiano";
            case ELanguage.Russian:
                return "Русский";
            case ELanguage.Chinese:
                return "中文";
            case ELanguage.Japanese:
                return "日本語";
            case ELanguage.Spanish:
                return "Español(ES)";
            case ELanguage.Portuguese:
                return "Português(BR)";
            case ELanguage.Korean:
                return "한국어";
            default:
                return "Undefined Language";
        }
    }
    /// <summary>
    /// Only Common, Rare and Epic have labels; any other rarity returns an empty string.
    /// </summary>
    public static string GetRarityString(ERarity eEquipmentRarity)
    {
        switch (eEquipmentRarity)
        {
            case ERarity.Common:
                return Loca.TEXT("Common");
            case ERarity.Rare:
                return Loca.TEXT("Rare");
            case ERarity.Epic:
                return Loca.TEXT("Epic");
            default:
                return "";
        }
    }

    /// <summary>
    /// Only the four listed areas are named; any other area returns an empty string.
    /// </summary>
    public static string GetAreaName(EArea area)
    {
        switch (area)
        {
            case EArea.PilgrimagePath:
                return Loca.TEXT("Pilgrimage Path");
            case EArea.ForbiddenFortress:
                return Loca.TEXT("Forbidden Fortress");
            case EArea.GardenDistrict:
                return Loca.TEXT("Garden District");
            case EArea.PilgrimsRest:
                return Loca.TEXT("Pilgrim's Rest");
            default:
                return "";
        }
    }

    /// <summary>
    /// Matches on the binding's raw path, so only these keyboard keys get localised names. Any
    /// other path, including paths on other devices, falls back to the Input System's own display
    /// string, which is not localised here.
    /// </summary>
    public static string GetKeyName(InputBinding binding)
    {
        switch (binding.path)
        {
            case "<Keyboard>/space":
                return Loca.TEXT("Space");
            case "<Keyboard>/enter":
                return Loca.TEXT("Enter");
            case "<Keyboard>/delete":
                return Loca.TEXT("Delete");
            case "<Keyboard>/tab":
                return Loca.TEXT("Tab");
            case "<Keyboard>/escape":
                return Loca.TEXT("Escape");
            case "<Keyboard>/backspace":
                return Loca.TEXT("Backspace");
            case "<Keyboard>/ctrl":
                return Loca.TEXT("Ctrl");
            case "<Keyboard>/leftCtrl":
                return Loca.TEXT("Left Ctrl");
            case "<Keyboard>/rightCtrl":
                return Loca.TEXT("Right Ctrl");
            case "<Keyboard>/shift":
                return Loca.TEXT("Shift");
            case "<Keyboard>/leftShift":
                return Loca.TEXT("Left Shift");
            case "<Keyboard>/rightShift":
                return Loca.TEXT("Right Shift");
            case "<Keyboard>/alt":
                return Loca.TEXT("Alt");
            case "<Keyboard>/leftAlt":
                return Loca.TEXT("Left Alt");
            case "<Keyboard>/rightAlt":
                return Loca.TEXT("Right Alt");
            default:
                return binding.ToDisplayString();
        }
    }
}
