using System;
using System.Collections.Generic;
using System.Linq;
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

            // Parts that a display finds on or under the object of one of its fields
            UiPrefabBuilder.FieldParts["MonsterShrineMenuEntry.MonsterRenderer"] = new Type[] { typeof(ShiftedMonsterDisplay) };
            UiPrefabBuilder.FieldParts["ExplorationMapUIMenu.PlayerIcon"] = new Type[] { typeof(SpriteRenderer) };
            UiPrefabBuilder.FieldParts["MonsterTriggerView.WhiteCircle"] = new Type[] { typeof(SpriteRenderer) };
            UiPrefabBuilder.FieldParts["MonsterTriggerView.FullCircle"] = new Type[] { typeof(SpriteRenderer) };
            UiPrefabBuilder.FieldParts["BiomeHistoryZonesDisplay.DefeatOverlay"] = new Type[] { typeof(SpriteRenderer), typeof(SpriteAnim) };
            UiPrefabBuilder.FieldParts["BiomeHistoryZonesDisplay.ChampionIcon"] = new Type[] { typeof(SpriteRenderer), typeof(SpriteAnim) };
            foreach (string element in new[] { "Earth", "Fire", "Water", "Wind", "Wild" })
                UiPrefabBuilder.FieldParts["AetherHUD." + element + "PurgeBall"] = new Type[] { typeof(SpriteRenderer), typeof(PositionTween) };
            UiPrefabBuilder.FieldParts["LevelUpUI.LevelUpTextBottom"] = new Type[] { typeof(MenuListItem) }; // the post-combat list's "choose a skill" entry per monster
            UiPrefabBuilder.FieldChildren["ExplorationMonsterOverviewActionsDisplay.IconContainer"] = (typeof(ExplorationMonsterOverviewActionIcon), 6);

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
            UiPrefabBuilder.ListSizes["WorthinessRunCategoryDisplay.MonsterDisplays"] = TeamSlots + 1; // a row per team monster, then the dots of more
            UiPrefabBuilder.ListSizes["EndOfRunOtherStatsDisplay.Dividers"] = 6;
        }

        /// <summary>The keywords that texts mark with {Name} and that keyword tooltips explain.</summary>
        public static List<Keyword> Keywords()
        {
            List<Keyword> keywords = new List<Keyword>();
            void Add(string name, string description, Color color)
            {
                Keyword keyword = ScriptableObject.CreateInstance<Keyword>();
                keyword.name = name;
                keyword.Name = name;
                keyword.Identifier = new List<string> { name };
                keyword.Description = description;
                keyword.Color = color;
                keywords.Add(keyword);
            }
            Add("Power", "Deals 2 more damage per stack.", new Color(1f, 0.6f, 0.2f));
            Add("Barrier", "Takes 2 less damage per stack.", new Color(0.4f, 0.7f, 1f));
            Add("Regeneration", "Heals 2 more per stack.", new Color(0.4f, 1f, 0.4f));
            Add("Weakness", "Deals 2 less damage per stack.", new Color(0.7f, 0.4f, 1f));
            Add("Frail", "Takes 2 more damage per stack.", new Color(0.9f, 0.4f, 0.4f));
            Add("Shield", "Takes damage before health does; lost at the start of its owner's turn.", new Color(0.8f, 0.8f, 0.8f));
            keywords[keywords.Count - 1].Identifier.Add("Shields");
            Add("Poise", "Breaking an enemy's poise staggers it: it loses its next action.", Color.white);
            Add("Aether", "Actions cost aether of their elements; aether is generated each round.", new Color(0.6f, 0.9f, 1f));
            return keywords;
        }

        /// <summary>The dynamic tutorials that the game shows once, when their moment first comes.</summary>
        public static List<DynamicTutorialManager.DynamicTutorial> Tutorials()
        {
            List<DynamicTutorialManager.DynamicTutorial> tutorials = new List<DynamicTutorialManager.DynamicTutorial>();
            void Add(ETutorial type, params string[] texts)
            {
                DynamicTutorialManager.DynamicTutorial tutorial = new DynamicTutorialManager.DynamicTutorial();
                tutorial.TutorialType = type;
                tutorial.DynamicTutorialText = new List<string>(texts);
                tutorial.CanAppear = EShowDynamicTutorial.ExplorationOnly;
                tutorial.name = type.ToString();
                tutorials.Add(tutorial);
            }
            Add(ETutorial.AetherIntroductionFirstCombat,
                "Actions cost aether. Your team generates aether of its elements every round.",
                "Choose an action with Navigate and Confirm, then pick its target.");
            Add(ETutorial.WorthinessMenuIntroduction, "Monsters grow in worthiness by fighting well. Worthy monsters get stronger skills.");
            Add(ETutorial.MonsterShrineIntroduction, "At a monster shrine you can rebirth a monster from a memento to join your team.");
            Add(ETutorial.MonsterShrineIntroduction2, "Choose which monster to rebirth. It replaces a team member if your team is full.");
            Add(ETutorial.AetherSpringIntroduction, "An aether spring grants a boon of one element for the rest of the run.");
            Add(ETutorial.FirstTimeMonsterSpotsPlayer, "A monster has spotted you! Touching it starts a fight.");
            Add(ETutorial.FastTravelAndIndexTutorial, "The map shows the places you have found. Select one to fast travel there; the index lists what each icon means.");
            Add(ETutorial.CritIntroduction, "A critical hit! It deals more damage than a normal hit.");
            Add(ETutorial.PlayerEquipmentIntroduction, "Your items are actions too: the Aethermancer uses them in combat beside the team's actions.");
            Add(ETutorial.FirstOutOfTutorialCombatMessage, "Defeat every enemy monster to win the fight.");
            Add(ETutorial.AetherGenerationIntroduction, "Each monster generates aether of its elements at the start of a round.");
            Add(ETutorial.PoiseResetTutorial, "This enemy is about to reset its poise. Break it before it does!");
            Add(ETutorial.CaptureTutorialSecondFight, "Break an enemy's poise, then capture it with a blank memento to gain its memento.");
            Add(ETutorial.MonsterLossRebirthSuggestionShrineAvailable, "A monster of your team has fallen. The monster shrine of this zone can rebirth a new one.");
            Add(ETutorial.MonsterLossRebirthSuggestionShrineUnavailable, "A monster of your team has fallen. Find a monster shrine to rebirth a new one.");
            return tutorials;
        }

        private static void Banner(GameObject banner, string text)
        {
            TMPro.TextMeshPro label = GameScenes.Add<TMPro.TextMeshPro>(GameScenes.Child(banner, "Text"));
            label.text = text;
            banner.SetActive(false);
        }

        /// <summary>A biome's row of zone icons in the run summary (a prefab per zone count): the icons and the defeat overlay appear
        /// as the summary plays, the champion's icon covers the last zone until it fades out. Blank art, one fallback background and icon.</summary>
        private static BiomeHistoryZonesDisplay ZonesDisplay(int zoneCount)
        {
            using (EngineHost.BuildingPrefabs())
            {
                BiomeHistoryZonesDisplay display = new GameObject("BiomeHistoryZonesDisplay" + zoneCount).AddComponent<BiomeHistoryZonesDisplay>();
                display.ZoneIcons = new SpriteRenderer[zoneCount];
                for (int i = 0; i < zoneCount; i++)
                {
                    display.ZoneIcons[i] = GameScenes.Add<SpriteRenderer>(GameScenes.Child(display.gameObject, "ZoneIcon" + i));
                    display.ZoneIcons[i].transform.localPosition = new Vector3(16f * i, 0f, 0f);
                    display.ZoneIcons[i].gameObject.SetActive(false);
                }
                display.ChampionNodeIndex = zoneCount - 1;
                display.BiomeBackgroundOptions = new BiomeHistoryZonesDisplay.BiomeBackground[0];
                display.FallbackBackground = new BiomeHistoryZonesDisplay.BiomeBackground { Background = UiPrefabBuilder.BlankSprite };
                display.ZoneIconOptions = new BiomeHistoryZonesDisplay.ZoneIcon[0];
                display.FallbackZoneIcon = new BiomeHistoryZonesDisplay.ZoneIcon { Icon = UiPrefabBuilder.BlankSprite };
                display.DeityIcons = new[] { UiPrefabBuilder.BlankSprite };
                display.ChampionFadeout = new AnimationClip { name = "ChampionFadeout", length = 0.5f };
                display.DefeatOverlayAppearance = new AnimationClip { name = "DefeatOverlayAppearance", length = 0.5f };
                UiPrefabBuilder.Fill(display);
                display.ChampionIcon.transform.localPosition = display.ZoneIcons[zoneCount - 1].transform.localPosition;
                display.DefeatOverlay.gameObject.SetActive(false);
                return display;
            }
        }

        /// <summary>The UI art on the Prefabs component (worthiness badges and borders, the keyboard key), blank placeholders.</summary>
        public static void ConfigurePrefabArt(Prefabs prefabs)
        {
            if (prefabs.WorthinessBadges == null || prefabs.WorthinessBadges.Count == 0)
            {
                prefabs.WorthinessBadges = new List<Prefabs.WorthinessBadgeInfo>();
                foreach (WorthinessType type in Enum.GetValues(typeof(WorthinessType)))
                    prefabs.WorthinessBadges.Add(new Prefabs.WorthinessBadgeInfo { WorthinessType = type, WorthinessSprite = UiPrefabBuilder.BlankSprite });
            }
            if (prefabs.WorthinessBorders == null || prefabs.WorthinessBorders.Count == 0)
                prefabs.WorthinessBorders = new List<Sprite> { UiPrefabBuilder.BlankSprite, UiPrefabBuilder.BlankSprite, UiPrefabBuilder.BlankSprite, UiPrefabBuilder.BlankSprite };
            if (prefabs.KeyboardButton == null)
                prefabs.KeyboardButton = UiPrefabBuilder.BlankSprite;
        }

        /// <summary>Objects that the scene holds hidden until their menu or HUD shows them.</summary>
        public static void SetInitialState(UIController controller)
        {
            // The end-of-run banners carry their words
            Banner(controller.EndOfRunMenu.VictoryBanner, "Victory");
            Banner(controller.EndOfRunMenu.DefeatBanner, "Defeat");

            // The run summary's biome history: a zones display for each zone count a biome can have (the content's biomes have
            // two zones, ExploreBiome; the tutorial's entry four, LevelGenerator.SaveData) and an icon for each biome
            BiomeHistoryEntryDisplay biomeEntry = controller.EndOfRunMenu.BiomeHistory.BiomeHistoryEntryPrefab;
            biomeEntry.ZonesDisplayPrefabs = new[] { 2, 4 }
                .Select(count => new BiomeHistoryEntryDisplay.ZonesDisplayPrefab { ZoneCount = count, Prefab = ZonesDisplay(count) }).ToArray();
            biomeEntry.BiomeIconOptions = new[] { EArea.Tutorial, EArea.PilgrimagePath, EArea.ForbiddenFortress }
                .Select(area => new BiomeHistoryEntryDisplay.BiomeIconData { Biome = area, DisplayIcon = true, Icon = UiPrefabBuilder.BlankSprite, Background = UiPrefabBuilder.BlankSprite }).ToArray();

            // The combat menu's entries show the action's aether cost
            controller.CombatUI.Menu.MenuList.MenuItemPrefab = UiPrefabBuilder
                .PrefabObject("CombatMenuItem", new Type[] { typeof(MenuListItem), typeof(CombatMenuItem) }).GetComponent<MenuListItem>();

            // The popup's button label is a static text of its prefab: shown in the current language (Confirm/Cancel are handed over unlocalised)
            using (EngineHost.BuildingPrefabs())
                controller.PopupController.PopUpButtonMenuItem.GetComponent<MenuListItemWithAnimator>().Text.gameObject.AddComponent<LocalizedText>();

            // A level-up says what the monster learns (the post-combat list entry opens the skill choice)
            foreach (PostCombatMonsterInfo info in controller.PostCombatMenu.PostCombatMonsterInfos)
            {
                info.LevelUpUI.TextWhenGettingAction = "New Action";
                info.LevelUpUI.TextWhenGettingTrait = "New Trait";
                info.LevelUpUI.LevelUpTextBottom.text = "Level Up!";
            }

            // The loot counter's text sits in its box, which the HUD shows only for a follower that reveals the map
            ExplorationHUD hud = controller.ExplorationHUD;
            hud.LootCollectionText.transform.SetParent(hud.LootCollectionInfo.transform, false);
            // The player's button prompt (Interact, void blitz) belongs to the exploration HUD: hidden with it in fights, dialogues and the main menu
            controller.PlayerButtonPrompt.transform.SetParent(hud.HUDRoot.transform, false);

            // The Aethermancer takes no damage: its HUD has a portrait and buffs but no health bar (PlayerMonsterHUD checks HealthBar != null)
            PlayerMonsterHUD aethermancer = controller.CombatUI.AethermancerMonsterHUD;
            UnityEngine.Object.Destroy(aethermancer.HealthBar.gameObject);
            aethermancer.HealthBar = null;

            controller.CombatUI.gameObject.SetActive(false);
        }
    }
}
