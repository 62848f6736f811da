/*
 * Loads the player's settings from PlayerPrefsManager into read-only properties and writes each
 * change straight back, so the properties and the stored values stay in step without a separate
 * save. Initialize must run before the properties are read; until then they hold their type
 * defaults. Booleans are stored as 1 or 0 integers under fixed keys, and the language is stored as
 * its enum name. Language changes are also mirrored into the options data and the font mapper.
 */
using System;
using UnityEngine;

/// <summary>
/// Game settings the player chooses in the settings menu (language, tutorials, data tracking, accessibility). They are kept in the player prefs.
/// </summary>
public class GameSettingsController : MonoBehaviour
{
    /// <summary>
    /// These keys name the stored values. Changing one makes existing values unreachable, so that
    /// setting falls back to its default.
    /// </summary>
    private const string SKIP_TUTORIAL = "Skip_Tutorial";
    private const string DISABLE_DYNAMIC_TUTORIAL = "Disable_Dynamic_Tutorial";
    private const string CURRENT_LANGUAGE = "Current_Language";
    private const string ALLOW_DATA_TRACKING = "Allow_Data_Tracking";
    private const string DATA_TRACKING_DISCLAIMER_DISPLAYED = "Data_Tracking_Disclaimer_Displayed";
    private const string DEMO_DISCLAIMER_DISPLAYED = "Demo_Disclaimer_Displayed";
    private const string ACCESSIBILITY_REDUCE_ENEMY_LEVEL = "Accessibility_Reduce_Enemy_Level";
    private const string ACCESSIBILITY_DISABLE_RESET_ACTIONS = "Accessibility_Disable_Reset_Actions";
    private const string ACCESSIBILITY_REDUCE_CORRUPTION = "Accessibility_Reduce_Corruption";
    private const string ACCESSIBILITY_DISABLE_CORRUPTION = "Accessibility_Disable_Corruption";
    private const string ACCESSIBILITY_COLORBLIND_AETHER = "Accessibility_Colorblind_Aether";

    public static GameSettingsController Instance => GameController.Instance.GameSettingsController;

    [Header("Default Settings")]
    public bool DefaultSkipTutorial = false;
    public bool DefaultDisableDynamicTutorials = false;
    public bool DefaultAllowDataTracking = false;

    public ELanguage CurrentLanguage { get; private set; }
    public bool SkipTutorial { get; private set; }
    public bool DisableDynamicTutorials { get; private set; }
    public bool AllowDataTracking { get; private set; }
    public bool AccessibilityReduceEnemyLevel { get; private set; }
    public bool AccessibilityDisableResetActions { get; private set; }
    public bool AccessibilityReduceCorruption { get; private set; }
    public bool AccessibilityDisableCorruption { get; private set; }
    public bool AccessibilityColorblindAether { get; private set; }

    public void Initialize()
    {
        // The empty string, which is the fallback when nothing is stored, fails to parse, as does
        // an unknown name. In either case the localisation data's default language is used.
        // Enum.TryParse compares names case-sensitively here.
        string language = PlayerPrefsManager.GetString(CURRENT_LANGUAGE, string.Empty);
        if (!Enum.TryParse(language, out ELanguage currentLanguage))
        {
            currentLanguage = GameController.Instance.LocalisationData.GetDefaultLanguage();
        }
        CurrentLanguage = currentLanguage;

        SkipTutorial = GetBool(SKIP_TUTORIAL, DefaultSkipTutorial);
        DisableDynamicTutorials = GetBool(DISABLE_DYNAMIC_TUTORIAL, DefaultDisableDynamicTutorials);
        AllowDataTracking = GetBool(ALLOW_DATA_TRACKING, DefaultAllowDataTracking);
        // The accessibility options have no inspector default and start off.
        AccessibilityReduceEnemyLevel = GetBool(ACCESSIBILITY_REDUCE_ENEMY_LEVEL, false);
        AccessibilityDisableResetActions = GetBool(ACCESSIBILITY_DISABLE_RESET_ACTIONS, false);
        AccessibilityReduceCorruption = GetBool(ACCESSIBILITY_REDUCE_CORRUPTION, false);
        AccessibilityDisableCorruption = GetBool(ACCESSIBILITY_DISABLE_CORRUPTION, false);
        AccessibilityColorblindAether = GetBool(ACCESSIBILITY_COLORBLIND_AETHER, false);

        // Initialize only mirrors the language into the options data. Unlike SetLanguage, it does
        // not call the font mapper or write the preference.
        GameController.Instance.OptionsManager.OptionsData.Language = (int)CurrentLanguage;
    }

