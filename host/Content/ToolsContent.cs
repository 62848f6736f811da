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
            CheatMenu cheats = UiPrefabBuilder.Build<CheatMenu>(parent, "Cheats");

            // The monster entries of the monster selection are monster displays
            cheats.MonsterMenuItem = MonsterMenuItemPrefab();

            // Each sub-menu hides itself on start; its list is shown beside it, under the cheat menu, while it is open
            foreach (MonoBehaviour subMenu in cheats.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (subMenu == cheats || subMenu is MenuList || subMenu is MenuListItem || subMenu.transform.parent != cheats.transform)
                    continue;
                foreach (MenuList list in subMenu.GetComponentsInChildren<MenuList>(true))
                {
                    if (list.transform.parent == subMenu.transform)
                    {
                        list.transform.SetParent(cheats.transform, false);
                        list.gameObject.name = subMenu.GetType().Name + "." + list.gameObject.name;
                        list.gameObject.SetActive(false);
                    }
                }
            }
            foreach (MenuList list in new[] { cheats.MenuList, cheats.MonsterSelectMenu, cheats.ExplorationRecordingToolsMenu, cheats.MonsterGroupMenu })
            {
                list.MaxItemsPerColumn = 60;
                list.gameObject.SetActive(false);
            }
            return cheats;
        }

        /// <summary>The bug report form, on a new child of the parent (UIController.BugReportMenu).</summary>
        public static IngameBugReportMenu CreateBugReportMenu(GameObject parent)
        {
            GameObject root = GameScenes.Child(parent, "BugReportMenu");
            IngameBugReportMenu menu = GameScenes.Add<IngameBugReportMenu>(root);
            menu.UIParent = GameScenes.Child(root, "UIParent");
            GameObject ui = menu.UIParent;

            menu.NameInput = InputField(ui, "NameInput");
            menu.TitleInput = InputField(ui, "TitleInput");
            menu.DescriptionInput = InputField(ui, "DescriptionInput");
            menu.InputEventSystem = GameScenes.Add<UnityEngine.EventSystems.EventSystem>(GameScenes.Child(ui, "EventSystem"));
            menu.InputEventSystem.enabled = false;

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
            menu.InputProxy = Item(root, "InputProxy");
            menu.InputProxy.Text.text = string.Empty;
            menu.InputProxy.ItemDescription = "Report a bug: fill in the fields, then send.";
            menu.InputReminder = UiPrefabBuilder.Build<MenuInputReminder>(ui, "InputReminder");

            menu.SelectedIndicator = GameScenes.Add<SpriteRenderer>(GameScenes.Child(ui, "SelectedIndicator"));
            menu.SelectedIndicator.sprite = UiPrefabBuilder.BlankSprite;
            menu.SendIssueGO = Label(ui, "SendIssue", "The report could not be sent.");
            menu.PrivacyPolicyText = Label(ui, "PrivacyPolicy", "Privacy policy: the report holds your name, the text you typed, a screenshot and your save files.");
            return menu;
        }

        /// <summary>The FPS counter and the build version display (ControllerScene, shown over every scene).</summary>
        public static void CreateDebugOverlay(GameObject parent)
        {
            GameObject overlay = GameScenes.Child(parent, "DebugOverlay");

            GameObject fps = GameScenes.Child(overlay, "FPSCounter");
            UnityEngine.UI.Text fpsText = GameScenes.Add<UnityEngine.UI.Text>(GameScenes.Child(fps, "Text"));
            FPSCounter counter = GameScenes.Add<FPSCounter>(fps);
            Serialized.Set(counter, "fpsCounter", fpsText);
            Serialized.Set(counter, "useRollingAverage", true);

            GameObject version = GameScenes.Child(overlay, "VersionDisplay");
            GameScenes.Add<TextMeshPro>(version);
            GameScenes.Add<VersionDisplay>(version);
        }

        private static GameObject monsterMenuItemPrefab;

        /// <summary>An entry of the cheat menu's monster selection: a menu item that displays a monster.</summary>
        private static GameObject MonsterMenuItemPrefab()
        {
            if (monsterMenuItemPrefab != null)
                return monsterMenuItemPrefab;
            using (EngineHost.BuildingPrefabs())
            {
                GameObject item = new GameObject("MonsterMenuItem");
                MenuListItem menuItem = GameScenes.Add<MenuListItem>(item);
                MonsterDisplay display = GameScenes.Add<MonsterDisplay>(item);
                UiPrefabBuilder.Fill(display);
                menuItem.Text = display.MonsterName;
                UiPrefabBuilder.Fill(menuItem);
                monsterMenuItemPrefab = item;
            }
            return monsterMenuItemPrefab;
        }

        private static MenuListItem Item(GameObject parent, string label)
        {
            MenuListItem item = UiPrefabBuilder.Build<MenuListItem>(parent, label);
            item.Text.text = label;
            return item;
        }

        private static TMP_InputField InputField(GameObject parent, string name)
        {
            GameObject go = GameScenes.Child(parent, name);
            TMP_InputField field = GameScenes.Add<TMP_InputField>(go);
            field.textComponent = GameScenes.Add<TextMeshPro>(GameScenes.Child(go, "Text"));
            return field;
        }

        private static GameObject Label(GameObject parent, string name, string text)
        {
            GameObject go = GameScenes.Child(parent, name);
            GameScenes.Add<TextMeshPro>(go).text = text;
            return go;
        }
    }
}
