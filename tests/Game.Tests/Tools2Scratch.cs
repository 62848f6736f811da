using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class Tools2Scratch
    {
        private readonly ITestOutputHelper o;
        public Tools2Scratch(ITestOutputHelper o) { this.o = o; }

        private List<string> Run(params string[] commands)
        {
            List<string> lines = new List<string>();
            Action<LogType, string> previous = EngineHost.LogSink;
            EngineHost.LogSink = (type, text) => { lines.Add(text); previous(type, text); };
            try { foreach (string c in commands) GameHost.Execute(c); }
            finally { EngineHost.LogSink = previous; }
            foreach (var l in lines) if (l.Contains("xception") || l.Contains("rror")) o.WriteLine("LOG: " + l);
            return lines;
        }

        private List<string> Sub(MenuList list, string name)
        {
            int i = list.List.FindIndex(x => x.Text != null && x.Text.text == name);
            o.WriteLine($"[{name}] at {i} of {list.List.Count} open={list.IsOpen} locked={list.IsLocked}");
            return Run(Enumerable.Repeat("Navigate 0 -1", Math.Max(i, 0)).Append("Confirm").ToArray());
        }

        private List<string> Cheat(string name)
        {
            Run("CheatsUtilityControl");
            return Sub(UIController.Instance.Cheats.MenuList, name);
        }

        private void Dump() { o.WriteLine(string.Join(" | ", GameHost.Screen())); }

        [Fact]
        public void Explore()
        {
            TestGame.Boot();
            Run("Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300");
            Run("Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400");
            o.WriteLine("area " + ExplorationController.Instance.CurrentArea + " scene " + SceneLoader.Instance.CurrentSceneType);
            var cheats = UIController.Instance.Cheats;

            // meta upgrades
            int metas = ProgressManager.Instance.UnlockedMetaUpgrades.Count;
            Cheat("Gain Metaupgrade (Monsters)");
            Dump();
            o.WriteLine("meta list " + cheats.CheatMetaUpgradeMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"metas {metas} -> {ProgressManager.Instance.UnlockedMetaUpgrades.Count}");
            Cheat("Gain Metaupgrade (Passives)");
            o.WriteLine("meta list " + cheats.CheatMetaUpgradeMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"metas {metas} -> {ProgressManager.Instance.UnlockedMetaUpgrades.Count} open={cheats.IsOpen}");
            if (cheats.IsOpen) Run("Cancel", "Cancel");

            // memento
            Cheat("Get a Soul according Memento");
            o.WriteLine("memento list " + cheats.CheatMementoMenu.MenuList.List.Count);
            Dump();
            Run("Confirm", "wait 10");
            o.WriteLine($"open={cheats.IsOpen}");

            // artifact
            int cons = InventoryManager.Instance.Consumables.Count;
            Cheat("Grant Artifact");
            o.WriteLine("cons list " + cheats.ArtifactMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"cons {cons} -> {InventoryManager.Instance.Consumables.Count} open={cheats.IsOpen}");

            // equipment
            Cheat("Gain Equipment");
            Run("wait 60");
            o.WriteLine("msm open " + UIController.Instance.MonsterSelectMenu.IsOpen + " eq " + UIController.Instance.MonsterSelectMenu.NewEquipmentInstance?.Equipment?.GetName());
            Dump();
            Cheat("Select Equipment");
            o.WriteLine("eq list " + cheats.EquipmentMenu.MenuList.List.Count + " " + string.Join(",", cheats.EquipmentMenu.MenuList.List.Select(x => x.Text.text)));
            Run("Navigate 0 -1", "Confirm", "wait 10");
            o.WriteLine("eq now " + UIController.Instance.MonsterSelectMenu.NewEquipmentInstance?.Equipment?.GetName() + " open=" + cheats.IsOpen);
            int aff = UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.Count;
            Cheat("Add Affix");
            o.WriteLine("aff list " + cheats.AffixMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"aff {aff} -> {UIController.Instance.MonsterSelectMenu.NewEquipmentInstance.Affixes.Count} open={cheats.IsOpen}");
            Dump();
        }

        [Fact]
        public void Combat()
        {
            Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", ToolsSetup.CombatPrototypeScene);
            try { TestGame.Boot(); } finally { Environment.SetEnvironmentVariable("GAME_FIRST_SCENE", null); }
            Run("Confirm", "wait 60");
            for (int i = 0; i < 3; i++) Run("Confirm", "wait 30", "Confirm", "wait 120");
            Run("Confirm", "wait 300");
            var cheats = UIController.Instance.Cheats;
            var cc = CombatController.Instance;
            o.WriteLine("current " + cc.CurrentMonster?.Name + " player " + cc.CurrentMonster?.BelongsToPlayer);

            // Set HP for Monster: first player monster -> 5
            Cheat("Set HP for Monster");
            o.WriteLine("mon list " + string.Join(",", cheats.CheatMonsterMenu.MenuList.List.Select(x => x.Text.text)));
            Run("Confirm");
            Sub(cheats.ValueMenu.MenuList, "5");
            o.WriteLine($"hp {cc.PlayerMonsters[0].CurrentHealth} open={cheats.IsOpen}");

            // Change stats for player: stat list -> value
            Cheat("Change Stat(s) for Player");
            o.WriteLine("stat list " + string.Join(",", cheats.MonsterStatsMenu.MenuList.List.Select(x => x.Text.text)));
            int atk = cc.PlayerMonsters[0].Stats.Attack.ValueInt;
            Sub(cheats.MonsterStatsMenu.MenuList, "Attack");
            o.WriteLine("value list " + cheats.ValueMenu.MenuList.List.Count + " open " + cheats.ValueMenu.IsOpen);
            Sub(cheats.ValueMenu.MenuList, "5");
            o.WriteLine($"atk {atk} -> {cc.PlayerMonsters[0].Stats.Attack.ValueInt} open={cheats.IsOpen}");

            // Grant Action
            int skills = cc.CurrentMonster.SkillManager.Actions.Count;
            Cheat("Grant Action");
            o.WriteLine("types " + string.Join(",", cheats.MonsterTypeMenu.MenuList.List.Select(x => x.Text.text)));
            Run("Confirm");
            o.WriteLine("skills " + string.Join(",", cheats.SkillsMenu.MenuList.List.Select(x => x.Text.text)));
            Run("Confirm", "wait 10");
            o.WriteLine($"actions {skills} -> {cc.CurrentMonster.SkillManager.Actions.Count} open={cheats.IsOpen}");

            // Grant Trait
            int traits = cc.CurrentMonster.SkillManager.Traits.Count;
            Cheat("Grant Trait");
            Run("Confirm");
            o.WriteLine("traits " + string.Join(",", cheats.SkillsMenu.MenuList.List.Select(x => x.Text.text)));
            Run("Confirm", "wait 10");
            o.WriteLine($"traits {traits} -> {cc.CurrentMonster.SkillManager.Traits.Count} open={cheats.IsOpen}");

            // Gain Perk
            int perks = cc.CurrentMonster.Stats.Perks.Count;
            Cheat("Gain Perk");
            o.WriteLine("perks " + cheats.AffixMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"perks {perks} -> {cc.CurrentMonster.Stats.Perks.Count} open={cheats.IsOpen}");

            // Artifact
            int cons = InventoryManager.Instance.Consumables.Count;
            Cheat("Grant Artifact");
            Run("Confirm", "wait 10");
            o.WriteLine($"cons {cons} -> {InventoryManager.Instance.Consumables.Count} open={cheats.IsOpen}");

            // Buffs
            Cheat("Add (De)Buff(s) To Player");
            o.WriteLine("buffs " + cheats.BuffAddMenu.MenuList.List.Count);
            Run("Confirm", "wait 10");
            o.WriteLine($"buffs on p0 {cc.PlayerMonsters[0].BuffManager.Buffs.Count} open={cheats.IsOpen}");
            Cheat("Add Buff To Monster");
            Run("Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm");
            Run("Confirm", "wait 10");
            o.WriteLine($"buffs on e0 {cc.Enemies[0].BuffManager.Buffs.Count} open={cheats.IsOpen}");

            // Set next combat level
            Cheat("Set Next Combat Level");
            Sub(cheats.ValueMenu.MenuList, "4");
            o.WriteLine($"level {PrototypeScript.Instance.CurrentLevel} open={cheats.IsOpen}");

            // Kill monster: enemy 0
            int enemies = cc.Enemies.Count;
            Cheat("Kill Monster");
            Run("Navigate 0 -1", "Navigate 0 -1", "Navigate 0 -1", "Confirm", "wait 120");
            o.WriteLine($"enemies {enemies} -> {cc.Enemies.Count} open={cheats.IsOpen}");
            Dump();
        }

        [Fact]
        public void Recorder()
        {
            TestGame.Boot();
            Run("CheatsUtilityControl", "Confirm", "wait 300");
            var cheats = UIController.Instance.Cheats;
            Cheat("Choose Background");
            o.WriteLine("bgs " + string.Join(",", cheats.CombatBackgroundSelection.MenuList.List.Select(x => x.Text.text)));
            Run("Navigate 0 -1", "Confirm", "wait 30");
            o.WriteLine("open=" + cheats.IsOpen);
            Dump();
        }

        [Fact]
        public void Explore2()
        {
            TestGame.Boot();
            Run("Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300");
            Run("Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400");
            var cheats = UIController.Instance.Cheats;
            o.WriteLine("lvl " + MonsterManager.Instance.Active[0].Level + " exp " + MonsterManager.Instance.Active[0].LevelManager.ExpNeededLeft);

            Cheat("Gain XP");
            Sub(cheats.ValueMenu.MenuList, "10");
            Run("wait 200");
            Dump();
            for (int k = 0; k < 4; k++)
            {
                Run("Confirm", "wait 120"); Dump();
                o.WriteLine("postcombat " + UIController.Instance.PostCombatMenu.IsOpen + " weightmon " + cheats.SkillWeightMenu.monster?.Name);
                if (cheats.SkillWeightMenu.monster != null) break;
            }
            Dump();
            Cheat("Show Weights");
            o.WriteLine("weights " + string.Join(",", cheats.SkillWeightMenu.MenuList.List.Select(x => x.Text.text)));
        }
    }
}
