using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for ui (UIController and its menus and HUDs).</summary>
    public static class UiSetup
    {
        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void Create(GameController gameController)
        {
            UiPrefabBuilder.Reset();
            UiContent.ConfigureParts();

            // UI helpers that the menus reach through their Instance
            GameObject ui = new GameObject("UIController");
            UiPrefabBuilder.Build<ShadeLayer>(ui, "ShadeLayer");
            UiPrefabBuilder.Build<NicknameMenu>(ui, "NicknameMenu");
            KeywordManager keywords = GameScenes.Add<KeywordManager>(GameScenes.Child(ui, "KeywordManager"));
            keywords.AllKeywords = UiContent.Keywords();

            // The hub with all its menus, HUDs and popups
            UIController controller = GameScenes.Add<UIController>(ui);
            controller.Cheats = ToolsContent.CreateCheatMenu(ui);
            controller.BugReportMenu = ToolsContent.CreateBugReportMenu(ui);
            controller.DialogueDisplay = DialogueUiContent.CreateDialogueDisplay(ui.transform);
            controller.SettingsMenu = UiSettingsContent.Create(ui);
            UiPrefabBuilder.Fill(controller);
            UiContent.SetInitialState(controller);
            UiContent.ConfigurePrefabArt(gameController.GetComponent<Prefabs>());

            UiPrefabBuilder.Build<LoadingScreenController>(null, "LoadingScreenController");
            UiPrefabBuilder.Build<MouseInputController>(null, "MouseInputController");
            UiPrefabBuilder.Build<DynamicTutorialManager>(null, "DynamicTutorialManager").DynamicTutorials = UiContent.Tutorials();
            UiPrefabBuilder.Build<IngameBugReportTool>(null, "IngameBugReportTool");
        }
    }
}
