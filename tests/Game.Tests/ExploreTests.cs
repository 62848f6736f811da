/*
 * Tests that drive the game the way a player would and check exploration: Pilgrim's Rest, starting
 * a run, chests, breakables, fights, exits, rest site, tutorial, seeded generation, reachability,
 * the secret room, heights and save-and-continue. Commands go through GameHost.Execute, held input
 * through InputHost, and time passes only through EngineHost.Step. Results are read back from the
 * game's singleton Instance objects. Most tests first call StartRun, so that
 * LevelGenerator.Instance.Map and the encounter groups belong to the first generated zone.
 * Generate then reseeds and rebuilds that map in place.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests share no fields. Each one rebuilds its state from TestGame.Boot through the helpers
    /// below, so the order of the facts does not matter.
    /// </summary>
    public class ExploreTests
    {
        /// <summary>A new player enters Pilgrim's Rest from the main menu and picks the first starter (no nickname).</summary>
        private static void EnterPilgrimsRest()
        {
            TestGame.Boot();
            // The commands run in sequence, and the wait entries give the menus and scene loads
            // frames to finish before the next input. Changing this list changes which menu entry
            // each Confirm lands on.
            foreach (string command in new[] { "Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300" })
                GameHost.Execute(command);
        }

        /// <summary>
        /// Starts a run as a user does: walk up to the portal, Interact, pick the soulbonded starter and confirm;
        /// after the start animation the first zone of the first area is loaded and generated.
        /// </summary>
        private static GeneratedMap StartRun()
        {
            EnterPilgrimsRest();
            // Walking up for 50 frames from the spawn puts the run's portal in focus, as the first
            // test asserts. The Interact below then opens the monster shrine menu, and the two
            // Confirms start the run.
            Walk(Vector2.up, 50);
            foreach (string command in new[] { "Interact", "Confirm", "Confirm", "wait 400" })
                GameHost.Execute(command);
            // The map is read only after the 400-frame wait, so it is the newly generated first
            // zone and not the Pilgrim's Rest scene.
            return LevelGenerator.Instance.Map;
        }

        /// <summary>
        /// Movement comes from holding the Move action for a number of frames. The direction is a
        /// unit stick vector, so the distance covered depends on frame count and not on a target
        /// point.
        /// </summary>
        private static void Walk(Vector2 direction, int frames)
        {
            InputHost.Hold("Move", direction);
            EngineHost.Step(frames);
            InputHost.Release("Move");
            // The two extra frames let the release take effect before the caller issues its next
            // command, so a following Interact or Dash does not run while still moving.
            EngineHost.Step(2);
        }

        /// <summary>Walks the player to the reachable cell nearest to the point at that distance below the target.</summary>
        private static void WalkBelow(Component target, float distance)
        {
            // The target is approached from below, so a short Walk up afterwards faces the player
            // toward it and brings it into interaction focus.
            TestGame.WalkTo(target.transform.position + new Vector3(0f, -distance, 0f));
        }

        /// <summary>The portal that the generated level kept (of the ones placed, those without a zone to lead to are removed).</summary>
        private static ExitInteractable LevelExit()
        {
            // The predicate skips null entries in ExitInteractables. Single throws if no exit is
            // left or more than one is, so this also asserts that exactly one exit was kept.
            return LevelGenerator.Instance.PropGenerator.ExitInteractables.Single(exit => exit != null).GetComponent<ExitInteractable>();
        }

        /// <summary>Walks up to an exit portal and takes it.</summary>
        private static void TakeExit(ExitInteractable exit)
        {
            // The player stops 20 units below the portal and faces it with a 5-frame walk up. The
            // Assert.Same makes sure Interact acts on this exit and not on another focused object.
            TestGame.WalkTo(exit.transform.position + new Vector3(0f, -20f, 0f));
            Walk(Vector2.up, 5);
            Assert.Same(exit, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            // The 400 frames cover the transition into the next scene, whether that is another
            // zone or the rest site.
            EngineHost.Step(400);
        }

        [Fact]
        public void ConfirmEntersPilgrimsRestWhereThePlayerWalksToThePortal()
        {
            EnterPilgrimsRest();

            Assert.Equal(ESceneType.PilgrimsRest, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(EArea.PilgrimsRest, ExplorationController.Instance.CurrentArea);
            // Right after entering, the player stands exactly on the spawn point, which the later
            // walk is measured against.
            Assert.Equal(PilgrimsRestScript.Instance.PlayerSpawnPoint.position, PlayerMovementController.Instance.transform.position);
            Assert.True(GameStateManager.Instance.IsExploring);

            Walk(Vector2.up, 50);
            NextAreaInteractable portal = Object.FindObjectOfType<NextAreaInteractable>();
            // After 50 frames of walking up, the player must be more than 80 units north of the
            // spawn. This is the same walk that StartRun relies on to reach the portal.
            Assert.True(PlayerMovementController.Instance.transform.position.y > PilgrimsRestScript.Instance.PlayerSpawnPoint.position.y + 80f);
            Assert.Same(portal, PlayerInteractionController.Instance.GetFocusedInteractable);

            GameHost.Execute("Interact");
            // Interacting with the portal locks the player while the shrine menu is open.
            Assert.True(PlayerMovementController.Instance.PlayerLocked);
            Assert.True(UIController.Instance.MonsterShrineMenu.IsOpen);
        }

        [Fact]
        public void StartingARunGeneratesTheFirstZoneAndPlacesThePlayer()
        {
            GeneratedMap map = StartRun();

            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(EArea.PilgrimagePath, ExplorationController.Instance.CurrentArea);
            Assert.Equal(ExploreBiome.PilgrimagePath.MapBubbles[0], map.MapBubble);
            Assert.Single(MonsterManager.Instance.Active);
            // The zone has at least as many areas as the map bubble's path length, and its entry
            // and exit are different areas.
            Assert.True(map.AllAreas.Count >= map.MapBubble.PathLength);
            Assert.NotSame(map.EntryArea, map.ExitArea);
            Assert.Equal(map.MapBubble.EncounterCount, ExplorationController.Instance.EncounterGroups.Count);
            // Each encounter group has exactly two overworld monsters, and there are as many
            // groups as the bubble's encounter count.
            Assert.All(ExplorationController.Instance.EncounterGroups, group => Assert.Equal(2, group.OverworldMonsters.Count));
            // Exits removed during generation stay as null entries, so only the non-null ones are
            // counted.
            Assert.Single(LevelGenerator.Instance.PropGenerator.ExitInteractables, exit => exit != null);
            Assert.NotEmpty(map.ChestInteractables);
            Assert.NotNull(map.MerchantInteractable);
            Assert.True(LevelGenerator.Instance.GroundTilemap.HasTile(map.EntryPosition));

            // The player's world position is turned into a data cell. That cell must be accessible
            // and belong to the entry area, which shows the player was placed at the entry.
            Vector3Int playerCell = map.WorldPositionToDataPosition(PlayerMovementController.Instance.transform.position);
            Assert.True(map.GetPositionDataViaDataPosition(playerCell).IsAccessible());
            Assert.Same(map.EntryArea, map.GetPositionDataViaDataPosition(playerCell).Area);
            Assert.True(PlayerFollower.Instance.gameObject.activeSelf);
            Assert.True(GameStateManager.Instance.IsExploring);

            // a run started at the portal begins with the start items and a monster shrine whose mementos were rolled
            Assert.Equal(3, InventoryManager.Instance.MonsterSouls);
            Assert.Contains(InventoryManager.Instance.Consumables, c => c.Consumable == ItemManager.Instance.GetCaptureAction());
            Assert.NotEmpty(((MonsterShrineTrigger)map.MonsterShrine).ShrineSpecificSouls);

            Vector3 before = PlayerMovementController.Instance.transform.position;
            // Twenty frames of walking right must move the player, which shows that control is not
            // locked after the start animation.
            Walk(Vector2.right, 20);
            Assert.NotEqual(before, PlayerMovementController.Instance.transform.position);
        }

        [Fact]
        public void InteractingWithAChestGivesItsLoot()
        {
            GeneratedMap map = StartRun();
            // The first chest whose object is active in the hierarchy is picked, because inactive
            // chests are skipped.
            ChestInteractible chest = map.ChestInteractables.OfType<ChestInteractible>().First(c => c.gameObject.activeInHierarchy);
            WalkBelow(chest, 20f);
            Walk(Vector2.up, 5);
            Assert.Same(chest, PlayerInteractionController.Instance.GetFocusedInteractable);
            // The consumable count is taken before Interact so the gain can be checked.
            int items = InventoryManager.Instance.Consumables.Count;

            GameHost.Execute("Interact");
            EngineHost.Step(60);

            Assert.True(chest.WasUsedUp);
            Assert.Equal(LootDropTable.Reward.Artifact, chest.SelectedLoot.LootRewards[0].RewardType); // this chest holds an item, not gold
            // Opening the chest adds exactly one consumable and leaves the game in exploring
            // state.
            Assert.Equal(items + 1, InventoryManager.Instance.Consumables.Count);
            Assert.True(GameStateManager.Instance.IsExploring);
        }

        [Fact]
        public void DashingBreaksAPotAndInteractBreaksACrystalAndOpensTheShrine()
        {
            StartRun();
            List<BreakableInteraction> breakables = LevelGenerator.Instance.PropGenerator.GeneratedBreakableObjects;
            // Single asserts that the first zone has exactly one breakable of each break mode.
            BreakableInteraction pot = breakables.Single(b => b.BreakMode == BreakableInteraction.EBreakMode.HasToDash);
            BreakableInteraction crystal = breakables.Single(b => b.BreakMode == BreakableInteraction.EBreakMode.Any);

            // Interact can't break the pot; a dash into it (from a side with free ground) does, and the dash goes further than walking
            GeneratedMap map = LevelGenerator.Instance.Map;
            Vector3Int cell = map.WorldPositionToDataPosition(pot.transform.position);
            // This takes the first of down, up, left or right where both the neighbour cell and
            // the cell two steps away are accessible. First throws if no side has both free.
            Vector3Int side = new[] { Vector3Int.down, Vector3Int.up, Vector3Int.left, Vector3Int.right }.First(d =>
                map.TryGetPositionDataViaDataPosition(cell + d, out PositionData near) && near.IsAccessible()
                && map.TryGetPositionDataViaDataPosition(cell + 2 * d, out PositionData far) && far.IsAccessible());
            // towards points from the standing cell back to the pot. For example, side = (0,-1)
            // gives towards (0,1): the player stands two tiles below the pot and dashes up.
            Vector2 towards = new Vector2(-side.x, -side.y);
            TestGame.WalkTo(TestGame.TileCenter(map, cell + 2 * side));
            // Interact is tried first to show it leaves the pot intact. Only the dash breaks it.
            GameHost.Execute("Interact");
            Assert.False(pot.WasUsedUp);
            Vector3 start = PlayerMovementController.Instance.transform.position;
            // Move is held during the Dash so the dash has a direction. The pot is already used up
            // right after the command, before any extra frames are stepped.
            InputHost.Hold("Move", towards);
            GameHost.Execute("Dash");
            InputHost.Release("Move");
            Assert.True(pot.WasUsedUp);
            // The displacement along towards must exceed 40 units, which is longer than walking
            // would cover in the same time.
            Assert.True(Vector2.Dot(PlayerMovementController.Instance.transform.position - start, towards) > 40f);
            EngineHost.Step(120);
            // After the pot breaks, 120 frames are stepped, and the player's gold is above zero.
            Assert.True(InventoryManager.Instance.Gold > 0);

            WalkBelow(crystal, 20f);
            Walk(Vector2.up, 5);
            // The aether crystal count is recorded before Interact so the gain from the crystal
            // can be seen.
            int aether = ProgressManager.Instance.AetherCrystals;
            GameHost.Execute("Interact");
            EngineHost.Step(120);
            Assert.True(crystal.WasUsedUp);
            Assert.True(ProgressManager.Instance.AetherCrystals > aether);

            MonsterShrineTrigger shrine = (MonsterShrineTrigger)LevelGenerator.Instance.Map.MonsterShrine;
            // The shrine is approached from 30 units below rather than 20, then faced with a short
            // walk up.
            WalkBelow(shrine, 30f);
            Walk(Vector2.up, 5);
            Assert.Same(shrine, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(200);
            Assert.True(UIController.Instance.MonsterShrineMenu.IsOpen);
        }

        [Fact]
        public void WalkingIntoAMonsterGroupStartsItsFight()
        {
            StartRun();
            MonsterGroup group = ExplorationController.Instance.EncounterGroups[0];
            // The monster roams, so WalkTo is repeated up to 10 times toward its current position.
            // The loop stops as soon as exploring ends, meaning contact started the fight.
            for (int i = 0; i < 10 && GameStateManager.Instance.IsExploring; i++)
                TestGame.WalkTo(group.OverworldMonsters[0].transform.position);
            // The position at contact is recorded, and the player is expected to stand here again
            // after the fight.
            Vector3 position = PlayerMovementController.Instance.transform.position;
            EngineHost.Step(200);

            Assert.Equal(ESceneType.Combat, SceneLoader.Instance.CurrentSceneType);
            Assert.True(group.GetComponentInChildren<MonsterGroupTrigger>(true).StartedCombat);
            Assert.Same(group.EncounterData, CombatController.Instance.CurrentEncounter);

            // the first turn's tutorial popup takes the input alone: Navigate doesn't move the combat menu beneath it, and the
            // Confirm that closes it picks no action
            Assert.True(EngineHost.StepUntil(() => TutorialPopupController.Instance.IsOpen, 3000));
            GameSettingsController.Instance.SetDisableDynamicTutorials(true); // the settings' "Disable Tutorial Pop-Ups"
            EngineHost.Step(30);
            // Navigate is sent while the popup is open. The menu index staying 0 afterwards shows
            // the popup took that input.
            GameHost.Execute("Navigate 0 -1");
            CombatTests.AnswerPopups();
            Assert.Equal(0, CombatMenu.Instance.MenuList.CurrentIndex);
            Assert.False(CombatMenu.Instance.TargetSelector.IsSelecting);

            // the starter wins with Fireball (the second action) each turn; back in the level the player stands where it was, the group is beaten
            CombatTests.WaitForPlayerTurn();
            // PlayTurn(1) picks the second action. The loop is capped at 20 turns and stops when
            // the combat loop ends.
            for (int i = 0; i < 20 && CombatStateManager.Instance.IsCombatLoop; i++)
                CombatTests.PlayTurn(1);
            EngineHost.Step(300);
            Assert.True(CombatStateManager.Instance.WonEncounter);
            CombatTests.ContinueAfterTheFight();
            EngineHost.Step(300);
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.True(PlayerMovementController.Instance.gameObject.activeInHierarchy);
            // The position check is exact equality, so the player must return to the very position
            // recorded at contact.
            Assert.Equal(position, PlayerMovementController.Instance.transform.position);
            Assert.True(group.EncounterDefeated);
            // Every overworld monster of the beaten group is deactivated, not just the one
            // touched.
            Assert.All(group.OverworldMonsters, monster => Assert.False(monster.gameObject.activeSelf));
        }

        [Fact]
        public void ConfirmNearAMonsterGroupAetherBlitzesItIntoAFight()
        {
            StartRun();
            // Last picks the final non-ambush group in the list.
            MonsterGroup group = ExplorationController.Instance.EncounterGroups.Last(encounterGroup => !encounterGroup.IsAmbush); // an ambush cannot be blitzed
            // The walk is retried up to 5 times, 72 units below the first monster, until the
            // player controller targets this group for a blitz.
            for (int i = 0; i < 5 && PlayerController.Instance.AetherBlitzTargetGroup != group; i++)
                WalkBelow(group.OverworldMonsters[0], 72f); // the monster roams: the player walks on until it is within reach
            Assert.Same(group, PlayerController.Instance.AetherBlitzTargetGroup);

            // With the group targeted, Confirm starts the blitz, and the fight that follows is
            // marked as blitzed.
            GameHost.Execute("Confirm");
            EngineHost.Step(200);
            Assert.Equal(ESceneType.Combat, SceneLoader.Instance.CurrentSceneType);
            Assert.True(CombatController.Instance.WasAetherBlitzed);
            Assert.Same(group.EncounterData, CombatController.Instance.CurrentEncounter);

            // the Aethermancer's blitz opens the fight, which the starter then wins with Fireball (the second action) each turn
            CombatTests.WaitForPlayerTurn();
            Assert.True(CombatTests.IsPlayerTurn);
            for (int i = 0; i < 20 && CombatStateManager.Instance.IsCombatLoop; i++)
                CombatTests.PlayTurn(1);
            EngineHost.Step(300);
            Assert.False(CombatStateManager.Instance.IsCombatLoop);
            Assert.True(UIController.Instance.PostCombatMenu.IsOpen);
        }

        [Fact]
        public void TheExitPortalLeadsToTheNextZone()
        {
            GeneratedMap map = StartRun();
            // The first zone's single kept exit leads to the second map bubble of the same biome.
            TakeExit(LevelExit());

            Assert.Equal(ExploreBiome.PilgrimagePath.MapBubbles[1], LevelGenerator.Instance.Map.MapBubble);

            // the second zone's aether spring offers two boons of two elements; Confirm activates the selected (first) one for the run
            AetherSpringInteractable spring = Object.FindObjectsOfType<AetherSpringInteractable>(true).Single();
            WalkBelow(spring, 20f);
            Walk(Vector2.up, 5);
            GameHost.Execute("Interact");
            EngineHost.Step(120);
            Assert.True(UIController.Instance.AetherSpringMenu.IsOpen);
            Boon offered = spring.GetAvailableBoon(0).GetComponent<Boon>();
            // The boons at indices 0 and 1 must differ in element.
            Assert.NotEqual(offered.Element, spring.GetAvailableBoon(1).GetComponent<Boon>().Element);
            GameHost.Execute("Confirm"); // closes the first aether spring's tutorial popup
            GameHost.Execute("Confirm");
            EngineHost.Step(120);
            Assert.False(UIController.Instance.AetherSpringMenu.IsOpen);
            Assert.True(spring.WasUsedUp);
            // Only the boon confirmed at index 0 is active, and the gold bonus from boons equals
            // that boon's value.
            Assert.Equal(new[] { offered }, ExplorationController.Instance.ActiveBoons);
            Assert.Equal(offered.ValueGained, ExplorationController.Instance.GetAdditionalGoldFromBoons());
            Assert.True(GameStateManager.Instance.IsExploring);
        }

        [Fact]
        public void TheLastZonesExitLeadsThroughTheRestSiteIntoTheNextArea()
        {
            StartRun();
            // Two exits in a row take the player from the first zone to the second and from there
            // to the rest site.
            TakeExit(LevelExit());
            TakeExit(LevelExit());

            // the rest site: its merchant has its stock, its portal leads to the first zone of the next area
            Assert.Equal(ESceneType.RestSite, SceneLoader.Instance.CurrentSceneType);
            Assert.True(LevelGenerator.Instance.Map.IsPremadeMap);
            Assert.NotEmpty(((MerchantInteractable)RestSiteScript.Instance.MerchantInteractable).StockedItems);
            Assert.True(GameStateManager.Instance.IsExploring);
            Assert.True(PlayerFollower.Instance.gameObject.activeSelf);
            // the player enters at the south and walks north up to the portal
            ExitInteractable exit = Object.FindObjectOfType<ExitInteractable>();
            // The rest site is premade, so a fixed 240 frames of walking north is used instead of
            // a path search to reach its portal.
            Walk(Vector2.up, 240);
            Assert.Same(exit, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(400);

            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            Assert.Equal(EArea.ForbiddenFortress, ExplorationController.Instance.CurrentArea);
            // The rest site's portal opens the first map bubble of the next area.
            Assert.Equal(ExploreBiome.ForbiddenFortress.MapBubbles[0], LevelGenerator.Instance.Map.MapBubble);
            Assert.True(GameStateManager.Instance.IsExploring);
        }

        [Fact]
        public void TheTutorialPlaysItsIntroAndItsPortalLeadsIntoTheRun()
        {
            EnterPilgrimsRest();
            // Single asserts that exactly one portal in Pilgrim's Rest starts the tutorial.
            NextAreaInteractable tutorialPortal = Object.FindObjectsOfType<NextAreaInteractable>().Single(p => p.StartTutorial);
            Walk(Vector2.right, 75); // Pilgrim's Rest has no generated map: the tutorial's portal stands five tiles right of the run's
            Walk(Vector2.up, 50);
            GameHost.Execute("Interact");
            // After the 300-frame load, the tutorial scene uses a premade map and opens with its
            // intro cutscene.
            EngineHost.Step(300);
            Assert.Equal(ESceneType.Tutorial, SceneLoader.Instance.CurrentSceneType);
            Assert.True(LevelGenerator.Instance.Map.IsPremadeMap);
            Assert.True(TutorialIntroScript.Instance.IntroCutscene.IsOpen);

            // the intro's pages, the starter choice (no nickname), then the run's start items and the first dialogue
            foreach (string command in new[] { "Confirm", "Confirm", "wait 120", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300" })
                GameHost.Execute(command);
            Assert.False(TutorialIntroScript.Instance.IntroCutscene.IsOpen);
            Assert.Equal(EArea.Tutorial, ExplorationController.Instance.CurrentArea);
            // The tutorial also hands out the three start souls.
            Assert.Equal(3, InventoryManager.Instance.MonsterSouls);
            // the first dialogue starts by itself at the spawn; Confirm goes through it
            Assert.Contains(GameHost.Screen(), line => line.Contains("Our souls are bound now."));
            foreach (string command in new[] { "Confirm", "wait 30", "Confirm", "wait 60" })
                GameHost.Execute(command);
            // After the Confirms, the later line is not on screen.
            Assert.DoesNotContain(GameHost.Screen(), line => line.Contains("Pilgrimage Path."));
            Assert.True(GameStateManager.Instance.IsExploring);
            // the intro ended with the player's spawn at the tutorial's spawn point: it walks
            Assert.Equal(TutorialIntroScript.Instance.PlayerSpawnPoint.position, PlayerMovementController.Instance.transform.position);
            Walk(Vector2.right, 20);
            // Twenty frames of walking right must move the player to the right of the spawn.
            Assert.True(PlayerMovementController.Instance.transform.position.x > TutorialIntroScript.Instance.PlayerSpawnPoint.position.x);

            NextAreaInteractable runPortal = Object.FindObjectsOfType<NextAreaInteractable>().Single(p => !p.StartTutorial);
            // the monster groups roam before the portal: the player goes round them on the right and comes down to the portal from above
            TestGame.WalkTo(runPortal.transform.position + new Vector3(320f, -480f, 0f));
            TestGame.WalkTo(runPortal.transform.position + new Vector3(0f, 128f, 0f));
            TestGame.WalkTo(runPortal.transform.position + new Vector3(0f, 30f, 0f));
            Assert.Same(runPortal, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(400);
            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            // The tutorial's portal leads to the same first map bubble as a normal run.
            Assert.Equal(ExploreBiome.PilgrimagePath.MapBubbles[0], LevelGenerator.Instance.Map.MapBubble);
        }

        /// <summary>What a generated map consists of: its areas, its accessible tiles and where the monsters and chests are.</summary>
        private static string Fingerprint(GeneratedMap map)
        {
            // Each area contributes its content, position and prefab name. The strings of the
            // entry and exit areas are not separated from the others, so the area order matters.
            IEnumerable<string> areas = map.AllAreas.Select(a => a.content + a.position + a.AreaPrefab.name);
            // Counting accessible cells catches changes in the tile layout that leave the area
            // list the same.
            int accessible = map.GetAllDataPositions().Count(p => map.GetPositionDataViaDataPosition(p).IsAccessible());
            // Null groups are skipped, and groups and chests are recorded only by world position.
            IEnumerable<string> groups = ExplorationController.Instance.EncounterGroups.Where(g => g != null).Select(g => g.transform.position.ToString());
            IEnumerable<string> chests = map.ChestInteractables.Where(c => c != null).Select(c => c.transform.position.ToString());
            // Items join with ";" and sections with "|". For example, two areas, 500 accessible
            // cells, one group and no chests give "a1;a2|500|(x, y, z)|".
            return string.Join(";", areas) + "|" + accessible + "|" + string.Join(";", groups) + "|" + string.Join(";", chests);
        }

        private static string Generate(int seed)
        {
            // The group list is cleared first so that groups from the previous map do not enter
            // this fingerprint or the ambush search.
            ExplorationController.Instance.EncounterGroups.Clear();
            // counterSeed is set before GenerateMap, so the seed decides the layout. Two frames
            // are stepped before the result is read.
            LevelGenerator.Instance.counterSeed = seed;
            LevelGenerator.Instance.GenerateMap(true, ExploreBiome.PilgrimagePath, false);
            EngineHost.Step(2);
            return Fingerprint(LevelGenerator.Instance.Map);
        }

        [Fact]
        public void AnAmbushParriedWithConfirmStartsTheFightAsIfBlitzed()
        {
            StartRun();
            MonsterGroup ambush = null;
            // Seeds 1 to 19 are tried in turn until a generated zone contains an ambush group. The
            // fingerprint returned by Generate is not needed here.
            for (int seed = 1; ambush == null && seed < 20; seed++)
            {
                Generate(seed);
                ambush = ExplorationController.Instance.EncounterGroups.FirstOrDefault(group => group != null && group.IsAmbush);
            }
            Assert.NotNull(ambush);
            // only the ambusher shows, and it can't be blitzed; walking up to it springs the ambush
            OverworldMonster lurker = ambush.OverworldMonsters.Single(monster => monster.gameObject.activeSelf);
            Assert.True(lurker.IsAmbushMonster);
            Assert.False(ambush.CanBeAetherBlitzed());
            WalkBelow(lurker, 40f);
            // Thirty frames after the approach, the ambush has begun, and Confirm during it
            // parries.
            EngineHost.Step(30);
            Assert.True(PlayerController.Instance.IsBeingAmbushed);

            GameHost.Execute("Confirm");
            EngineHost.Step(200);
            Assert.True(PlayerController.Instance.AetherParried);
            Assert.Equal(ESceneType.Combat, SceneLoader.Instance.CurrentSceneType);
            Assert.True(CombatController.Instance.WasAetherBlitzed);
            Assert.Same(ambush.EncounterData, CombatController.Instance.CurrentEncounter);
        }

        [Fact]
        public void TheSameSeedGivesTheSameMapAndAnotherSeedAnother()
        {
            StartRun();
            // Generating with seed 1234 twice must give equal fingerprints, and seed 98765 must
            // give a different one. All three run on the map started by StartRun.
            string first = Generate(1234);
            string again = Generate(1234);
            string other = Generate(98765);

            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void TheExitMonstersChestsAndPropsAreReachableFromTheEntryAndPropsKeepTheirPlacementRequirements()
        {
            GeneratedMap map = StartRun();
            // This is a breadth-first search over the four orthogonal neighbours, starting at the
            // entry cell. reached marks every visited cell so each one is enqueued at most once.
            HashSet<Vector3Int> reached = new HashSet<Vector3Int> { map.EntryPosition };
            Queue<Vector3Int> open = new Queue<Vector3Int>(reached);
            Vector3Int[] steps = { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right };
            while (open.Count > 0)
            {
                Vector3Int cell = open.Dequeue();
                foreach (Vector3Int step in steps)
                {
                    Vector3Int next = cell + step;
                    // TryGetPositionDataViaDataPosition fails outside the map, which keeps the
                    // search bounded. Only accessible cells are entered.
                    if (!reached.Contains(next) && map.TryGetPositionDataViaDataPosition(next, out PositionData data) && data.IsAccessible())
                    {
                        reached.Add(next);
                        open.Enqueue(next);
                    }
                }
            }

            // The exit cell, every group's cell, every chest's cell and the kept exit portal's
            // cell must all be reachable from the entry.
            Assert.Contains(map.ExitPosition, reached);
            foreach (MonsterGroup group in ExplorationController.Instance.EncounterGroups)
                Assert.Contains(map.WorldPositionToDataPosition(group.transform.position), reached);
            foreach (Interactable chest in map.ChestInteractables)
                Assert.Contains(map.WorldPositionToDataPosition(chest.transform.position), reached);
            Assert.Contains(map.WorldPositionToDataPosition(LevelExit().transform.position), reached);

            // placement requirements: each placed prop (merchant, shrine, small events, breakables...) stands on reachable ground
            // off the path, alone on its tile
            List<GameObject> placed = LevelGenerator.Instance.PropGenerator.AllProps
                .Where(p => p != null && p.GetComponent<PlacementRequirement>() != null && p.GetComponent<MonsterGroup>() == null).ToList();
            // grappling hooks stand on heights (drawn two tiles up), off their rims
            List<GameObject> hooks = placed.Where(p => p.GetComponent<GrapplingHook>() != null).ToList();
            Assert.NotEmpty(hooks);
            // Each hook's cell is moved two tiles down to the height it is drawn above. That cell
            // must be a height and not one of its cluster's edge positions.
            foreach (Vector3Int cell in hooks.Select(p => map.WorldPositionToDataPosition(p.transform.position) + 2 * Vector3Int.down))
                Assert.True(map.GetPositionDataViaDataPosition(cell).IsHeight() && !map.GetCluster(cell).EdgePositions.Contains(cell), cell.ToString());
            placed = placed.Except(hooks).ToList();
            Assert.Contains(placed, p => p.GetComponent<MerchantInteractable>() != null);
            Assert.Contains(placed, p => p.GetComponent<SmallEventDialogueEventManager>() != null || p.GetComponent<LurkerDialogueEventManager>() != null);
            List<Vector3Int> cells = placed.Select(p => map.WorldPositionToDataPosition(p.transform.position)).ToList();
            // If the number of distinct cells equals the number of props, no two props share a
            // tile.
            Assert.Equal(cells.Count, cells.Distinct().Count());
            foreach (Vector3Int cell in cells)
            {
                PositionData data = map.GetPositionDataViaDataPosition(cell);
                // Each remaining prop must stand on ground that is not path, and its cell must be
                // reachable.
                Assert.True(data.IsGround() && !data.IsPath, cell.ToString());
                Assert.Contains(cell, reached);
            }
        }

        [Fact]
        public void TheFollowerMonsterFindsTheSecretRoomAndItsContentAppears()
        {
            GeneratedMap map = StartRun();
            // Assert.Single returns the only secret room, which is cast to its concrete type.
            SecretRoomInteractable room = (SecretRoomInteractable)Assert.Single(map.SecretRoomInteractables);
            // Single by name prefix asserts there is exactly one treasure prop and one bush prop.
            GameObject treasure = LevelGenerator.Instance.PropGenerator.AllProps.Single(p => p != null && p.name.StartsWith("Treasure"));
            GameObject bush = LevelGenerator.Instance.PropGenerator.AllProps.Single(p => p != null && p.name.StartsWith("Bush"));
            // Exactly one area is premade, and it is single-purpose secret. The treasure starts
            // inactive.
            Assert.True(map.AllAreas.Single(a => a.IsPremadeArea).IsSinglePurpose(TilemapArea.TilemapAreaPurpose.Secret));
            Assert.False(treasure.activeSelf);

            // Walking onto the room is enough to trigger it. Then the treasure appears and the
            // bush is hidden.
            TestGame.WalkTo(room.transform.position);
            EngineHost.Step(120);

            Assert.True(room.WasUsedUp);
            Assert.True(treasure.activeSelf);
            Assert.False(bush.activeSelf);
        }

        [Fact]
        public void TheLevelHasHeightsAndDashingOffOneDropsThePlayerToTheGround()
        {
            GeneratedMap map = StartRun();
            PlayerMovementController player = PlayerMovementController.Instance;
            // The active hook nearest the player's start is chosen.
            GrapplingHook hook = Object.FindObjectsOfType<GrapplingHook>().Where(h => h.gameObject.activeInHierarchy)
                .OrderBy(h => Vector2.Distance(h.transform.position, player.transform.position)).First();
            // The plateau is the level-1 cluster with the tile closest to that hook.
            TilemapCluster plateau = map.AllClusters.Where(c => c.Level == 1)
                .OrderBy(c => c.Positions.Min(p => Vector2.Distance(TestGame.TileCenter(map, p), hook.transform.position))).First();

            // on the ground, the player walks around the plateau to the ground behind it, where its top is drawn
            Vector3 behind = TestGame.TileCenter(map, new Vector3Int((plateau.Positions.Min(p => p.x) + plateau.Positions.Max(p => p.x)) / 2, plateau.Positions.Max(p => p.y) + 2, 0));
            TestGame.WalkTo(behind);
            Assert.False(player.IsOnHeight);
            // Reaching behind on foot within half of map.scale shows the ground goes round the
            // plateau.
            Assert.True(Vector2.Distance(behind, player.transform.position) < 0.5f * map.scale);

            // from the ground below the plateau, Interact on its grappling hook pulls the player up onto the height
            TestGame.WalkTo(hook.transform.position + 4 * map.scale * Vector3.down);
            Walk(Vector2.up, 2);
            Assert.Same(hook, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Assert.True(player.IsOnHeight);
            // After the pull, the player's x matches the hook's interact position to one decimal
            // place.
            Assert.Equal(hook.GetInteractablePosition().x, player.transform.position.x, 1);
            Assert.True(HeightColliderSwitch.Instance.HeightCollider.enabled);

            // walking stops at the plateau's rim; a dash passes it and the player falls to the ground below, and walks on
            Walk(Vector2.down, 180);
            Assert.True(player.IsOnHeight);
            // The y position at the rim is the reference for the fall.
            float rim = player.transform.position.y;
            InputHost.Hold("Move", Vector2.down);
            GameHost.Execute("Dash");
            InputHost.Release("Move");
            EngineHost.Step(60);
            Assert.False(player.IsFalling);
            Assert.False(player.IsOnHeight);
            // After the dash, the player is more than three scales below the rim and has landed,
            // with the ground collider active again.
            Assert.True(player.transform.position.y < rim - 3 * map.scale);
            Assert.True(HeightColliderSwitch.Instance.GroundCollider.enabled);
            Assert.False(HeightColliderSwitch.Instance.HeightCollider.enabled);
            // Walking back behind the plateau checks that ground movement works after the fall.
            TestGame.WalkTo(behind);
            Assert.True(Vector2.Distance(behind, player.transform.position) < 0.5f * map.scale);
        }

        [Fact]
        public void AfterSaveAndQuitContinuePutsThePlayerBackWhereItSaved()
        {
            StartRun();
            PlayerMovementController player = PlayerMovementController.Instance;
            GrapplingHook hook = Object.FindObjectsOfType<GrapplingHook>().Where(h => h.gameObject.activeInHierarchy)
                .OrderBy(h => Vector2.Distance(h.transform.position, player.transform.position)).First();
            // The player walks onto the hook's own position, interacts and ends up on the height,
            // which makes the saved position non-trivial.
            TestGame.WalkTo(hook.transform.position);
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Vector3 saved = player.transform.position;
            Assert.True(player.IsOnHeight);

            // the pause menu's Save & Quit (its eighth entry) goes back to the main menu, where Confirm continues the run
            GameHost.Execute("OpenMenu");
            EngineHost.Step(30);
            // Seven downward moves from the first entry select the eighth entry.
            for (int i = 0; i < 7; i++)
                GameHost.Execute("Navigate 0 -1");
            GameHost.Execute("Confirm");
            EngineHost.Step(300);
            Assert.True(MainMenuManager.Instance.IsMainMenuOpen());
            // On the main menu, Confirm continues the run.
            GameHost.Execute("Confirm");
            EngineHost.Step(400);

            Assert.Equal(ESceneType.Exploration, SceneLoader.Instance.CurrentSceneType);
            // The restored position must be exactly the saved one, and the player must be on the
            // height with the height collider active.
            Assert.Equal(saved, PlayerMovementController.Instance.transform.position);
            Assert.True(PlayerMovementController.Instance.IsOnHeight);
            Assert.True(HeightColliderSwitch.Instance.HeightCollider.enabled);
        }
    }
}
