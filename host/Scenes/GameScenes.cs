using UnityEngine;

namespace Host
{
    /// <summary>
    /// The scenes of the game, as the Unity project's build settings list them. Each setup creates the scene's objects and sets
    /// their serialized fields, as the scene file would.
    /// </summary>
    public static class GameScenes
    {
        public const string ControllerScene = "ControllerScene";
        public const string MainMenuScene = "MainMenuScene";
        public const string PilgrimsRestScene = "PilgrimsRest";
        public const string ExplorationScene = "TilemapScene";
        public const string TutorialScene = "TutorialScene";
        public const string RestSiteScene = "RestSite_PilgrimagePath";
        public const string CombatScene = "CombatScene";
        public const string DemoScene = "DemoScene";

        /// <summary>
        /// The scene the player starts with (build index 0): the main menu, or the scene named by the setting GAME_FIRST_SCENE
        /// (e.g. the combat prototype's scene, which was the first scene of its own build).
        /// </summary>
        public static string FirstScene()
        {
            string scene = System.Environment.GetEnvironmentVariable("GAME_FIRST_SCENE");
            return string.IsNullOrEmpty(scene) ? MainMenuScene : scene;
        }

        public static void Register()
        {
            EngineHost.RegisterScene(MainMenuScene, MainMenuSceneSetup.Create);
            EngineHost.RegisterScene(ControllerScene, ControllerSceneSetup.Create);
            ExplorationSetup.RegisterScenes();
            CombatSetup.RegisterScenes();
            ToolsSetup.RegisterScenes();
        }

        /// <summary>Adds a component and returns it, for setting its fields like the inspector does.</summary>
        public static T Add<T>(GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        /// <summary>A new object under the parent.</summary>
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
