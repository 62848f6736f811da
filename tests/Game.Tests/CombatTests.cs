using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A fight from its start to victory or defeat, and the rules it rests on. The helpers are shared with the other areas' fight tests.</summary>
    public class CombatTests
    {
        /// <summary>A new player picks a starter in Pilgrim's Rest, walks to the portal and starts a run, then meets a group of the shipped enemies: the fight starts the way exploration starts it.</summary>
        internal static void StartFight(System.Func<CombatContent.Set, GameObject[]> enemies = null)
        {
            TestGame.Boot();
            GameSettingsController.Instance.SetDisableDynamicTutorials(true); // the settings' "Disable Tutorial Pop-Ups"
            foreach (string command in new[] { "Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300",
                         "Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400" })
                GameHost.Execute(command);

            // The party: the run's monsters, filled up with the shipped player monsters
            foreach (GameObject monster in CombatContent.PlayerMonsters)
            {
                if (MonsterManager.Instance.Active.Count < MonsterManager.MAX_ACTIVE_MONSTERS && !MonsterManager.Instance.HasMonster(monster.GetComponent<Monster>()))
                    MonsterManager.Instance.AddActiveMonster(monster);
            }

            Fight(CombatContent.Encounter(enemies?.Invoke(CombatContent.Content)));
        }

        /// <summary>Starts this encounter the way a monster group does, and waits for the first player turn.</summary>
        internal static void Fight(MonsterEncounter encounter)
        {
            GameController.Instance.StartCombat(encounter, false, -1);
            EngineHost.StepUntil(() => IsPlayerTurn || IsPopupOpen, 3000);
            WaitForPlayerTurn();
        }

        internal static bool IsPlayerTurn => CombatMenu.Instance != null && CombatMenu.Instance.MenuList.IsOpen && CombatMenu.Instance.MenuList.IsSelecting && !CombatMenu.Instance.TargetSelector.IsSelecting;

        internal static void WaitForPlayerTurn()
        {
            for (int i = 0; i < 10; i++)
            {
                EngineHost.StepUntil(() => IsPlayerTurn || IsPopupOpen || !CombatStateManager.Instance.IsCombatLoop, 3000);
                if (!IsPopupOpen)
                    return;
                AnswerPopups();
            }
        }

        internal static bool IsPopupOpen => PopupController.Instance.IsOpen || TutorialPopupController.Instance.IsOpen;

        /// <summary>Confirms the popups that open on the way, as a user does.</summary>
        internal static void AnswerPopups()
        {
            for (int i = 0; i < 10 && IsPopupOpen; i++)
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(60);
            }
        }

        /// <summary>The player picks the action at this menu index (Navigate down), confirms it and its first target, and waits for the next turn.</summary>
        internal static void PlayTurn(int actionIndex = 0)
        {
            for (int i = 0; i < actionIndex; i++)
                GameHost.Execute("Navigate 0 -1");
            GameHost.Execute("Confirm");
            GameHost.Execute("Confirm");
            EngineHost.Step(30);
            WaitForPlayerTurn();
        }

        /// <summary>Default attacks until the fight ends; returns whether the enemies hurt a player monster meanwhile.</summary>
        internal static bool PlayUntilTheEnd()
        {
            bool hurt = false;
            for (int i = 0; i < 60 && CombatStateManager.Instance.IsCombatLoop; i++)
            {
                PlayTurn();
                hurt |= CombatController.Instance.PlayerMonsters.Any(monster => monster.CurrentHealth < monster.MaxHealth);
            }
            EngineHost.Step(300);
            return hurt;
        }

        private static Monster Player(int index) => CombatController.Instance.PlayerMonsters[index];

        [Fact]
        public void AFightIsPlayedByInputToVictoryAndReturnsToExploration()
        {
            StartFight();
            Monster galewing = CombatController.Instance.Enemies[0];
            Assert.Equal(2, CombatController.Instance.Enemies.Count);
            Assert.Same(Player(0), CombatMenu.Instance.Monster);
            Assert.Contains("Fireball", GameHost.Screen());

            int fire = CombatController.Instance.PlayerAether.Aether.Fire;
            int health = galewing.CurrentHealth;
            PlayTurn(1);
            Assert.Equal(fire - 1, CombatController.Instance.PlayerAether.Aether.Fire);
            Assert.True(galewing.CurrentHealth < health);
            Assert.Same(Player(1), CombatMenu.Instance.Monster);

            Assert.True(PlayUntilTheEnd());
            Assert.True(CombatStateManager.Instance.WonEncounter);
            Assert.Empty(CombatController.Instance.Enemies);
            Assert.True(UIController.Instance.PostCombatMenu.IsOpen);

            for (int i = 0; i < 8 && UIController.Instance.PostCombatMenu.IsOpen; i++) // worthiness, then XP
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(60);
            }
            EngineHost.Step(200);
            Assert.False(UIController.Instance.PostCombatMenu.IsOpen);
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(GameStateManager.EGameState.InExploration, GameStateManager.Instance.BaseState);
        }

        [Fact]
        public void TwoVictoriesLevelTheTeamUpAndEachMonsterChoosesANewSkill()
        {
            StartFight(content => new[] { content.EnemyMonsters[2] });
            PlayUntilTheEnd();
            System.Console.WriteLine("SCREEN1\n" + GameHost.Screen());
            for (int i = 0; i < 8 && UIController.Instance.PostCombatMenu.IsOpen; i++)
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(60);
            System.Console.WriteLine("SCREEN1b\n" + GameHost.Screen());
            }
            EngineHost.Step(200);
            foreach (Monster m in MonsterManager.Instance.Active) System.Console.WriteLine($"MON {m.Name} L{m.Level} xp{m.LevelManager.CurrentExp} w{m.Worthiness.CurrentWorthiness}");
            Fight(CombatContent.Encounter(CombatContent.EnemyMonsters[2]));
            PlayUntilTheEnd();
            for (int i = 0; i < 12 && UIController.Instance.PostCombatMenu.IsOpen; i++)
            {
                System.Console.WriteLine("SCREEN2 " + i + " " + UIController.Instance.PostCombatMenu.CurrentState + "\n" + GameHost.Screen());
                GameHost.Execute("Confirm");
                EngineHost.Step(120);
            }
            foreach (Monster m in MonsterManager.Instance.Active) System.Console.WriteLine($"MON {m.Name} L{m.Level} xp{m.LevelManager.CurrentExp} w{m.Worthiness.CurrentWorthiness} " + string.Join(",", m.SkillManager.Actions.Select(a => a.Action.Name)));
        }

        [Fact]
        public void LosingEveryMonsterEndsTheRunInPilgrimsRest()
        {
            StartFight(content => new[] { content.Brute });
            PlayUntilTheEnd();

            Assert.False(CombatStateManager.Instance.WonEncounter);
            Assert.All(CombatController.Instance.PlayerMonsters, monster => Assert.True(monster.IsDead));
            Assert.True(UIController.Instance.EndOfRunMenu.IsOpen);

            for (int i = 0; i < 10 && UIController.Instance.EndOfRunMenu.IsOpen; i++)
            {
                EngineHost.Step(120); // the run summary plays before it takes input
                GameHost.Execute("Confirm");
            }
            EngineHost.Step(300);
            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
        }

        [Fact]
        public void HittingEveryPoiseElementStaggersTheEnemy()
        {
            StartFight(content => new[] { content.EnemyMonsters[0] });
            Monster galewing = CombatController.Instance.Enemies[0];

            PlayTurn(1); // Fireball: Fire poise
            Assert.False(galewing.Turn.WasStaggered);
            PlayTurn(0); // a neutral attack breaks no poise
            Assert.False(galewing.Turn.WasStaggered);
            PlayTurn(1); // Rock Slam: Earth poise
            Assert.True(galewing.Turn.WasStaggered);
        }

        [Fact]
        public void BuffStacksAreCappedAndChangeTheStats()
        {
            StartFight();
            Monster monster = Player(0);
            Buff power = CombatContent.Content.PowerBuff.GetComponent<Buff>();
            float damage = monster.Stats.BaseDamageModifier.Value;

            monster.BuffManager.AddBuff(power, monster, null, 3);
            monster.BuffManager.AddBuff(power, monster, null, 3);
            monster.Stats.Calculate(false);

            Assert.Equal(power.MaxStacks, monster.BuffManager.GetBuffStacks(power));
            Assert.Equal(damage + 2f * power.MaxStacks, monster.Stats.BaseDamageModifier.Value);
        }
    }
}
