/*
 * Builds the developer tools' UI in code: the cheat menu with its combat recording sub-menus, the
 * bug report form, and the FPS and version overlay. CreateCheatMenu builds the menu through
 * UiPrefabBuilder and hands it two prefabs made on first use and then reused. It then wires each
 * recording sub-menu by clearing its menu list and refilling it, in display order, with the items
 * the menu already holds. The bug report form and the overlay are put together from named child
 * objects with GameScenes.Child and GameScenes.Add.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The developer tools' UI as their prefabs hold it: the cheat menu with its sub-menus and the in-game bug report form
    /// (both held by UIController), and the FPS counter and version display.
    /// </summary>
    public static class ToolsContent
    {
        /// <summary>The cheat menu and its sub-menus, on a new child of the parent (UIController.Cheats).</summary>
        public static CheatMenu CreateCheatMenu(GameObject parent)
        {
            // The wiring below reads the sub-menus and lists from this menu's fields, so they must
            // already be set when Build returns.
            CheatMenu cheats = UiPrefabBuilder.Build<CheatMenu>(parent, "Cheats");

            // The monster entries of the monster selection are monster displays
            cheats.MonsterMenuItem = MonsterMenuItemPrefab();
            // The stat changes of "Change Stat(s) for …" are held by a buff on each monster
            cheats.ValueMenu.StatChangerBuff = StatChangerBuffPrefab();

            // These four lists take up to 60 entries per column and start inactive.
            foreach (MenuList list in new[] { cheats.MenuList, cheats.MonsterSelectMenu, cheats.ExplorationRecordingToolsMenu, cheats.MonsterGroupMenu })
            {
                list.MaxItemsPerColumn = 60;
                list.gameObject.SetActive(false);
            }

            WireRecordingAetherMenu(cheats.RecordingAetherMenu);
            WireRecordingTeamsMenu(cheats.RecordingTeamsMenu);
            WireTurnOrderMenu(cheats.AdjustTurnOrderMenu);
            return cheats;
        }

        /// <summary>The recorder's aether menu: a slider per element and side (0-10), each setting its amount.</summary>
        private static void WireRecordingAetherMenu(CombatRecordingAetherMenu menu)
        {
            // Each tuple pairs a slider with its label and the menu setter that receives the
            // slider's float value through OnValueChanged.
            var sliders = new (MenuListItemSlider slider, string label, UnityEngine.Events.UnityAction<float> set)[]
            {
                (menu.PlayerFireSlider, "Player Fire", menu.SetPlayerFireAether),
                (menu.PlayerEarthSlider, "Player Earth", menu.SetPlayerEarthAether),
                (menu.PlayerWaterSlider, "Player Water", menu.SetPlayerWaterAether),
                (menu.PlayerWindSlider, "Player Wind", menu.SetPlayerWindAether),
                (menu.PlayerWildSlider, "Player Wild", menu.SetPlayerWildAether),
                (menu.EnemyFireSlider, "Enemy Fire", menu.SetEnemyFireAether),
                (menu.EnemyEarthSlider, "Enemy Earth", menu.SetEnemyEarthAether),
                (menu.EnemyWaterSlider, "Enemy Water", menu.SetEnemyWaterAether),
                (menu.EnemyWindSlider, "Enemy Wind", menu.SetEnemyWindAether),
                (menu.EnemyWildSlider, "Enemy Wild", menu.SetEnemyWildAether),
            };
            // Clearing first leaves the list holding only these ten sliders, in array order: the
            // five player elements at indices 0-4, then the five enemy elements at 5-9.
            menu.MenuList.List.Clear();
            foreach (var entry in sliders)
            {
                // Range 0 to 10 in steps of 1, shown as a plain number rather than a percent.
                Slider(entry.slider, entry.label, 10f);
                entry.slider.OnValueChanged.AddListener(entry.set);
                // Passing false keeps the slider's local position and scale instead of preserving
                // its world placement under the new parent.
                entry.slider.transform.SetParent(menu.MenuList.transform, false);
                menu.MenuList.List.Add(entry.slider);
            }
            // Five per column across two columns gives exactly ten places, one for each slider.
            menu.MenuList.MaxItemsPerColumn = 5;
            menu.MenuList.ColumnCount = 2;
        }

        /// <summary>The recorder's team menu: six slots (player top/center/bottom, then enemies), each opening the monster menu.</summary>
        private static void WireRecordingTeamsMenu(CombatRecordingMonsterTeamsMenu menu)
        {
            // The array order fixes the index that each slot passes to OpenMonsterSelection: 0-2
            // are player top, center and bottom, and 3-5 are the enemies.
            MenuListItem[] slots = { menu.PlayerMonsterTopItem, menu.PlayerMonsterCenterItem, menu.PlayerMonsterBottomItem, menu.EnemyMonsterTopItem, menu.EnemyMonsterCenterItem, menu.EnemyMonsterBottomItem };
            menu.MenuList.List.Clear();
            for (int i = 0; i < slots.Length; i++)
            {
                // A copy per iteration is needed because the lambda captures the variable.
                // Capturing i would give every slot the loop's final value, 6.
                int index = i;
                MonsterDisplay display = MonsterSlot(slots[i], menu.MenuList);
                slots[i].OnItemSelected.AddListener(_ => menu.OpenMonsterSelection(index));
                menu.MenuList.List.Add(slots[i]);
            }

            CombatRecordingMonsterMenu monsterMenu = menu.MonsterMenu;
            // Sets the monster menu's back reference to this teams menu.
            monsterMenu.TeamsMenu = menu;
            monsterMenu.MenuList.List.Clear();
            MonsterSlot(monsterMenu.MonsterSelectionItem, monsterMenu.MenuList);
            monsterMenu.MonsterSelectionItem.OnItemSelected.AddListener(_ => monsterMenu.ShowMonsterSelection());
            monsterMenu.MenuList.List.Add(monsterMenu.MonsterSelectionItem);
            // All four sliders first get the range 0-200 from the loop below.
            var sliders = new (MenuListItemSlider slider, string label, UnityEngine.Events.UnityAction<float> set)[]
            {
                (monsterMenu.MaxHealthSlider, "Max HP", monsterMenu.OnMaxHealthChanged),
                (monsterMenu.CurrentHealthSlider, "HP", monsterMenu.OnCurrentHealthChanged),
                (monsterMenu.MaxPoiseSlider, "Max Poise", monsterMenu.OnMaxPoiseChanged),
                (monsterMenu.RemainingPoiseSlider, "Poise", monsterMenu.OnRemainingPoiseChanged),
            };
            foreach (var entry in sliders)
            {
                Slider(entry.slider, entry.label, 200f);
                entry.slider.OnValueChanged.AddListener(entry.set);
                entry.slider.transform.SetParent(monsterMenu.MenuList.transform, false);
                monsterMenu.MenuList.List.Add(entry.slider);
            }
            // These lines lower only the poise sliders to a maximum of 10. They must run after the
            // loop, which sets every maximum to 200.
            monsterMenu.MaxPoiseSlider.MaxValue = 10f;
            monsterMenu.RemainingPoiseSlider.MaxValue = 10f;
            monsterMenu.AddActionItem.Text.text = "Add Action";
            monsterMenu.AddActionItem.OnItemSelected.AddListener(_ => monsterMenu.StartActionSelection());
            monsterMenu.AddTraitItem.Text.text = "Add Trait";
            monsterMenu.AddTraitItem.OnItemSelected.AddListener(_ => monsterMenu.StartTraitSelection());
            // The action and trait entries come after the sliders in list order.
            foreach (MenuListItem item in new[] { monsterMenu.AddActionItem, monsterMenu.AddTraitItem })
            {
                item.transform.SetParent(monsterMenu.MenuList.transform, false);
                monsterMenu.MenuList.List.Add(item);
            }
            // The containers are moved under the list's transform but are not added to its List.
            monsterMenu.ActionContainer.SetParent(monsterMenu.MenuList.transform, false);
            monsterMenu.TraitContainer.SetParent(monsterMenu.MenuList.transform, false);
            // This is the same cached object that the cheat menu receives as MonsterMenuItem.
            monsterMenu.MonsterItemPrefab = MonsterMenuItemPrefab().GetComponent<MenuListItem>();
            foreach (MenuList list in new[] { monsterMenu.MonsterList, monsterMenu.TypeList, monsterMenu.ActionList, monsterMenu.TraitList })
            {
                list.MaxItemsPerColumn = 60;
                list.gameObject.SetActive(false);
            }
        }

        /// <summary>The recorder's turn order menu: who starts, then the player's and the enemies' three slots.</summary>
        private static void WireTurnOrderMenu(CombatRecordingTurnOrderMenu menu)
        {
            // The resulting order is the starting-team toggle at index 0, the player items at 1-3,
            // then the enemy items at 4-6.
            menu.MenuList.List.Clear();
            menu.StartingTeamToggleItem.transform.SetParent(menu.MenuList.transform, false);
            menu.MenuList.List.Add(menu.StartingTeamToggleItem);
            menu.PlayerMonsterItems = new TurnOrderListItem[3];
            menu.EnemyMonsterItems = new TurnOrderListItem[3];
            for (int i = 0; i < 3; i++)
            {
                // Each item is built as a child of the list's object and named "Player 0" through
                // "Player 2". The enemy items follow the same pattern.
                menu.PlayerMonsterItems[i] = UiPrefabBuilder.Build<TurnOrderListItem>(menu.MenuList.gameObject, "Player " + i);
                menu.MenuList.List.Add(menu.PlayerMonsterItems[i]);
            }
            for (int i = 0; i < 3; i++)
            {
                menu.EnemyMonsterItems[i] = UiPrefabBuilder.Build<TurnOrderListItem>(menu.MenuList.gameObject, "Enemy " + i);
                menu.MenuList.List.Add(menu.EnemyMonsterItems[i]);
            }
        }

        /// <summary>
        /// Shared slider setup: the minimum is 0, the step is 1, no percent is shown, and only the
        /// label and maximum vary.
        /// </summary>
        private static void Slider(MenuListItemSlider slider, string label, float max)
        {
            slider.Text.text = label;
            slider.MinValue = 0f;
            slider.MaxValue = max;
            slider.Increment = 1f;
            slider.ShowPercent = false;
        }

        /// <summary>A menu entry that displays a monster (its name is the entry's text).</summary>
        private static MonsterDisplay MonsterSlot(MenuListItem item, MenuList list)
        {
            // Reuses a MonsterDisplay already on the item and adds one only if GetComponent
            // returns none.
            MonsterDisplay display = item.GetComponent<MonsterDisplay>() ?? GameScenes.Add<MonsterDisplay>(item.gameObject);
            UiPrefabBuilder.Fill(display);
            // The entry's text becomes the display's name label, so the entry shows the monster's
            // name.
            item.Text = display.MonsterName;
            item.transform.SetParent(list.transform, false);
            return display;
        }

        /// <summary>The bug report form, on a new child of the parent (UIController.BugReportMenu).</summary>
        public static IngameBugReportMenu CreateBugReportMenu(GameObject parent)
        {
            // The form hangs from a new "BugReportMenu" child of the parent, and its visible parts
            // sit under the "UIParent" child.
            GameObject root = GameScenes.Child(parent, "BugReportMenu");
            IngameBugReportMenu menu = GameScenes.Add<IngameBugReportMenu>(root);
            menu.UIParent = GameScenes.Child(root, "UIParent");
            GameObject ui = menu.UIParent;

            menu.NameInput = InputField(ui, "NameInput");
            menu.TitleInput = InputField(ui, "TitleInput");
            menu.DescriptionInput = InputField(ui, "DescriptionInput");
            // The event system for the text fields is added disabled.
            menu.InputEventSystem = GameScenes.Add<UnityEngine.EventSystems.EventSystem>(GameScenes.Child(ui, "EventSystem"));
            menu.InputEventSystem.enabled = false;

            // Each option is built as a child of the list's object, with its label as both name
            // and text.
            menu.MenuList = UiPrefabBuilder.Build<MenuList>(ui, "MenuList");
            menu.NameInputField = Item(menu.MenuList.gameObject, "Name");
            menu.TitleInputField = Item(menu.MenuList.gameObject, "Title");
            menu.CombatOption = Item(menu.MenuList.gameObject, "Combat");
            menu.OverworldOption = Item(menu.MenuList.gameObject, "Overworld");
            menu.FeedbackOption = Item(menu.MenuList.gameObject, "UI");
            menu.OtherOption = Item(menu.MenuList.gameObject, "Other");
            menu.DescriptionInputField = Item(menu.MenuList.gameObject, "Description");
            menu.SendButton = Item(menu.MenuList.gameObject, "Send Report");
            menu.ShowPolicyButton = Item(menu.MenuList.gameObject, "Privacy Policy");
            // The input proxy sits on the root rather than in the menu list. Its text is empty and
            // it carries the form's help line.
            menu.InputProxy = Item(root, "InputProxy");
            menu.InputProxy.Text.text = string.Empty;
            menu.InputProxy.ItemDescription = "Report a bug: fill in the fields, then send.";
            menu.InputReminder = UiPrefabBuilder.Build<MenuInputReminder>(ui, "InputReminder");

            // The selection indicator starts with the blank placeholder sprite.
            menu.SelectedIndicator = GameScenes.Add<SpriteRenderer>(GameScenes.Child(ui, "SelectedIndicator"));
            menu.SelectedIndicator.sprite = UiPrefabBuilder.BlankSprite;
            // Both labels are plain TextMeshPro objects holding fixed text.
            menu.SendIssueGO = Label(ui, "SendIssue", "The report could not be sent.");
            menu.PrivacyPolicyText = Label(ui, "PrivacyPolicy", "Privacy policy: the report holds your name, the text you typed, a screenshot and your save files.");
            return menu;
        }

        /// <summary>The FPS counter and the build version display (ControllerScene, shown over every scene).</summary>
        public static void CreateDebugOverlay(GameObject parent)
        {
            // The overlay is a child of the given parent, holding the FPS counter and the version
            // display.
            GameObject overlay = GameScenes.Child(parent, "DebugOverlay");

            GameObject fps = GameScenes.Child(overlay, "FPSCounter");
            UnityEngine.UI.Text fpsText = GameScenes.Add<UnityEngine.UI.Text>(GameScenes.Child(fps, "Text"));
            FPSCounter counter = GameScenes.Add<FPSCounter>(fps);
            // Serialized.Set assigns the counter's fields by name: the Text on the "Text" child,
            // and rolling-average mode switched on.
            Serialized.Set(counter, "fpsCounter", fpsText);
            Serialized.Set(counter, "useRollingAverage", true);

            GameObject version = GameScenes.Child(overlay, "VersionDisplay");
            // The TextMeshPro component is added before VersionDisplay, on the same object.
            GameScenes.Add<TextMeshPro>(version);
            GameScenes.Add<VersionDisplay>(version);
        }

        private static GameObject statChangerBuffPrefab;

        /// <summary>The cheat value menu's buff: a hidden buff whose PassiveStatChanger holds the stats changed by the cheat.</summary>
        public static GameObject StatChangerBuffPrefab()
        {
            // Unity's != null is false for a destroyed object as well as for a missing one, so the
            // prefab is rebuilt after it has been destroyed.
            if (statChangerBuffPrefab != null)
                return statChangerBuffPrefab;
            GameObject go = EngineHost.CreatePrefab("CheatStatChanger");
            Buff buff = GameScenes.Add<Buff>(go);
            buff.ID = 3990;
            buff.Name = "Cheat Stats";
            buff.BuffType = EBuffType.Buff;
            buff.MaxStacks = 1;
            buff.Icon = UiPrefabBuilder.BlankSprite;
            buff.MonsterHUDIcon = UiPrefabBuilder.BlankSprite;
            buff.MonsterHUDIconSmall = UiPrefabBuilder.BlankSprite;
            GameScenes.Add<PassiveStatChanger>(go).AuraType = EAuraType.Self; // on its own monster only
            return statChangerBuffPrefab = go;
        }

        private static GameObject monsterMenuItemPrefab;

        /// <summary>An entry of the cheat menu's monster selection: a menu item that displays a monster.</summary>
        private static GameObject MonsterMenuItemPrefab()
        {
            // Cached like the buff prefab. The first call builds the item inside a BuildingPrefabs
            // scope.
            if (monsterMenuItemPrefab != null)
                return monsterMenuItemPrefab;
            using (EngineHost.BuildingPrefabs())
            {
                GameObject item = new GameObject("MonsterMenuItem");
                MenuListItem menuItem = GameScenes.Add<MenuListItem>(item);
                MonsterDisplay display = GameScenes.Add<MonsterDisplay>(item);
                UiPrefabBuilder.Fill(display);
                // The item's text is the display's name label, set before the menu item itself is
                // filled.
                menuItem.Text = display.MonsterName;
                UiPrefabBuilder.Fill(menuItem);
                monsterMenuItemPrefab = item;
            }
            return monsterMenuItemPrefab;
        }

        /// <summary>
        /// Builds a MenuListItem named after its label and shows that label. For example, "Send
        /// Report" becomes both the object's name and its text.
        /// </summary>
        private static MenuListItem Item(GameObject parent, string label)
        {
            MenuListItem item = UiPrefabBuilder.Build<MenuListItem>(parent, label);
            item.Text.text = label;
            return item;
        }

        /// <summary>
        /// The input field sits on a child with the given name, and its text component on that
        /// child's "Text" child.
        /// </summary>
        private static TMP_InputField InputField(GameObject parent, string name)
        {
            GameObject go = GameScenes.Child(parent, name);
            TMP_InputField field = GameScenes.Add<TMP_InputField>(go);
            field.textComponent = GameScenes.Add<TextMeshPro>(GameScenes.Child(go, "Text"));
            return field;
        }

        /// <summary>
        /// Creates a named child whose TextMeshPro shows the given fixed text and returns that
        /// child.
        /// </summary>
        private static GameObject Label(GameObject parent, string name, string text)
        {
            GameObject go = GameScenes.Child(parent, name);
            GameScenes.Add<TextMeshPro>(go).text = text;
            return go;
        }
    }
}
