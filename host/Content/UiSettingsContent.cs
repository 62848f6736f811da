/*
 * Builds the settings menu tree under a parent and returns its SettingsMenu component. It makes
 * one container per page and creates each setting item in its page's container, recording the item
 * in that page's list and wiring its events to the menu's setters. It then appends a revert item
 * to every page and builds each page's header from the container and the finished list. Item
 * builds, labels and records every item, with Toggle and Slider adding listeners on top. Fill on
 * the menu and hiding its shade run last, once every field is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The settings menu as its prefab holds it: five pages (Gameplay, Input, Audio, Video, Accessibility), each a paging header with
    /// its page menu and the setting items on it, the items' events wired to the menu's setters (the inspector's persistent calls),
    /// a "Revert Changes" item per page, and the resolution and language selection lists.
    /// </summary>
    public static class UiSettingsContent
    {
        /// <summary>
        /// Parent must be non-null, since Child reads parent.transform; everything made here hangs
        /// under the new SettingsMenu object.
        /// </summary>
        public static SettingsMenu Create(GameObject parent)
        {
            GameObject root = GameScenes.Child(parent, "SettingsMenu");
            SettingsMenu menu = root.AddComponent<SettingsMenu>();
            menu.UiParent = GameScenes.Child(root, "UiParent");
            menu.defaultSettings = ScriptableObject.CreateInstance<SettingsSnapshot>();

            // The array order fixes the page index used below: 0 Gameplay, 1 Input, 2 Audio, 3
            // Video, 4 Accessibility. Input gets no setting items, so its list ends up holding
            // only its revert item.
            string[] pageNames = { "Gameplay", "Input", "Audio", "Video", "Accessibility" };
            List<MenuListItem>[] pageItems = new List<MenuListItem>[pageNames.Length];
            GameObject[] containers = new GameObject[pageNames.Length];
            for (int i = 0; i < pageNames.Length; i++)
            {
                pageItems[i] = new List<MenuListItem>();
                // Containers are named after the page, e.g. "Gameplay" gives "GameplayPage", and
                // sit under UiParent.
                containers[i] = GameScenes.Child(menu.UiParent, pageNames[i] + "Page");
            }

            // Gameplay
            menu.SkipBaseIntroItem = Toggle(containers[0], pageItems[0], "Skip Base Intro", menu.SetSkipTutorialIntro);
            menu.DisableTutorialPopUpsItem = Toggle(containers[0], pageItems[0], "Disable Tutorial Pop-Ups", menu.SetDisableDynamicTutorial);
            menu.LanguageSelectionItem = Item<MenuListItem>(containers[0], pageItems[0], "Language");
            // A text object, not a menu item: it is not put in the page list, so it is not in the
            // header's item array.
            menu.CurrentLanguageText = Text(containers[0], "CurrentLanguage");
            menu.AllowDataTrackingItem = Toggle(containers[0], pageItems[0], "Allow Data Tracking", menu.SetAllowDataTracking);

            // Audio
            menu.MasterItem = Slider(containers[2], pageItems[2], "Master Volume", menu.SetMasterVolume, menu.SetMasterPlaying);
            menu.MusicItem = Slider(containers[2], pageItems[2], "Music Volume", menu.SetMusicVolume, menu.SetMusicPlaying);
            menu.SfxItem = Slider(containers[2], pageItems[2], "Sound Effects Volume", menu.SetSfxVolume, menu.SetSfxPlaying);
            // The toggles follow the three sliders, so the Audio list reads three sliders, two
            // toggles, and later revert as its sixth entry.
            menu.SoundInBackgroundItem = Toggle(containers[2], pageItems[2], "Sound in Background", menu.SetPlayingSoundInBackground);
            menu.UseHeadphonesItem = Toggle(containers[2], pageItems[2], "Headphones", menu.SetUsingHeadphones);

            // Video
            menu.WindowedModeItem = Toggle(containers[3], pageItems[3], "Windowed Mode", menu.SetScreenWindowed);
            // Like Language, a plain item with no listener added here.
            menu.ResolutionSelectionItem = Item<MenuListItem>(containers[3], pageItems[3], "Resolution");
            menu.CurrentResolutionText = Text(containers[3], "CurrentResolution");
            menu.ScreenShakeItem = Toggle(containers[3], pageItems[3], "Screen Shake", menu.SetScreenShakeEnabled);

            // Accessibility
            menu.AccessibilityReduceEnemyLevel = Toggle(containers[4], pageItems[4], "Reduce Enemy Level", menu.SetAccessibilityReduceEnemyLevel);
            menu.AccessibilityDisableResetActions = Toggle(containers[4], pageItems[4], "Disable Reset Actions", menu.SetAccessibilityDisableResetActions);
            menu.AccessibilityReduceCorruption = Toggle(containers[4], pageItems[4], "Reduce Corruption", menu.SetAccessibilityReduceCorruption);
            menu.AccessibilityDisableCorruption = Toggle(containers[4], pageItems[4], "Disable Corruption", menu.SetAccessibilityDisableCorruption);
            menu.AccessibilityColorblindAether = Toggle(containers[4], pageItems[4], "Colorblind Aether", menu.SetAccessibilityColorblindAether);

            // Each page ends with its revert item
            menu.RevertChangesButtons = new MenuListItem[pageNames.Length];
            // Both arrays are indexed like pageNames, so index i of each refers to the same page.
            menu.Pages = new PagingHeader[pageNames.Length];
            for (int i = 0; i < pageNames.Length; i++)
            {
                // Created after all setting items, so revert is always the last entry of its page
                // list. Its object name is "RevertChanges" in each page's container.
                MenuListItem revert = Item<MenuListItem>(containers[i], pageItems[i], "Revert Changes");
                // The lambda discards the selected-item argument; every page's revert calls the
                // same RevertSettingChanges.
                revert.OnItemSelected.AddListener(_ => menu.RevertSettingChanges());
                menu.RevertChangesButtons[i] = revert;

                PagingHeader header = GameScenes.Add<PagingHeader>(GameScenes.Child(menu.UiParent, pageNames[i] + "Header"));
                TMPro.TextMeshPro label = Text(header.gameObject, "Label");
                label.text = pageNames[i];
                label.gameObject.AddComponent<LocalizedText>();
                MenuList pageMenu = GameScenes.Add<MenuList>(containers[i]);
                pageMenu.FixedItemPositions = false;
                UiPrefabBuilder.Fill(pageMenu);
                Serialized.Set(header, "label", label);
                Serialized.Set(header, "decorationContainer", GameScenes.Child(header.gameObject, "Decoration"));
                Serialized.Set(header, "pageContainer", containers[i]);
                Serialized.Set(header, "pageMenu", pageMenu);
                // ToArray copies the list after revert was added, so the header gets the whole
                // page: five entries for Gameplay (Skip Base Intro, Disable Tutorial Pop-Ups,
                // Language, Allow Data Tracking, Revert Changes). Anything added to the list
                // afterwards would not reach the header.
                Serialized.Set(header, "pageMenuItems", pageItems[i].ToArray());
                menu.Pages[i] = header;
            }

            // The selection lists open over the page (hidden until then)
            menu.AvailableResolutionsList = UiPrefabBuilder.Build<MenuList>(menu.UiParent, "AvailableResolutionsList");
            menu.AvailableResolutionsList.gameObject.SetActive(false);
            menu.AvailableLanguagesList = UiPrefabBuilder.Build<MenuList>(menu.UiParent, "AvailableLanguagesList");
            menu.AvailableLanguagesList.gameObject.SetActive(false);

            // Input hints for paging
            menu.ButtonLeftSettings = new ButtonViewSettings(EInputType.LeftMonster, EInputDisplayOverride.None, "Previous Page");
            menu.ButtonRightSettings = new ButtonViewSettings(EInputType.RightMonster, EInputDisplayOverride.None, "Next Page");

            // Runs after every menu field above is assigned. ShadeLayer is dereferenced on the
            // next line, so it must be non-null by then or that line throws.
            UiPrefabBuilder.Fill(menu);
            menu.ShadeLayer.SetActive(false);
            return menu;
        }

        private static T Item<T>(GameObject container, List<MenuListItem> page, string label) where T : MenuListItem
        {
            // The object name is the label without spaces, e.g. "Sound Effects Volume" becomes
            // "SoundEffectsVolume"; the shown text keeps the spaces.
            T item = UiPrefabBuilder.Build<T>(container, label.Replace(" ", ""));
            item.Text.text = label;
            item.Text.gameObject.AddComponent<LocalizedText>(); // a static label: shown in the current language
            // This is what puts every plain item, toggle and slider into its page list, in
            // creation order.
            page.Add(item);
            return item;
        }

        private static MenuListItemToggle Toggle(GameObject container, List<MenuListItem> page, string label, UnityEngine.Events.UnityAction<bool> setter)
        {
            MenuListItemToggle item = Item<MenuListItemToggle>(container, page, label);
            item.OnToggle.AddListener(setter);
            return item;
        }

        private static MenuListItemSliderAndToggle Slider(GameObject container, List<MenuListItem> page, string label,
            UnityEngine.Events.UnityAction<float> volumeSetter, UnityEngine.Events.UnityAction<bool> playingSetter)
        {
            MenuListItemSliderAndToggle item = Item<MenuListItemSliderAndToggle>(container, page, label);
            item.MaxWidth = 40f;
            // One row drives two settings: slider changes go to the volume setter and toggle
            // changes go to the playing setter.
            item.OnSliderValueChanged.AddListener(volumeSetter);
            item.OnToggle.AddListener(playingSetter);
            return item;
        }

        private static TMPro.TextMeshPro Text(GameObject parent, string name)
        {
            return GameScenes.Add<TMPro.TextMeshPro>(GameScenes.Child(parent, name));
        }
    }
}
