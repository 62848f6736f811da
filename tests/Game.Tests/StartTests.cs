using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootInitializesTheControllersAndConfirmLeavesTheMainMenu()
        {
            TestGame.Boot();

            Assert.NotNull(GameController.Instance);
            Assert.NotNull(GameController.Instance.Input);
            Assert.NotNull(GameController.Instance.TimeScaleManager);
            Assert.NotNull(GameController.Instance.InputTracker);
            Assert.NotNull(OptionsManager.Instance.OptionsData);
            Assert.Equal(ScreenSettingsController.Instance.DefaultIsScreenShakeEnabled, ScreenSettingsController.Instance.IsScreenShakeEnabled);
            Assert.True(SceneManager.GetSceneByName(GameScenes.ControllerScene).isLoaded);
            Assert.True(MainMenuManager.Instance.IsMainMenuOpen());

            GameHost.Execute("Confirm");
            EngineHost.Step(120);

            Assert.False(MainMenuManager.Instance != null && MainMenuManager.Instance.IsMainMenuOpen());
            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
        }
    }
}
