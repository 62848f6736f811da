using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The parts of the UI prefabs that are more than a blank part: list sizes, parts that sit together on one object,
    /// objects that start hidden. <see cref="ConfigureParts"/> runs before <see cref="UiPrefabBuilder"/> builds the UI.
    /// </summary>
    public static class UiContent
    {
        /// <summary>Monsters on the player's team (three slots in the HUDs and menus).</summary>
        public const int TeamSlots = 3;

        public static void ConfigureParts()
        {
            // Displays that are selectable entries of a menu list carry their MenuListItem
            UiPrefabBuilder.Companions[typeof(ExplorationMonsterOverview)] = new Type[] { typeof(MenuListItem) };
            UiPrefabBuilder.Companions[typeof(SkillTooltip)] = new Type[] { typeof(MenuListItem) };
            // The combat menu hands the chosen action to the target selector on its object
            UiPrefabBuilder.Companions[typeof(CombatMenu)] = new Type[] { typeof(TargetSelector) };
            // Sprite animations play on the sprite renderer of their object
            UiPrefabBuilder.Companions[typeof(SpriteAnim)] = new Type[] { typeof(SpriteRenderer) };

            UiPrefabBuilder.ListSizes["CombatUIController.PlayerMonsterHUDs"] = TeamSlots;
            UiPrefabBuilder.ListSizes["CombatMenuItem.AetherCostIcons"] = 4;
            UiPrefabBuilder.ListSizes["ExplorationHUD.MonsterDisplays"] = TeamSlots;
            UiPrefabBuilder.ListSizes["PauseMenu.MonsterOverviews"] = TeamSlots;
            UiPrefabBuilder.ListSizes["PostCombatMenu.PostCombatMonsterInfos"] = TeamSlots;
            UiPrefabBuilder.ListSizes["MonsterSelectMenu.MonsterGOs"] = TeamSlots;
            UiPrefabBuilder.GameObjectListParts["MonsterSelectMenu.MonsterGOs"] = new Type[] { typeof(MenuListItem), typeof(MonsterDisplay) };
            UiPrefabBuilder.ListSizes["SkillSelectMenu.SkillTooltips"] = 3;
            UiPrefabBuilder.ListSizes["SkillReplaceMenu.SkillTooltips"] = 4;
            UiPrefabBuilder.ListSizes["InventoryMenu.ArtifactItems"] = 8;
            UiPrefabBuilder.ListSizes["InventoryMenu.OtherItems"] = 15;
            UiPrefabBuilder.ListSizes["SettingsMenu.Pages"] = 5;
            UiPrefabBuilder.ListSizes["MonsterShrineMenuMonsterSelection.EntryPositions"] = 5;
            UiPrefabBuilder.ListSizes["MonsterMementoPopup.Types"] = 2;
            UiPrefabBuilder.ListSizes["MonsterMementoPopup.Elements"] = 2;
            UiPrefabBuilder.ListSizes["WorthinessRunDataDisplay.CategoryDisplays"] = 4;
            UiPrefabBuilder.ListSizes["WorthinessRunDataDisplay.RowSelectionIndicators"] = TeamSlots;
        }

        /// <summary>Objects that the scene holds hidden until their menu or HUD shows them.</summary>
        public static void SetInitialState(UIController controller)
        {
            // The combat menu's entries show the action's aether cost
            controller.CombatUI.Menu.MenuList.MenuItemPrefab = UiPrefabBuilder
                .PrefabObject("CombatMenuItem", new Type[] { typeof(MenuListItem), typeof(CombatMenuItem) }).GetComponent<MenuListItem>();

            controller.CombatUI.gameObject.SetActive(false);
        }
    }
}
