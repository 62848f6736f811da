/*
 * Builds the persistent GameController object, with every manager and settings controller as a
 * component on that one object. The SceneLoader gets its scene names from the GameScenes
 * constants, and the monster and level-up lists start empty. The meta, combat, exploration, UI and
 * tools setups then add their parts, each given the same GameController.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The ControllerScene that InitializationHandler loads additively: the GameController object with its managers and settings,
    /// which persists between scenes.
    /// </summary>
    public static class ControllerSceneSetup
    {
        public static void Create()
        {
            GameObject controller = new GameObject("GameController");

            GameController gameController = GameScenes.Add<GameController>(controller);
            GameScenes.Add<GameStateManager>(controller);
            GameScenes.Add<SaveFileManager>(controller);
            GameScenes.Add<Prefabs>(controller);
            GameScenes.Add<OptionsManager>(controller);
            GameScenes.Add<ItemManager>(controller);

            // The scene names come from the GameScenes constants rather than literals, so each
            // name is defined in one place.
            SceneLoader sceneLoader = GameScenes.Add<SceneLoader>(controller);
            sceneLoader.MainMenuScene = GameScenes.MainMenuScene;
            sceneLoader.PilgrimsRest = GameScenes.PilgrimsRestScene;
            sceneLoader.ExplorationScene = GameScenes.ExplorationScene;
            sceneLoader.TutorialScene = GameScenes.TutorialScene;
            sceneLoader.CombatScene = GameScenes.CombatScene;
            sceneLoader.DemoScene = GameScenes.DemoScene;

            // These lists start empty rather than null, so code that adds to them or iterates them
            // before any content is loaded still works.
            gameController.ActiveMonsterList = new List<GameObject>();
            gameController.CompleteMonsterList = new List<GameObject>();
            gameController.BossMonsterList = new List<GameObject>();
            gameController.MonsterTypes = new List<MonsterType>();
            gameController.LevelUpDefine = new List<SkillPicker.ELevelUpType>();

            // ExplorationSetup.CreateControllers reads WorldData to build the boons, so it must be
            // assigned before the part setups below run.
            gameController.WorldData = ScriptableObject.CreateInstance<WorldData>();
            gameController.LocalisationData = GameScenes.Add<LocalisationData>(controller);
            gameController.FontMapper = GameScenes.Add<FontMapper>(controller);
            gameController.FontMapper.FontMappings = new List<FontMapper.FontMapping>();
            gameController.Audio = GameScenes.Add<AudioController>(controller);
            gameController.ScreenSettings = GameScenes.Add<ScreenSettingsController>(controller);
            gameController.ScreenSettings.AllowedResolutions = new List<Vector2Int> { new Vector2Int(1920, 1080), new Vector2Int(1280, 720) };
            gameController.GameSettingsController = GameScenes.Add<GameSettingsController>(controller);
            gameController.WwiseAudioController = GameScenes.Add<WwiseAudioController>(controller);
            // This call must come after the component is added, because it configures that
            // instance.
            AudioContent.Configure(gameController.WwiseAudioController);
            gameController.PlayerPrefsManager = GameScenes.Add<PlayerPrefsManager>(controller);
            gameController.GameplaySettings = GameScenes.Add<GameplaySettings>(controller);
            gameController.ColorCodes = GameScenes.Add<ColorCodes>(controller);

            // Order matters: these run only after every component above exists. ExplorationSetup
            // fetches the SceneLoader with GetComponent and sets its area order and areas, which
            // would fail if SceneLoader were added later.
            MetaSetup.CreateControllers(gameController);
            CombatSetup.CreateControllers(gameController);
            ExplorationSetup.CreateControllers(gameController);
            UiSetup.Create(gameController);
            ToolsSetup.CreateControllers(gameController);
        }
    }
}
