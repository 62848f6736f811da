/*
 * Checks that a boot loads the controller scene, opens the main menu with the build version and
 * default screen shake, and that one Confirm reaches Pilgrim's Rest within 120 frames.
 */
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

            Assert.Equal(ScreenSettingsController.Instance.DefaultIsScreenShakeEnabled, ScreenSettingsController.Instance.IsScreenShakeEnabled);
            Assert.True(SceneManager.GetSceneByName(GameScenes.ControllerScene).isLoaded);
            Assert.True(MainMenuManager.Instance.IsMainMenuOpen());
            Assert.Contains("Build Version: " + Application.version, GameHost.Screen());

            GameHost.Execute("Confirm");
            EngineHost.Step(120);

            // The menu manager may be gone after the main menu is left, so a null instance also
            // counts as closed.
            Assert.False(MainMenuManager.Instance != null && MainMenuManager.Instance.IsMainMenuOpen());
            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
        }
    }
}
