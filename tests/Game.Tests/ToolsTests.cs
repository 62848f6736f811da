using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Developer tools: bug report, cheat menu, combat recorder, FPS/version display, combat prototype (issue 9).</summary>
    public class ToolsTests
    {
        /// <summary>Runs the commands and returns the lines logged meanwhile.</summary>
        private static List<string> Run(params string[] commands)
        {
            List<string> lines = new List<string>();
            Action<LogType, string> previous = EngineHost.LogSink;
            EngineHost.LogSink = (type, text) => { lines.Add(text); previous(type, text); };
            try
            {
                foreach (string command in commands)
                    GameHost.Execute(command);
            }
            finally { EngineHost.LogSink = previous; }
            return lines;
        }

        /// <summary>Boots, opens the cheat menu on the main menu and picks "Open Combat Recorder"; the test fight starts.</summary>
        private static void OpenCombatRecorder()
        {
            TestGame.Boot();
            Run("CheatsUtilityControl", "Confirm", "wait 300");
        }

        [Fact]
        public void BugReportIsTypedAndSentAndTheServiceAnswerIsShown()
        {
            TestGame.Boot();
            List<string> log = Run("ReportBug", "type Tester", "type Menu stuck", "Confirm", "type It froze.", "Next", "Confirm", "wait 10");

            IngameBugReportMenu menu = IngameBugReportMenu.Instance;
            Assert.Equal("Tester", menu.NameInput.text);
            Assert.Equal("Menu stuck", menu.TitleInput.text);
            Assert.StartsWith("It froze.", menu.DescriptionInput.text);
            Assert.Contains("[codecks] report not sent: unavailable", log);
            Assert.Contains("The report could not be sent.", GameHost.Screen());
            Assert.True(menu.IsOpen);

            // Closing a report that was not sent does not claim it was
            Run("Close", "wait 10");
            Assert.False(menu.IsOpen);
            Assert.DoesNotContain("Report Successful", GameHost.Screen());
        }

        [Fact]
        public void BugReportWithAnEmptyFieldIsNotSent()
        {
            TestGame.Boot();
            List<string> log = Run("ReportBug", "type Tester", "type Menu stuck", "Confirm", "Next", "Confirm", "wait 10");

            Assert.DoesNotContain(log, line => line.StartsWith("[codecks]"));
            Assert.True(IngameBugReportMenu.Instance.UIParent.activeSelf);
            Assert.False(IngameBugReportMenu.Instance.SendIssueGO.activeSelf);
        }

        [Fact]
        public void FpsCounterAndVersionAreShown()
        {
            TestGame.Boot();
            List<string> screen = GameHost.Screen();
            Assert.Contains("Build Version: " + Application.version, screen);
            Assert.Contains(screen, line => int.TryParse(line, out int fps) && fps >= 55 && fps <= 60);
        }

        [Fact]
        public void CheatMenuOnTheMainMenuOpensTheCombatRecorder()
        {
            TestGame.Boot();
            Run("CheatsUtilityControl");
            Assert.Contains("Open Combat Recorder", GameHost.Screen());

            Run("Confirm", "wait 300");
            Assert.True(SceneManager.GetSceneByName(ToolsSetup.CombatRecorderScene).isLoaded);
            Assert.NotNull(CombatRecorder.Instance);
            Assert.Equal(3, CombatController.Instance.PlayerMonsters.Count);
            Assert.Equal(3, CombatController.Instance.Enemies.Count);
            Assert.Equal(ESceneType.Combat, SceneLoader.Instance.CurrentSceneType);
        }

        /// <summary>Starts with the combat prototype's scene, picks three monsters at the shrine and confirms the first encounter.</summary>
        private static void BootPrototypeIntoCombat()
        {
            Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", ToolsSetup.CombatPrototypeScene);
            try { TestGame.Boot(); }
            finally { Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", null); }

            Assert.Equal(EGameplayType.CombatPrototype, GameController.Instance.GameplayType);
            Assert.Contains("Combat Prototype", GameHost.Screen());
            Run("Confirm", "wait 60");
            for (int i = 0; i < 3; i++)
                Run("Confirm", "wait 30", "Confirm", "wait 120");
            Assert.Contains("Enemy Level: 1", GameHost.Screen());
            Run("Confirm", "wait 300");
        }

        [Fact]
        public void CombatPrototypeFightsEncountersAndRaisesTheLevel()
        {
            BootPrototypeIntoCombat();
            Assert.Equal(3, MonsterManager.Instance.Active.Count);
            Assert.True(GameStateManager.Instance.IsCombat);
            Assert.True(CombatRecorder.Instance == null);

            // Win Combat (the cheat menu's first combat entry), then through the post-combat menu: the prototype counts the level up,
            // offers equipment, and after it is taken the next encounter is one level higher
            Run("CheatsUtilityControl", "Confirm", "wait 300");
            for (int i = 0; i < 3 && PrototypeScript.Instance.CurrentLevel == 1; i++)
                Run("Confirm", "wait 120");
            Assert.Equal(2, PrototypeScript.Instance.CurrentLevel);
            Assert.Contains("New Equipment", GameHost.Screen());
            Run("Confirm", "wait 120");
            Assert.Contains("Enemy Level: 2", GameHost.Screen());
        }

        [Fact]
        public void CheatMenuInCombatGrantsAether()
        {
            BootPrototypeIntoCombat();
            int fire = CombatController.Instance.PlayerAether.Aether.Fire;

            // Get Aether (4th entry) → Fire
            Run("CheatsUtilityControl");
            Assert.Contains("Win Combat", GameHost.Screen());
            Run("Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "Confirm", "wait 20");
            Assert.Equal(fire + 1, CombatController.Instance.PlayerAether.Aether.Fire);
            Assert.False(UIController.Instance.Cheats.IsOpen);
        }

        [Fact]
        public void CombatRecordingIsSetUpExportedImportedAndFought()
        {
            string file = Path.Combine(Path.GetTempPath(), "recording-" + Path.GetRandomFileName() + ".json");
            Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, file);
            try
            {
                OpenCombatRecorder();
                // Set Aether Amounts: Player Fire 3 (the first slider, Navigate right three times)
                Run("CheatsUtilityControl", "Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "Navigate 1 0", "Navigate 1 0", "Navigate 1 0", "Confirm", "wait 30");
                Assert.Equal(3, CombatController.Instance.PlayerAether.Aether.Fire);

                // Export Setup writes the JSON file; the user edits an enemy's health in it
                Run("CheatsUtilityControl", "Navigate 0 -1", "Confirm", "wait 10");
                CombatRecordingSetup setup = CombatRecordingSetup.FromJson(File.ReadAllText(file));
                Assert.Equal(3, setup.PlayerAether.Fire);
                Assert.Equal(CombatContent.EnemyMonsters[0].GetComponent<Monster>().ID, setup.EnemyMonsters[0].ID);
                setup.EnemyMonsters[0].CurrentHealth = 5;
                setup.PlayerAether.Water = 2;
                File.WriteAllText(file, setup.ToJson());

                // Import Setup restarts the fight with the file's values
                Run("CheatsUtilityControl", "Confirm", "wait 300");
                Monster enemy = CombatController.Instance.Enemies.First(x => x.ID == setup.EnemyMonsters[0].ID);
                Assert.Equal(5, enemy.CurrentHealth);
                Assert.Equal(2, CombatController.Instance.PlayerAether.Aether.Water);
                Assert.Equal(3, CombatController.Instance.Enemies.Count);

                // Fight it: the first player monster attacks its default target
                string attacker = CombatMenu.Instance.Monster.Name;
                List<string> log = Run("Confirm", "Confirm", "wait 300");
                Assert.Contains(attacker + "(player) Finish Action: Attack", log);
                Assert.NotSame(CombatController.Instance.PlayerMonsters.First(x => x.Name == attacker), CombatMenu.Instance.Monster);
            }
            finally
            {
                Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, null);
                File.Delete(file);
            }
        }
    
        /// <summary>Presses Navigate down n times.</summary>
        private static string[] Down(int n) => Enumerable.Repeat("Navigate 0 -1", n).ToArray();

        [Fact]
        public void CheatMenuInPilgrimsRestGivesGoldAndAetherCrystals()
        {
            TestGame.Boot();
            // Pilgrim's Rest: pick the first monster and name it
            Run("Confirm", "wait 200", "Confirm", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60", "Navigate 1 0", "Confirm", "wait 60", "type Blaze", "wait 200");
            Assert.True(GameStateManager.Instance.IsExploringOrInterrupted);
            int gold = InventoryManager.Instance.Gold;
            int crystals = ProgressManager.Instance.AetherCrystals;

            // Infinite Money (8th exploration cheat)
            Run("CheatsUtilityControl");
            Assert.Contains("Infinite Money", GameHost.Screen());
            Run(Down(7).Append("Confirm").ToArray());
            Assert.Equal(gold + 1000000, InventoryManager.Instance.Gold);

            // Gain Aether Crystals (29th) opens the value menu: 0, 1, 2… → 2
            Run("CheatsUtilityControl");
            Run(Down(28).Concat(new[] { "Confirm", "Navigate 0 -1", "Navigate 0 -1", "Confirm" }).ToArray());
            Assert.Equal(crystals + 2, ProgressManager.Instance.AetherCrystals);
            Assert.False(UIController.Instance.Cheats.IsOpen);
        }
    }
}
