/*
 * Holds the data for a meta upgrade menu (a title, a currency, a sprite and pages of upgrades) and
 * hands itself to the UI when dialogue opens that menu.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class MetaUpgradeDialogueEventManager : DialogueEventManager
{
    [Header("Settings")]
    [Localisation]
    public string MetaUpgradeTitle;
    public ECollectibleLoot MetaUpgradeCurrency;
    [Header("References - Assets")]
    public Sprite UiSprite;

    public List<MetaUpgradePageData> AvailableUpgrades;

    /// <summary>
    /// One page of upgrades; CustomHeader is only drawn in the inspector when UseCustomHeader is
    /// set.
    /// </summary>
    [System.Serializable]
    public class MetaUpgradePageData
    {
        public bool UseCustomHeader;
        [DrawIf("UseCustomHeader", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public string CustomHeader;
        public List<MetaUpgrade> AvailableUpgrades;
    }

    public override void AssignDialogueVariables()
    {
    }

    #region Methods - Interaction

    public void OpenMetaUpgradeMenu()
    {
        // Drops this manager's game state layer before the menu takes over, with the exploration
        // HUD hidden.
        GameStateManager.Instance.RemoveStateLayer(this);
        UIController.Instance.SetExplorationHUDVisibility(false, false, false);
        UIController.Instance.SetMetaUpgradeMenuVisibility(true, this);
    }

    #endregion
}
