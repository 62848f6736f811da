using System.IO;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Saves, items and meta progression (issue 6).</summary>
    public class SaveTests
    {
        private static string SaveFile => Path.Combine(Application.persistentDataPath, SaveFileManager.DefaultProfile + ".json");

        /// <summary>Boots again on the same persistent data folder, as a second start of the program.</summary>
        private static void Restart()
        {
            string folder = Application.persistentDataPath;
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
        }

        [Fact]
        public void CoreProgressIsWrittenToTheSaveFileAndLoadedAfterARestart()
        {
            TestGame.Boot();
            Assert.False(SaveFileManager.instance.HasGameData());

            ProgressManager.Instance.AddAetherCrystals(120);
            ProgressManager.Instance.RunCount = 3;
            ProgressManager.Instance.UnlockMetaUpgrade(MetaContent.SoulCatcher);
            SaveFileManager.instance.SaveGame(false);
            Assert.Equal(120, (int)JObject.Parse(File.ReadAllText(SaveFile))["PrimaryMetaResource"]);

            Restart();
            Assert.True(SaveFileManager.instance.HasGameData());
            SaveFileManager.instance.LoadGameData();

            Assert.Equal(120, ProgressManager.Instance.AetherCrystals);
            Assert.Equal(3, ProgressManager.Instance.RunCount);
            Assert.True(ProgressManager.Instance.HasMetaUpgrade(MetaContent.SoulCatcher));
            Assert.True(SaveFileManager.instance.HasPassiveMetaUpgrade(PassiveRunBonus.EBonusType.SoulCatcher));
        }

        [Fact]
        public void DeletingTheRunKeepsTheCoreProgressAndForgetsTheRun()
        {
            TestGame.Boot();
            GameData data = SaveFileManager.instance.Data;
            data.Gold = 40;
            data.CurrentArea = (int)EArea.PilgrimagePath;
            data.ActiveMonsters.Add(1);
            ProgressManager.Instance.AddAetherCrystals(70);

            SaveFileManager.instance.DeleteRunDataSaveAndLoad(true, false);

            JObject saved = JObject.Parse(File.ReadAllText(SaveFile));
            Assert.Equal(70, (int)saved["PrimaryMetaResource"]);
            Assert.Equal(0, (int)saved["Gold"]);
            Assert.Equal(-1, (int)saved["CurrentArea"]);
            Assert.Empty(saved["ActiveMonsters"]);
        }

        [Fact]
        public void ACorruptSaveFileStartsWithoutSaveDataAndIsReplacedByTheNextSave()
        {
            TestGame.Boot();
            File.WriteAllText(SaveFile, "{ \"PrimaryMetaResource\": ");

            Restart();
            Assert.False(SaveFileManager.instance.HasGameData());
            Assert.Equal(0, SaveFileManager.instance.Data.PrimaryMetaResource);

            ProgressManager.Instance.AddAetherCrystals(5);
            SaveFileManager.instance.SaveGame(false);
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(SaveFile))["PrimaryMetaResource"]);
        }
    }
}
