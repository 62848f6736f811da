using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ExploreTests
    {
        private static void EnterPilgrimsRest()
        {
            TestGame.Boot();
            GameHost.Execute("Confirm");
            EngineHost.Step(200);
        }

        [Fact]
        public void ConfirmEntersPilgrimsRestWithThePlayer()
        {
            EnterPilgrimsRest();

            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
            Assert.NotNull(PilgrimsRestScript.Instance);
            Assert.NotNull(PlayerMovementController.Instance);
            Assert.Equal(PilgrimsRestScript.Instance.PlayerSpawnPoint.position, PlayerMovementController.Instance.transform.position);
            Assert.Equal(EArea.PilgrimsRest, ExplorationController.Instance.CurrentArea);
        }

        [Fact]
        public void StartingARunGeneratesALevel()
        {
            EnterPilgrimsRest();
            Object.FindObjectOfType<NextAreaInteractable>().StartRunAnimation();
            EngineHost.Step(400);

            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            GeneratedMap map = LevelGenerator.Instance.Map;
            Assert.NotNull(map);
        }
    }
}
