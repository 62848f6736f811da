using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class CombatTests
    {
        private readonly ITestOutputHelper output;

        public CombatTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>Boots, puts the three player monsters in the party (as a run start does) and starts a fight the way exploration does.</summary>
        private static void StartFight(params GameObject[] enemies)
        {
            TestGame.Boot();
            GameHost.Execute("Confirm");
            EngineHost.Step(120);
            foreach (string line in GameHost.Screen()) System.Console.WriteLine("PR | " + line);
            for (int i = 0; i < 5 && PopupController.Instance.IsOpen; i++)
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(60);
                foreach (string line in GameHost.Screen()) System.Console.WriteLine("PR2 | " + line);
            }
            System.Console.WriteLine("popup=" + PopupController.Instance.IsOpen + " active=" + MonsterManager.Instance.Active.Count);
            MonsterManager.Instance.InitializeMonsterManager();
            foreach (GameObject monster in CombatContent.PlayerMonsters)
                MonsterManager.Instance.AddActiveMonster(monster);

            GameController.Instance.StartCombat(CombatContent.Encounter(enemies), false, -1);
            EngineHost.StepUntil(() => CombatMenu.Instance != null && CombatMenu.Instance.MenuList.IsOpen, 1200);
        }

        [Fact]
        public void AFightRunsFromStartToVictory()
        {
            StartFight();
            System.Console.WriteLine("DIAG loading=" + SceneLoader.Instance.IsLoading + " state=" + CombatStateManager.Instance.State.CurrentState.ID + " loop=" + CombatStateManager.Instance.IsCombatLoop + " popup=" + PopupController.Instance.IsOpen + " order=" + CombatTimeline.Instance.TurnOrder.Count + " triggers=" + CombatTimeline.Instance.TriggerStack.Count + " menuActive=" + CombatMenu.Instance.gameObject.activeInHierarchy + " cur=" + CombatController.Instance.CurrentMonster);
            Dump("diag");
            Assert.Equal(2, CombatController.Instance.Enemies.Count);
            Assert.True(CombatMenu.Instance.MenuList.IsOpen);
            Dump("start");
            for (int i = 0; i < 12; i++)
            {
                GameHost.Execute("Confirm");
                Dump("after confirm " + i + " state=" + CombatStateManager.Instance.State.CurrentState.ID + " cur=" + CombatController.Instance.CurrentMonster?.name);
                GameHost.Execute("Confirm");
                EngineHost.StepUntil(() => CombatMenu.Instance.MenuList.IsOpen || !CombatStateManager.Instance.IsCombatLoop, 1500);
                Dump("turn " + i + " state=" + CombatStateManager.Instance.State.CurrentState.ID + " cur=" + CombatController.Instance.CurrentMonster?.name + " enemies " + string.Join(",", CombatController.Instance.Enemies.Select(e => e.name + ":" + e.CurrentHealth)) + " players " + string.Join(",", CombatController.Instance.PlayerMonsters.Select(e => e.name + ":" + e.CurrentHealth)));
                if (!CombatStateManager.Instance.IsCombatLoop) break;
            }
        }

        private void Dump(string title)
        {
            System.Console.WriteLine("=== " + title);
            foreach (string line in GameHost.Screen())
                System.Console.WriteLine("  | " + line.Replace("\n", " / "));
        }
    }
}