    public void SetLanguage(ELanguage language)
    {
        CurrentLanguage = language;
        GameController.Instance.OptionsManager.OptionsData.Language = (int)language;
        // Saved as the enum name, which Initialize parses back.
        PlayerPrefsManager.SetString(CURRENT_LANGUAGE, language.ToString());
        GameController.Instance.FontMapper.SetCurrentLanguage(language, true);
    }

    public void SetSkipTutorial(bool skipTutorial)
    {
        SkipTutorial = skipTutorial;
        SetBool(SKIP_TUTORIAL, skipTutorial);
    }

    public void SetDisableDynamicTutorials(bool disableDynamicTutorials)
    {
        DisableDynamicTutorials = disableDynamicTutorials;
        SetBool(DISABLE_DYNAMIC_TUTORIAL, disableDynamicTutorials);
    }

    public void SetAllowDataTracking(bool allowDataTracking)
    {
        AllowDataTracking = allowDataTracking;
        SetBool(ALLOW_DATA_TRACKING, allowDataTracking);

        // Without a DataTracker, the choice is only stored and kept in the property.
        if (DataTracker.Instance != null)
        {
            DataTracker.Instance.SetDataCollectionEnabled(allowDataTracking);
        }
    }

    public void SetDataTrackingDisclaimerDisplayed(bool displayed)
    {
        // The disclaimer flags are only written here; this class has no property for them and
        // never reads them.
        SetBool(DATA_TRACKING_DISCLAIMER_DISPLAYED, displayed);
    }

    public void SetDemoDisclaimerDisplayed(bool displayed)
    {
        SetBool(DEMO_DISCLAIMER_DISPLAYED, displayed);
    }

    public void SetAccessibilityReduceEnemyLevel(bool value)
    {
        AccessibilityReduceEnemyLevel = value;
        SetBool(ACCESSIBILITY_REDUCE_ENEMY_LEVEL, value);
    }

    public void SetAccessibilityDisableResetActions(bool value)
    {
        AccessibilityDisableResetActions = value;
        SetBool(ACCESSIBILITY_DISABLE_RESET_ACTIONS, value);
    }

    public void SetAccessibilityReduceCorruption(bool value)
    {
        AccessibilityReduceCorruption = value;
        SetBool(ACCESSIBILITY_REDUCE_CORRUPTION, value);
    }

    public void SetAccessibilityDisableCorruption(bool value)
    {
        AccessibilityDisableCorruption = value;
        SetBool(ACCESSIBILITY_DISABLE_CORRUPTION, value);
    }

    public void SetAccessibilityColorblindAether(bool value)
    {
        AccessibilityColorblindAether = value;
        SetBool(ACCESSIBILITY_COLORBLIND_AETHER, value);
    }

    private static bool GetBool(string key, bool defaultValue)
    {
        // Any positive stored integer reads as true; zero or a negative value reads as false.
        return PlayerPrefsManager.GetInt(key, defaultValue ? 1 : 0) > 0;
    }

    private static void SetBool(string key, bool value)
    {
        // Writes 1 or 0, the values GetBool expects.
        PlayerPrefsManager.SetInt(key, value ? 1 : 0);
    }
}
