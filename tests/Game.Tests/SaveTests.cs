/*
 * Tests saving and meta progression end to end by driving menus and reading the default profile's
 * JSON save with Newtonsoft's JObject. TestGame.Boot starts on a fresh data folder, while Restart
 * boots again on the current folder, so a file written before the restart is read back as on a
 * second start. Run, Shows, EnterPilgrimsRest, Walk and PauseMenu are internal so that ItemTests
 * can reuse them.
 */
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>Saves, items and meta progression.</summary>
    public class SaveTests
    {
        /// <summary>
        /// The save is the default profile's JSON file in the persistent data folder.
        /// </summary>
        private static string SaveFile => Path.Combine(Application.persistentDataPath, SaveFileManager.DefaultProfile + ".json");

        /// <summary>Boots again on the same persistent data folder, as a second start of the program.</summary>
        private static void Restart()
        {
            // The current folder is read before booting and handed back to EngineHost, so
            // GameHost.Boot keeps it instead of taking a new one.
            string folder = Application.persistentDataPath;
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
        }

        internal static void Run(params string[] commands)
        {
            foreach (string command in commands)
                GameHost.Execute(command);
        }

        /// <summary>
        /// True when any line on screen contains the text as a substring.
        /// </summary>
        internal static bool Shows(string text) => GameHost.Screen().Any(x => x.Contains(text));

        /// <summary>Main menu → Pilgrim's Rest; on the first visit the first starter is chosen (no nickname) and the memento popups pass.</summary>
        internal static void EnterPilgrimsRest(bool firstVisit)
        {
            Run("Confirm", "wait 200");
            if (firstVisit)
                Run("Confirm", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60", "Navigate 0 -1", "Confirm");
            // Up to 900 frames are allowed for exploring to begin; otherwise the test fails here.
            Assert.True(EngineHost.StepUntil(() => GameStateManager.Instance.IsExploring, 900));
        }

        internal static void Walk(float x, float y, int frames)
        {
            // Hold keeps Move at (x, y) for every stepped frame; after Release, 5 frames let the
            // movement stop.
            InputHost.Hold("Move", new Vector2(x, y));
            EngineHost.Step(frames);
            InputHost.Release("Move");
            EngineHost.Step(5);
        }

        /// <summary>Pause menu entries from the top: Resume, Map, Monsters, Journal, Inventory, Settings, Forfeit Run, Save &amp; Quit.</summary>
        internal static void PauseMenu(int entry)
        {
            Run("OpenMenu", "wait 30");
            // Entry 0 is Resume, so PauseMenu(7) reaches Save & Quit and PauseMenu(6) reaches
            // Forfeit Run.
            for (int i = 0; i < entry; i++)
                Run("Navigate 0 -1");
            Run("Confirm", "wait 30");
        }

        /// <summary>Job 1: a run is saved with Save &amp; Quit and continued after a restart; forfeiting it deletes the run and keeps the core progress.</summary>
        [Fact]
        public void ARunIsSavedContinuedAfterARestartAndForfeitingItKeepsOnlyTheCoreProgress()
        {
            TestGame.Boot();
            EnterPilgrimsRest(true);
            Walk(0f, 1f, 50);
            Run("Interact", "wait 30", "Confirm", "wait 30", "Confirm", "wait 400");
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            int starter = MonsterManager.Instance.Active.Single().ID;

            PauseMenu(7);
            Run("wait 200");
            Assert.True(MainMenuManager.Instance.IsMainMenuOpen());
            JObject saved = JObject.Parse(File.ReadAllText(SaveFile));
            // The save stores the area as its integer value.
            Assert.Equal((int)EArea.PilgrimagePath, (int)saved["CurrentArea"]);

            Restart();
            // After the restart, Confirm on the main menu continues the saved run.
            Run("Confirm", "wait 400");
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(EArea.PilgrimagePath, ExplorationController.Instance.CurrentArea);
            Assert.Equal((string)saved["Seed"], LevelGenerator.Instance.Seed);
            Assert.Equal(starter, MonsterManager.Instance.Active.Single().ID);

            PauseMenu(6);
            // The two Confirms accept the forfeit and go on to Pilgrim's Rest.
            Run("Confirm", "wait 400", "Confirm", "wait 300");
            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
            saved = JObject.Parse(File.ReadAllText(SaveFile));
            // After a forfeit, CurrentArea is -1 and the team is empty, while the run count and
            // both mementos remain.
            Assert.Equal(-1, (int)saved["CurrentArea"]);
            Assert.Empty(saved["ActiveMonsters"]);
            Assert.Equal(1, (int)saved["RunCount"]);
            Assert.Equal(2, saved["Mementos"].Count());
        }

        /// <summary>Job 2: aether crystals buy a meta upgrade at the Witch; the upgrade and the rest of the crystals are kept in the save.</summary>
        [Fact]
        public void AMetaUpgradeBoughtAtTheWitchIsKept()
        {
            TestGame.Boot();
            EnterPilgrimsRest(true);
            ProgressManager.Instance.AddAetherCrystals(200);
            GameObject witch = GameObject.Find("NPC_Witch");
            Vector3 towards = (witch.transform.position - PlayerMovementController.Instance.transform.position).normalized;
            InputHost.Hold("Move", new Vector2(towards.x, towards.y));
            // The player walks toward the witch until she takes focus, within at most 300 frames.
            Assert.True(EngineHost.StepUntil(() => PlayerInteractionController.Instance.GetFocusedInteractable?.gameObject == witch, 300));
            InputHost.Release("Move");
            Run("Interact", "wait 60", "Confirm", "wait 60");
            Assert.True(Shows("Soul Catcher"));
            Run("Confirm", "wait 30");
            Assert.True(Shows("Do you want to unlock"));
            Run("Confirm", "wait 30");
            Assert.True(Shows("Purchased"));
            // The purchase took 50 crystals: 200 − 50 = 150.
            Assert.Equal(150, ProgressManager.Instance.AetherCrystals);
            Run("Confirm", "wait 30", "Cancel", "wait 30");

            PauseMenu(7);
            Run("wait 200");
            JObject saved = JObject.Parse(File.ReadAllText(SaveFile));
            Assert.Equal(150, (int)saved["PrimaryMetaResource"]);
            // Saved meta upgrades are matched by their ID field.
            Assert.Contains(saved["MetaUpgrades"], upgrade => (int)upgrade["ID"] == MetaContent.SoulCatcherID);
        }

        /// <summary>Job 5: choosing German in the settings shows the localisation table's German texts.</summary>
        [Fact]
        public void ChoosingGermanInTheSettingsShowsGermanTexts()
        {
            TestGame.Boot();
            EnterPilgrimsRest(true);
            PauseMenu(5);
            // From Settings, two Navigates and a Confirm open the language entry; two more and a
            // Confirm pick German.
            Run("Navigate 0 -1", "Navigate 0 -1", "Confirm", "wait 30", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "wait 30");
            Assert.True(Shows("Aktuell: Deutsch"));

            Run("Cancel", "wait 30", "Cancel", "wait 30", "OpenMenu", "wait 30");
            // After the settings close, the pause menu must show German text as well.
            Assert.True(Shows("Pilgerrast"));
            Assert.Equal(ELanguage.German, GameSettingsController.Instance.CurrentLanguage);
        }

        [Fact]
        public void CoreProgressIsWrittenToTheSaveFileAndLoadedAfterARestart()
        {
            TestGame.Boot();
            // A fresh data folder starts without game data.
            Assert.False(SaveFileManager.instance.HasGameData());

            ProgressManager.Instance.AddAetherCrystals(120);
            ProgressManager.Instance.RunCount = 3;
            ProgressManager.Instance.UnlockMetaUpgrade(MetaContent.SoulCatcher);
            SaveFileManager.instance.SaveGame(false);
            Assert.Equal(120, (int)JObject.Parse(File.ReadAllText(SaveFile))["PrimaryMetaResource"]);

            Restart();
            Assert.True(SaveFileManager.instance.HasGameData());
            // HasGameData only reports that a save exists; the values come back only after
            // LoadGameData.
            SaveFileManager.instance.LoadGameData();

            Assert.Equal(120, ProgressManager.Instance.AetherCrystals);
            Assert.Equal(3, ProgressManager.Instance.RunCount);
            Assert.True(ProgressManager.Instance.HasMetaUpgrade(MetaContent.SoulCatcher));
            // The unlocked Soul Catcher must also be reported as a passive meta upgrade through
            // SaveFileManager.
            Assert.True(SaveFileManager.instance.HasPassiveMetaUpgrade(PassiveRunBonus.EBonusType.SoulCatcher));
            Assert.NotNull(ProgressManager.Instance.UnlockedNPCs);
        }

        [Fact]
        public void ACorruptSaveFileStartsWithoutSaveDataAndIsReplacedByTheNextSave()
        {
            TestGame.Boot();
            // The file is cut off in the middle of its JSON, so it cannot be parsed.
            File.WriteAllText(SaveFile, "{ \"PrimaryMetaResource\": ");

            Restart();
            Assert.False(SaveFileManager.instance.HasGameData());
            // The unreadable file is treated as no save, and the resource falls back to 0.
            Assert.Equal(0, SaveFileManager.instance.Data.PrimaryMetaResource);

            ProgressManager.Instance.AddAetherCrystals(5);
            SaveFileManager.instance.SaveGame(false);
            // The next save overwrites the broken file with JSON that parses again.
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(SaveFile))["PrimaryMetaResource"]);
        }
    }
}
