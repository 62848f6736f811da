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
        internal static void StartFight(System.Func<CombatContent.Set, GameObject[]> enemies = null, System.Func<CombatContent.Set, GameObject[]> allies = null)
        {
            TestGame.Boot();
            GameSettingsController.Instance.SetDisableDynamicTutorials(true); // the settings' "Disable Tutorial Pop-Ups"
            // The commands run in this order against whatever screen is open at that moment, so
            // dropping one wait or Confirm moves every later command onto a different screen.
            foreach (string command in new[] { "Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300",
                         "Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400" })
                GameHost.Execute(command);

            // The party: the run's monsters, filled up with the shipped player monsters (or these)
            foreach (GameObject monster in allies?.Invoke(CombatContent.Content) ?? CombatContent.PlayerMonsters.ToArray())
            {
                // The run's own monsters keep the first slots. Candidates only fill free slots up
                // to MAX_ACTIVE_MONSTERS, and a monster already in the party is skipped so none
                // appears twice.
                if (MonsterManager.Instance.Active.Count < MonsterManager.MAX_ACTIVE_MONSTERS && !MonsterManager.Instance.HasMonster(monster.GetComponent<Monster>()))
                    MonsterManager.Instance.AddActiveMonster(monster);
            }

            Fight(CombatContent.Encounter(enemies?.Invoke(CombatContent.Content)));
        }

        /// <summary>Starts this encounter the way a monster group does, and waits for the first player turn.</summary>
        internal static void Fight(MonsterEncounter encounter)
        {
            GameController.Instance.StartCombat(encounter, false, -1);
            // This also stops at a popup so WaitForPlayerTurn can answer it. The result is not
            // checked: if neither happens within 3000 steps, the caller goes on from whatever
            // state combat is in.
            EngineHost.StepUntil(() => IsPlayerTurn || IsPopupOpen, 3000);
            WaitForPlayerTurn();
        }

        /// <summary>
        /// Picking a target does not count as the player's turn, so a turn only counts while the
        /// action list is what takes input.
        /// </summary>
        internal static bool IsPlayerTurn => CombatMenu.Instance != null && CombatMenu.Instance.MenuList.IsOpen && CombatMenu.Instance.MenuList.IsSelecting && !CombatMenu.Instance.TargetSelector.IsSelecting;

        internal static void WaitForPlayerTurn()
        {
            // Each pass waits and then answers popups. It returns once no popup is open, which is
            // also the case when the fight has ended or the wait ran out. After 10 passes it
            // returns even if popups keep opening.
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
            // This sends at most 10 confirms, 60 steps apart, and stops as soon as neither popup
            // kind is open.
            for (int i = 0; i < 10 && IsPopupOpen; i++)
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(60);
            }
        }

        /// <summary>The player picks the action at this menu index (Navigate down), confirms it and its first target, and waits for the next turn.</summary>
        internal static void PlayTurn(int actionIndex = 0)
        {
            // Each Navigate moves one entry down, so index 0 takes the first action. The first
            // Confirm takes the action, the second takes the target the selector starts on.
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
            // Turns are capped at 60. The check runs after every turn rather than once at the end,
            // so a hit that is healed later still counts.
            for (int i = 0; i < 60 && CombatStateManager.Instance.IsCombatLoop; i++)
            {
                PlayTurn();
                hurt |= CombatController.Instance.PlayerMonsters.Any(monster => monster.CurrentHealth < monster.MaxHealth);
            }
            // This gives the end of the fight time to open the post-combat or end-of-run menu that
            // the callers check next.
            EngineHost.Step(300);
            return hurt;
        }

        private static Monster Player(int index) => CombatController.Instance.PlayerMonsters[index];

        [Fact]
        public void AFightIsPlayedByInputToVictoryAndReturnsToExploration()
        {
            StartFight(content => new[] { content.EnemyMonsters[0], content.EnemyMonsters[2] });
            // Enemies keep the order they were given in, so the first enemy is Galewing.
            Monster galewing = CombatController.Instance.Enemies[0];
            Assert.Equal(2, CombatController.Instance.Enemies.Count);
            Assert.Same(Player(0), CombatMenu.Instance.Monster);
            Assert.Contains("Fireball", GameHost.Screen());

            int fire = CombatController.Instance.PlayerAether.Aether.Fire;
            int health = galewing.CurrentHealth;
            // Index 1 is Fireball for the first monster. Its first target is Galewing, and it
            // costs one Fire aether.
            PlayTurn(1);
            Assert.Equal(fire - 1, CombatController.Instance.PlayerAether.Aether.Fire);
            Assert.True(galewing.CurrentHealth < health);
            Assert.Same(Player(1), CombatMenu.Instance.Monster);

            // Jotunn shields another ally with Harden, which also gives it Barrier
            PlayTurn();
            // This takes the third entry of Jotunn's menu. The selector starts on Player(2), the
            // monster acting, so Navigate 0 1 moves the target to another ally.
            foreach (string command in new[] { "Navigate 0 -1", "Navigate 0 -1", "Confirm", "Navigate 0 1" })
                GameHost.Execute(command);
            Monster ally = CombatMenu.Instance.TargetSelector.CurrentTarget;
            Assert.NotSame(Player(2), ally);
            GameHost.Execute("Confirm");
            // Exactly one Barrier stack is expected, so a Harden that stacks twice fails here.
            Assert.True(EngineHost.StepUntil(() => ally.Shield > 0 && ally.BuffManager.GetBuffStacks(Buff(CombatContent.Content.BarrierBuff)) == 1, 600));
            WaitForPlayerTurn();

            // Hexmoth's script: a Wisp for an ally in round 1, Harden on an ally in round 2; Nixe calls a Wisp onto an ally
            Assert.Contains(CombatController.Instance.Enemies, enemy => enemy.AttachedSummons.Count == 1);
            PlayTurn();
            PlayTurn(3);
            Assert.Contains(CombatController.Instance.PlayerMonsters, monster => monster.AttachedSummons.Count == 1);
            GameHost.Execute("Confirm");
            GameHost.Execute("Confirm");
            Assert.True(EngineHost.StepUntil(() => CombatController.Instance.Enemies.Any(enemy => enemy.Shield > 0 && enemy.BuffManager.GetBuffStacks(Buff(CombatContent.Content.BarrierBuff)) == 1), 3000));
            // This gives the enemies' round-2 turns time to run before the party's next turn.
            WaitForPlayerTurn();

            Assert.True(PlayUntilTheEnd());
            Assert.True(CombatStateManager.Instance.WonEncounter);
            Assert.Empty(CombatController.Instance.Enemies);
            Assert.True(UIController.Instance.PostCombatMenu.IsOpen);
            Assert.Equal(MonsterManager.Instance.Active.Count, GameHost.Screen().Count(line => line.EndsWith(" / 300"))); // the team's worthiness

            ContinueAfterTheFight();
            EngineHost.Step(200);
            Assert.False(UIController.Instance.PostCombatMenu.IsOpen);
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(GameStateManager.EGameState.InExploration, GameStateManager.Instance.BaseState);
        }

        /// <summary>Confirms the post-combat menu's pages (worthiness, then XP) until it closes or waits for a level-up choice.</summary>
        internal static void ContinueAfterTheFight()
        {
            // At most 8 pages. The loop also stops once the menu's MenuList opens, since that list
            // is the level-up choice and the caller answers it.
            for (int i = 0; i < 8 && UIController.Instance.PostCombatMenu.IsOpen && !UIController.Instance.PostCombatMenu.MenuList.IsOpen; i++)
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(90);
            }
        }

        [Fact]
        public void TwoVictoriesLevelTheTeamUpAndEachMonsterChoosesANewSkill()
        {
            // Galewing is taken as an ally here, filling the party after the starter.
            StartFight(content => new[] { content.EnemyMonsters[2] }, content => new[] { content.PlayerMonsters[2], content.EnemyMonsters[0] }); // Jotunn and Galewing (Wind)
            PlayUntilTheEnd();
            ContinueAfterTheFight();
            Monster cherufe = MonsterManager.Instance.Active[0];
            int worthiness = cherufe.Worthiness.CurrentWorthiness;
            Assert.Equal((1, 1), (cherufe.Level, cherufe.LevelManager.CurrentExp)); // a regular fight of tier 1: 1 of the 2 XP level 1 needs
            Assert.True(worthiness > 0);

            Fight(CombatContent.Encounter(CombatContent.EnemyMonsters[2])); // the zone's next monster group
            PlayUntilTheEnd();
            ContinueAfterTheFight();
            Assert.True(cherufe.Worthiness.CurrentWorthiness > worthiness);
            // Each tier-1 fight gives 1 XP, and 1 + 1 = 2 is what level 1 needs, so all three
            // monsters reach level 2 after the same fight.
            Assert.All(MonsterManager.Instance.Active, monster => Assert.Equal(2, monster.Level));

            SkillSelectMenu choice = UIController.Instance.PostCombatMenu.SkillSelectMenu;
            for (int i = 0; i < 3; i++) // one "Level Up!" entry per monster: Confirm opens its choice of three new actions
            {
                GameHost.Execute("Confirm");
                EngineHost.Step(30);
                Assert.True(choice.IsOpen);
                Assert.Contains("Choose a new Action", GameHost.Screen());
                // The offered skills come from the tooltips. The first one's Owner is the monster
                // whose choice is open.
                SkillInstance[] offered = choice.SkillTooltips.Select(tooltip => (SkillInstance)tooltip.GetComponent<MenuListItem>().Displayable).ToArray();
                Monster monster = offered[0].Owner;
                Assert.Equal(3, offered.Select(skill => skill.Skill).Distinct().Count());
                Assert.DoesNotContain(offered, skill => monster.SkillManager.Actions.Any(known => known.Skill == skill.Skill));

                // Confirm takes the first offered skill, which the asserts below expect to be
                // learned.
                GameHost.Execute("Confirm");
                EngineHost.Step(30);
                if (monster.Name == "Jotunn") // four actions already: the new one replaces one he picks
                {
                    Assert.True(choice.SkillReplaceMenu.IsOpen);
                    GameHost.Execute("Confirm");
                    EngineHost.Step(30);
                    // The replace menu starts on Rock Slam, so the default Confirm drops it.
                    Assert.DoesNotContain(monster.SkillManager.Actions, known => known.Action.Name == "Rock Slam");
                }
                Assert.Contains(monster.SkillManager.Actions, known => known.Skill == offered[0].Skill);
                Assert.False(choice.IsOpen);
            }

            ContinueAfterTheFight();
            EngineHost.Step(200);
            Assert.False(UIController.Instance.PostCombatMenu.IsOpen);
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
        }

        [Fact]
        public void LosingEveryMonsterEndsTheRunInPilgrimsRest()
        {
            // The Brute alone is meant to beat the whole party. PlayUntilTheEnd stops when the
            // combat loop ends, won or lost.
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

            // The three calls are the three party monsters' turns in order, so the same index 1 is
            // Fireball for the first and Rock Slam for the third.
            PlayTurn(1); // Fireball: Fire poise
            Assert.False(galewing.Turn.WasStaggered);
            PlayTurn(0); // a neutral attack breaks no poise
            Assert.False(galewing.Turn.WasStaggered);
            PlayTurn(1); // Rock Slam: Earth poise
            // Staggering needs both Fire and Earth poise broken. Neither alone nor the neutral
            // attack sets WasStaggered.
            Assert.True(galewing.Turn.WasStaggered);
        }

        /// <summary>A hit of this base damage and element from the attacker's default attack, as an action's damage queue deals it; returns the damage.</summary>
        private static float Hit(Monster attacker, Monster target, int damage, EElement element)
        {
            // Actions[0] is taken as the default attack. Its damage queue is built directly, so no
            // turn passes.
            BaseAction attack = attacker.SkillManager.Actions[0].Action;
            return new DamageQueueItem(attacker, target, damage, new System.Collections.Generic.List<EElement> { element }, attack).HitTargetMonster(attack);
        }

        private static Buff Buff(GameObject prefab) => prefab.GetComponent<Buff>();

        [Fact]
        public void BuffsExpireAndChangeTheDamageWithTheElementBonusesUpToTheirCap()
        {
            StartFight();
            CombatContent.Set content = CombatContent.Content;
            Monster cherufe = Player(0), mudgrub = CombatController.Instance.Enemies[1];

            // Damage: base + the attacker's damage bonus (Ferocity +2) and its bonus for the hit's element (Kindled: Fire +3),
            // + the target's damage taken (Frail +2 a stack) - its defense (Barrier +2 a stack), at least 1
            cherufe.SkillManager.LearnSkill(content.Types[0].Traits.First(trait => trait.Name == "Kindled"));
            // Calculate follows every change to traits or buffs, so the hits below see the new
            // stats.
            cherufe.Stats.Calculate(false);
            // 1 base + Ferocity 2 = 3. Kindled only adds to Fire hits.
            Assert.Equal(3f, Hit(cherufe, mudgrub, 1, EElement.Earth));
            // 1 base + Ferocity 2 + Kindled 3 = 6.
            Assert.Equal(6f, Hit(cherufe, mudgrub, 1, EElement.Fire));
            cherufe.BuffManager.AddBuff(Buff(content.PowerBuff), cherufe, null, 3);
            cherufe.BuffManager.AddBuff(Buff(content.PowerBuff), cherufe, null, 3);
            mudgrub.BuffManager.AddBuff(Buff(content.ArmorBreakDebuff), cherufe, null, 1);
            cherufe.Stats.Calculate(false);
            mudgrub.Stats.Calculate(false);
            // Two adds of 3 stacks give 5 rather than 6, because Power stacks are capped at 5.
            Assert.Equal(5, cherufe.BuffManager.GetBuffStacks(Buff(content.PowerBuff)));
            // Power gives +2 a stack: 5 stacks add 10, and one Frail stack adds 2.
            Assert.Equal(1f + 2f + 10f + 2f, Hit(cherufe, mudgrub, 1, EElement.Earth));
            mudgrub.BuffManager.RemoveBuff(Buff(content.ArmorBreakDebuff), -1);
            cherufe.BuffManager.RemoveBuff(Buff(content.PowerBuff), -1);
            mudgrub.BuffManager.AddBuff(Buff(content.BarrierBuff), mudgrub, null, 5);
            cherufe.Stats.Calculate(false);
            mudgrub.Stats.Calculate(false);
            // 1 + Ferocity 2 - Barrier 5 × 2 = -7, raised to the floor of 1.
            Assert.Equal(1f, Hit(cherufe, mudgrub, 1, EElement.Earth));
            mudgrub.BuffManager.RemoveBuff(Buff(content.BarrierBuff), -1);

            // Force lasts for the monster's next action, Dodge until its next turn
            cherufe.BuffManager.AddBuff(Buff(content.ForceBuff), cherufe);
            cherufe.BuffManager.AddBuff(Buff(content.DodgeBuff), cherufe);
            PlayTurn();
            // Cherufe's action uses up Force. Dodge stays while the rest of the round is played.
            Assert.Equal((0, 1), (cherufe.BuffManager.GetBuffStacks(Buff(content.ForceBuff)), cherufe.BuffManager.GetBuffStacks(Buff(content.DodgeBuff))));
            PlayTurn();
            PlayTurn();
            // Three turns make one full round. The last one lets the enemies act and brings
            // Cherufe's next turn, where Dodge is gone.
            Assert.Same(cherufe, CombatMenu.Instance.Monster);
            Assert.Equal(0, cherufe.BuffManager.GetBuffStacks(Buff(content.DodgeBuff)));
        }

        [Fact]
        public void EachRoundThePartyActsInOrderThenTheEnemiesDoWhatTheirAIPicked()
        {
            StartFight();
            CombatController combat = CombatController.Instance;
            Monster galewing = combat.Enemies[0], mudgrub = combat.Enemies[1];

            // the party in its order, then the enemies (in random order), each with the first scripted action its aether allows
            Assert.Equal(combat.PlayerMonsters, combat.Timeline.TurnOrder.Take(3));
            // Enemy order is random, so both sides are sorted by name before comparing.
            Assert.Equal(combat.Enemies.OrderBy(x => x.Name), combat.Timeline.TurnOrder.Skip(3).OrderBy(x => x.Name));
            Assert.Equal(("Gust", "Rock Slam"), (galewing.AI.PickedAction.Action.Name, mudgrub.AI.PickedAction.Action.Name));
            Assert.NotSame(galewing.AI.PickedTarget, mudgrub.AI.PickedTarget); // attacks spread over the party

            // without the aether for its spell, the AI falls back to the default attack
            Aether aether = new Aether(combat.EnemyAether.Aether);
            combat.EnemyAether.Aether.Set(EElement.Wind, 0);
            // The picked list is cleared first, so PickAction chooses again under the changed
            // aether.
            galewing.AI.PickedActionList.Clear();
            galewing.AI.PickAction();
            Assert.Equal("Attack", galewing.AI.PickedAction.Action.Name);
            // The aether is restored and the pick made again, so Galewing's turn this round uses
            // its real action and target.
            combat.EnemyAether.Aether.Set(aether);
            galewing.AI.PickedActionList.Clear();
            galewing.AI.PickAction();
            Monster target = (Monster)galewing.AI.PickedTarget;

            int health = target.CurrentHealth;
            PlayTurn();
            PlayTurn();
            PlayTurn(); // the enemies act, then round 2 starts with the party again
            // Round 2 can only start after both enemies have acted.
            Assert.Equal(2, combat.Timeline.CurrentRound);
            Assert.Same(Player(0), CombatMenu.Instance.Monster);
            Assert.True(target.CurrentHealth < health);
        }
    }
}
