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
    /// <summary>Developer tools: bug report, cheat menu, combat recorder, combat prototype.</summary>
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

        /// <summary>
        /// Starts with the combat prototype's scene, picks three monsters at the shrine (or with the cheat menu's Select Monster)
        /// and confirms the first encounter.
        /// </summary>
        private static void BootPrototypeIntoCombat(bool teamFromCheatMenu = false)
        {
            Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", ToolsSetup.CombatPrototypeScene);
            try { TestGame.Boot(); }
            finally { Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", null); }

            Assert.Equal(EGameplayType.CombatPrototype, GameController.Instance.GameplayType);
            Assert.Contains("Combat Prototype", GameHost.Screen());
            Run("Confirm", "wait 60");
            for (int i = 0; i < 3; i++)
            {
                if (teamFromCheatMenu)
                {
                    Cheat("Select Monster");
                    Run(Down(i).Append("Confirm").Append("wait 120").ToArray());
                }
                else
                    Run("Confirm", "wait 30", "Confirm", "wait 120");
            }
            Assert.Contains("Enemy Level: 1", GameHost.Screen());
            Run("Confirm", "wait 300");
        }

        [Fact]
        public void CombatPrototypeFightsEncountersAndRaisesTheLevel()
        {
            BootPrototypeIntoCombat(teamFromCheatMenu: true);
            Assert.Equal(3, MonsterManager.Instance.Active.Count);
            Assert.True(GameStateManager.Instance.IsCombat);
            Assert.True(CombatRecorder.Instance == null);

            // The team that the cheat menu picked plays: its monster attacks the default target
            string attacker = CombatMenu.Instance.Monster.Name;
            Assert.Contains(attacker + "(player) Finish Action: Attack", Run("Confirm", "Confirm", "wait 300"));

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
        public void CheatMenuInCombatMakesEachChangeItNames()
        {
            BootPrototypeIntoCombat();
            CombatController combat = CombatController.Instance;
            CheatMenu cheats = UIController.Instance.Cheats;
            Monster current = combat.CurrentMonster;
            Monster enemy = combat.Enemies[0];
            int fire = combat.PlayerAether.Aether.Fire;
            int attack = current.Stats.Attack.ValueInt;
            int actions = current.SkillManager.Actions.Count;
            int traits = current.SkillManager.Traits.Count;
            int consumables = InventoryManager.Instance.Consumables.Count;

            // Get Aether (4th entry) → Fire
            Run("CheatsUtilityControl");
            Assert.Contains("Win Combat", GameHost.Screen());
            Run("Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "Confirm", "wait 20");
            Assert.Equal(fire + 1, combat.PlayerAether.Aether.Fire);
            Assert.False(cheats.IsOpen);

            Cheat("Set HP for Monster");
            Pick(cheats.CheatMonsterMenu.MenuList, current.Name + " - Player - 0");
            Pick(cheats.ValueMenu.MenuList, "5");
            Assert.Equal(5, current.CurrentHealth);
            Cheat("Change Stat(s) for Player");
            Pick(cheats.MonsterStatsMenu.MenuList, "Attack");
            Pick(cheats.ValueMenu.MenuList, "5");
            Assert.Equal(attack + 5, current.Stats.Attack.ValueInt);
            // In the value menu CheatsUtilityControl switches the mode: Add → Subtract → Multiply → Divide; MaxHealth / 2 halves it
            int maxHealth = current.Stats.MaxHealth.ValueInt;
            Cheat("Change Stat(s) for Player");
            Pick(cheats.MonsterStatsMenu.MenuList, "MaxHealth");
            Run("CheatsUtilityControl", "CheatsUtilityControl", "CheatsUtilityControl");
            Assert.Contains("Current Mode is: Divide", GameHost.Screen());
            Pick(cheats.ValueMenu.MenuList, "2");
            Assert.Equal(maxHealth / 2, current.Stats.MaxHealth.ValueInt);
            // A float stat is offered fractions: DebuffMitigation + 0.05
            float mitigation = current.Stats.DebuffMitigation.Value;
            Cheat("Change Stat(s) for Player");
            Pick(cheats.MonsterStatsMenu.MenuList, "DebuffMitigation");
            Pick(cheats.ValueMenu.MenuList, "0.05");
            Assert.Equal(mitigation + 0.05f, current.Stats.DebuffMitigation.Value, 3);
            Cheat("Grant Action");
            Run("Confirm", "Confirm");
            Assert.Equal(actions + 1, current.SkillManager.Actions.Count);
            Cheat("Grant Trait");
            Run("Confirm", "Confirm");
            Assert.Equal(traits + 1, current.SkillManager.Traits.Count);
            Cheat("Gain Perk");
            Run("Confirm");
            Assert.Single(current.Stats.Perks);
            Cheat("Grant Artifact");
            Run("Confirm");
            Assert.Equal(consumables + 1, InventoryManager.Instance.Consumables.Count);
            Cheat("Add (De)Buff(s) To Player");
            Pick(cheats.BuffAddMenu.MenuList, "Power");
            Assert.All(combat.PlayerMonsters, x => Assert.Contains(x.BuffManager.Buffs, b => b.Buff.Name == "Power"));
            Cheat("Add Buff To Monster");
            Pick(cheats.CheatMonsterMenu.MenuList, enemy.Name + " - Enemy - 3");
            Pick(cheats.BuffAddMenu.MenuList, "Weakness");
            Assert.Contains(enemy.BuffManager.Buffs, b => b.Buff.Name == "Weakness");
            Cheat("Set Next Combat Level");
            Pick(cheats.ValueMenu.MenuList, "4");
            Assert.Equal(4, PrototypeScript.Instance.CurrentLevel);
            Cheat("Kill Monster");
            Pick(cheats.CheatMonsterMenu.MenuList, enemy.Name + " - Enemy - 3");
            Run("wait 120");
            Assert.DoesNotContain(enemy, combat.Enemies);
            Assert.False(cheats.IsOpen);
        }

        [Fact]
        public void CombatRecordingIsSetUpExportedImportedAndFought()
        {
            string file = Path.Combine(Path.GetTempPath(), "recording-" + Path.GetRandomFileName() + ".json");
            Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, file);
            try
            {
                OpenCombatRecorder();
                Assert.True(SceneManager.GetSceneByName(ToolsSetup.CombatRecorderScene).isLoaded);
                // Set Aether Amounts: Player Fire 3 (the first slider, Navigate right three times)
                Run("CheatsUtilityControl", "Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "Navigate 1 0", "Navigate 1 0", "Navigate 1 0", "Confirm", "wait 30");
                Assert.Equal(3, CombatController.Instance.PlayerAether.Aether.Fire);

                // Choose Background shows the picked one alone
                Cheat("Choose Background");
                Pick(UIController.Instance.Cheats.CombatBackgroundSelection.MenuList, "Background Pilgrimage Path");
                Assert.NotNull(GameObject.Find("Background Pilgrimage Path"));
                Assert.Null(GameObject.Find("Background Pilgrim's Rest"));

                // Set Monsters applies the teams when its menu closes; closing the cheat menu right after opens no menu for a replaced monster
                Cheat("Set Monsters");
                Assert.DoesNotContain(Run("wait 20", "Cancel", "wait 30", "Cancel", "wait 300"), line => line.StartsWith("Exception"));

                // Export Setup writes the JSON file; the user edits the third enemy's health in it and leaves a player monster out
                Run("CheatsUtilityControl", "Navigate 0 -1", "Confirm", "wait 10");
                CombatRecordingSetup setup = CombatRecordingSetup.FromJson(File.ReadAllText(file));
                Assert.Equal(3, setup.PlayerAether.Fire);
                Assert.Equal(1, setup.BackgroundIndex);
                Assert.Equal(CombatContent.EnemyMonsters[0].GetComponent<Monster>().ID, setup.EnemyMonsters[0].ID);
                setup.EnemyMonsters[2].CurrentHealth = 5;
                setup.PlayerMonsters = setup.PlayerMonsters.Take(2).ToArray();
                setup.PlayerAether.Water = 2;
                File.WriteAllText(file, setup.ToJson());

                // Import Setup restarts the fight with the file's values, two player monsters against three enemies; a Confirm
                // meanwhile acts on none of the replaced monsters' actions
                Assert.DoesNotContain(Run("CheatsUtilityControl", "Confirm", "Confirm", "wait 300"), line => line.StartsWith("Exception"));
                Monster enemy = CombatController.Instance.Enemies.First(x => x.ID == setup.EnemyMonsters[2].ID);
                Assert.Equal(5, enemy.CurrentHealth);
                Assert.Equal(2, CombatController.Instance.PlayerAether.Aether.Water);
                Assert.Equal(2, CombatController.Instance.PlayerMonsters.Count);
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

        /// <summary>Picks the entry with this text in the open list (Navigate down to it, Confirm).</summary>
        private static void Pick(MenuList list, string text)
        {
            int index = list.List.FindIndex(item => item.Text.text == text);
            Assert.True(index >= 0, text + " is not listed");
            Run(Down(index).Append("Confirm").ToArray());
        }

        /// <summary>Opens the cheat menu and picks the named cheat.</summary>
        private static void Cheat(string name)
        {
            Run("CheatsUtilityControl");
            Pick(UIController.Instance.Cheats.MenuList, name);
        }

        [Fact]
        public void CheatMenuInARunMakesEachChangeItNames()
        {
            TestGame.Boot();
            // Pilgrim's Rest: pick the first starter (no nickname), walk up to the portal and start a run with it
            Run("Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300", "Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400");
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            CheatMenu cheats = UIController.Instance.Cheats;
            int gold = InventoryManager.Instance.Gold;
            int crystals = ProgressManager.Instance.AetherCrystals;
            int metaUpgrades = ProgressManager.Instance.UnlockedMetaUpgrades.Count;
            int consumables = InventoryManager.Instance.Consumables.Count;

            // Cancelling Adjust Monster Groups (under Open Recording Tools) goes back to the cheat list, whose Cancel closes it
            Cheat("Open Recording Tools");
            Pick(cheats.ExplorationRecordingToolsMenu, "Adjust Monster Groups");
            Run("Cancel", "Cancel");
            Assert.False(cheats.IsOpen);
            Cheat("Infinite Money");
            Assert.Equal(gold + 1000000, InventoryManager.Instance.Gold);
            Cheat("Gain Aether Crystals");
            Pick(cheats.ValueMenu.MenuList, "2");
            Assert.Equal(crystals + 2, ProgressManager.Instance.AetherCrystals);
            Cheat("Gain Metaupgrade (Passives)");
            Run("Confirm");
            Assert.Equal(metaUpgrades + 1, ProgressManager.Instance.UnlockedMetaUpgrades.Count);
            Cheat("Get a Soul according Memento");
            Monster galewing = CombatContent.EnemyMonsters.Select(x => x.GetComponent<Monster>()).First(x => x.Name == "Galewing");
            Assert.False(InventoryManager.Instance.OwnsMonsterMemento(galewing, EMonsterShift.Normal));
            Pick(cheats.CheatMementoMenu.MenuList, "Memento of Galewing");
            Assert.True(InventoryManager.Instance.OwnsMonsterMemento(galewing, EMonsterShift.Normal));
            Cheat("Grant Artifact");
            Run("Confirm");
            Assert.Equal(consumables + 1, InventoryManager.Instance.Consumables.Count);

            MapBubble bubble = LevelGenerator.Instance.Map.MapBubble;
            Cheat("Progress to Next Bubble");
            Run("Confirm", "wait 400");
            Assert.NotSame(bubble, LevelGenerator.Instance.Map.MapBubble);

            // Gain XP levels the first monster up; at its skill choice the cheat menu shows the weights of the offered skills
            Cheat("Gain XP");
            Pick(cheats.ValueMenu.MenuList, "2");
            Run("wait 200", "Confirm", "wait 120");
            Cheat("Show Weights");
            Assert.Same(MonsterManager.Instance.Active[0], cheats.SkillWeightMenu.monster);
            Assert.NotEmpty(cheats.SkillWeightMenu.MenuList.List);
            Assert.All(cheats.SkillWeightMenu.MenuList.List, x => Assert.Matches(@"^[\d.]+\t\w", x.Text.text));
            Run("Cancel", "Cancel", "Confirm", "wait 200");
            for (int i = 0; i < 3 && UIController.Instance.PostCombatMenu.IsOpen; i++)
                Run("Confirm", "wait 120");
            Assert.False(UIController.Instance.PostCombatMenu.IsOpen);

            // Gain Equipment shows a new item; there the cheat menu picks another one and adds an affix to it
            Cheat("Gain Equipment");
            MonsterSelectMenu equipmentMenu = UIController.Instance.MonsterSelectMenu;
            Assert.True(equipmentMenu.IsOpen);
            Equipment picked = ItemManager.Instance.GetEquipmentWithRarities()[1];
            Cheat("Select Equipment");
            Pick(cheats.EquipmentMenu.MenuList, picked.GetName());
            Assert.Same(picked, equipmentMenu.NewEquipmentInstance.Equipment);
            int affixes = equipmentMenu.NewEquipmentInstance.Affixes.Count;
            Cheat("Add Affix");
            Assert.DoesNotContain(ItemManager.Instance.GetEquipmentWithRarities()[0].GetName(), GameHost.Screen()); // the closed list stays hidden
            Run("Confirm");
            Assert.Equal(affixes + 1, equipmentMenu.NewEquipmentInstance.Affixes.Count);
            Assert.Contains(picked.GetName(), GameHost.Screen());
        }
    }
}
