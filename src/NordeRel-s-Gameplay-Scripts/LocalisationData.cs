/*
 * Holds the game's localisation table and its language choices. Entries are keyed by string in
 * LocaEntries, and each one carries a text field per supported language, which GetLocalizedString
 * returns. GetDefaultLanguage maps the operating system language to an ELanguage value, but
 * returns it only when it appears in the serialized availableLanguages list; otherwise it returns
 * English. The shared instance is reached through GameController rather than stored here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LocalisationData : MonoBehaviour
{
    public const string EXCLUDE_FROM_LOCALISATION_LABEL = "Localisation_Excluded";

    [SerializeField]
    private List<ELanguage> availableLanguages;
    [SerializeField]
    public SerializableDictionary<string, LocalisationDataEntry> LocaEntries = new SerializableDictionary<string, LocalisationDataEntry>();
    /// <summary>
    /// Resolved through GameController on every access, so reading it before
    /// GameController.Instance is set throws a NullReferenceException.
    /// </summary>
    public static LocalisationData Instance => GameController.Instance.LocalisationData;

    public List<ELanguage> GetAvailableLanguages()
    {
        return availableLanguages;
    }

    public string GetCurrentLanguageDisplayString()
    {
        // The current language comes from GameSettingsController, not from availableLanguages, so
        // the result is not checked against that list.
        return Loca.GetLanguageString(GameSettingsController.Instance.CurrentLanguage);
    }

    public ELanguage GetDefaultLanguage()
    {
        ELanguage systemLan;
        // All three Chinese system languages collapse to the single Chinese value, and any system
        // language without a case, such as Dutch, becomes English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian:
                systemLan = ELanguage.Russian;
                break;
            case SystemLanguage.French:
                systemLan = ELanguage.French;
                break;
            case SystemLanguage.Italian:
                systemLan = ELanguage.Italian;
                break;
            case SystemLanguage.Japanese:
                systemLan = ELanguage.Japanese;
                break;
            case SystemLanguage.Korean:
                systemLan = ELanguage.Korean;
                break;
            case SystemLanguage.German:
                systemLan = ELanguage.German;
                break;
            case SystemLanguage.Portuguese:
                systemLan = ELanguage.Portuguese;
                break;
            case SystemLanguage.Spanish:
                systemLan = ELanguage.Spanish;
                break;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                systemLan = ELanguage.Chinese;
                break;
            default:
                systemLan = ELanguage.English;
                break;
        }
        // Example: a Korean system whose availableLanguages list lacks Korean gets English here,
        // and an empty list always yields English.
        if (availableLanguages.Contains(systemLan))
        {
            return systemLan;
        }

        return ELanguage.English;
    }



    [Serializable]
    public class LocalisationDataEntry
    {
        public int ID;
        public bool StillExists;
        public string LocationKey;
        public string ScriptSource;

        public string StringContent;

        public string StringContentEnglish;
        public string StringContentFrench;
        public string StringContentGerman;
        public string StringContentSpanish;
        public string StringContentSimplifiedChinese;
        public string StringContentJapanese;
        public string StringContentRussian;
        public string StringContentItalian;
        public string StringContentPortuguese;
        public string StringContentKorean;
        public string Speaker;
        /// <summary>
        /// Only the per-language fields are reset; StringContent, Speaker, ID, StillExists,
        /// LocationKey and ScriptSource keep their values.
        /// </summary>
        public void ClearTranslations()
        {
            StringContentEnglish = "";
            StringContentFrench = "";
            StringContentGerman = "";
            StringContentSpanish = "";
            StringContentSimplifiedChinese = "";
            StringContentJapanese = "";
            StringContentRussian = "";
            StringContentItalian = "";
            StringContentPortuguese = "";
            StringContentKorean = "";
        }

        public string GetLocalizedString(ELanguage language)
        {
            // Chinese reads the simplified Chinese field, while English and any language without
            // its own case fall through to the English field, which is empty after
            // ClearTranslations.
            switch (language)
            {
                case ELanguage.German: return StringContentGerman;
                case ELanguage.French: return StringContentFrench;
                case ELanguage.Spanish: return StringContentSpanish;
                case ELanguage.Italian: return StringContentItalian;
                case ELanguage.Russian: return StringContentRussian;
                case ELanguage.Portuguese: return StringContentPortuguese;
                case ELanguage.Chinese: return StringContentSimplifiedChinese;
                case ELanguage.Japanese: return StringContentJapanese;
                case ELanguage.Korean: return StringContentKorean;
                default: return StringContentEnglish;
            }
        }
    }
}
