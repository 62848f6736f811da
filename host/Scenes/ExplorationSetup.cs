using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for explore (Pilgrim's Rest, the exploration, tutorial and rest site scenes, the biome).</summary>
    public static class ExplorationSetup
    {
        /// <summary>Registers the scenes of this part.</summary>
        public static void RegisterScenes()
        {
            EngineHost.RegisterScene(GameScenes.PilgrimsRestScene, CreatePilgrimsRest);
            EngineHost.RegisterScene(GameScenes.ExplorationScene, ExploreLevel.CreateExplorationScene);
            EngineHost.RegisterScene(GameScenes.TutorialScene, ExploreTutorial.CreateTutorialScene);
            EngineHost.RegisterScene(GameScenes.RestSiteScene, ExploreRestSite.CreateRestSiteScene);
        }

        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
            // The run flow: starts Pilgrim's Rest, the areas and the fights, and outlives the scene loads that call it back
            GameObject exploration = new GameObject("ExplorationController");
            ExplorationController explorationController = GameScenes.Add<ExplorationController>(exploration);
            explorationController.AvailableBoons = ExploreProps.Boons(gameController.WorldData);
            explorationController.AvailableHalfBoons = new List<GameObject>();
            SetSecondaryMementos(explorationController);

            // The player and the camera that follows it persist between the scenes
            PlayerController player = ExplorePlayer.CreatePlayer();
            ExplorePlayer.CreateCamera(player.GetComponentInChildren<PlayerMovementController>(true).transform);

            // The run's areas in order
            SceneLoader sceneLoader = gameController.GetComponent<SceneLoader>();
            ExploreBiome.Reset();
            sceneLoader.AreaOrder = new List<EArea> { EArea.PilgrimagePath, EArea.ForbiddenFortress };
            sceneLoader.Areas = new List<SceneLoader.AreaData>
            {
                new SceneLoader.AreaData { Area = EArea.PilgrimagePath, LevelBiome = ExploreBiome.PilgrimagePath, RestSiteScene = GameScenes.RestSiteScene },
                new SceneLoader.AreaData { Area = EArea.ForbiddenFortress, LevelBiome = ExploreBiome.ForbiddenFortress, RestSiteScene = "" },
            };
        }

        /// <summary>
        /// The memento granted after the starter choice, per starter (the game names its starters Jotunn, Cherufe, Nixe, Minokawa):
        /// each starter of the content gets the next starter's memento.
        /// </summary>
        private static void SetSecondaryMementos(ExplorationController controller)
        {
            List<GameObject> starters = CombatContent.PlayerMonsters;
            List<GameObject> all = CombatContent.AllMonsters;
            List<MonsterMemento> mementos = ItemContent.Mementos;
            for (int i = 0; i < starters.Count; i++)
            {
                MonsterMemento secondary = mementos[all.IndexOf(starters[(i + 1) % starters.Count])];
                switch (starters[i].GetComponent<Monster>().Name)
                {
                    case "Jotunn": controller.SecondaryMementoJotunn = secondary; break;
                    case "Cherufe": controller.SecondaryMementoCherufe = secondary; break;
                    case "Nixe": controller.SecondaryMementoNixe = secondary; break;
                    case "Minokawa": controller.SecondaryMementoMinokawa = secondary; break;
                }
            }
        }

        /// <summary>Pilgrim's Rest: the hub with the portal that starts a run.</summary>
        public static void CreatePilgrimsRest()
        {
            GameObject hub = new GameObject("PilgrimsRest");
            PilgrimsRestScript script = GameScenes.Add<PilgrimsRestScript>(hub);
            script.PlayerSpawnPoint = GameScenes.Child(hub, "PlayerSpawnPoint").transform;
            script.PlayerSpawnPoint.position = new Vector3(0f, -64f, 0f);

            // The portal that starts a run: the player walks into its zone and interacts
            GameObject portal = GameScenes.Child(hub, "StartRunPortal");
            portal.transform.position = new Vector3(0f, 64f, 0f);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(portal);
            zone.isTrigger = true;
            zone.size = new Vector2(64f, 64f);
            NextAreaInteractable startRun = GameScenes.Add<NextAreaInteractable>(portal);
            startRun.HeadlinerText = NextAreaInteractable.Headliner.StartRun;
            startRun.PlayAnimationBeforeSceneChange = true;
            startRun.Animation = PlayerAnimator.EAnim.StartOfRun;

            // The portal to the tutorial, right of the run portal
            GameObject tutorialPortal = GameScenes.Child(hub, "TutorialPortal");
            tutorialPortal.transform.position = new Vector3(160f, 64f, 0f);
            BoxCollider2D tutorialZone = GameScenes.Add<BoxCollider2D>(tutorialPortal);
            tutorialZone.isTrigger = true;
            tutorialZone.size = new Vector2(64f, 64f);
            NextAreaInteractable tutorial = GameScenes.Add<NextAreaInteractable>(tutorialPortal);
            tutorial.StartTutorial = true;

            DialogueContent.PopulatePilgrimsRest(hub);
        }
    }
}
