using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Condition = DialogueNodeCondition.DialogueConditionType;

namespace Game.Tests
{
    public class DialogueTests
    {
        /// <summary>
        /// Boots and does what a new player does: confirms the main menu, the first-monster popup, the monster and its selection,
        /// declines the nickname, and waits until Pilgrim's Rest can be explored.
        /// </summary>
        private static void ArriveInPilgrimsRest(bool untilExploring = true)
        {
            TestGame.Boot();
            GameHost.Execute("Confirm");
            EngineHost.Step(120);
            if (!untilExploring)
                return;
            foreach (string command in new[] { "Confirm", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60", "Navigate 0 -1", "wait 30", "Confirm" })
                GameHost.Execute(command);
            Assert.True(EngineHost.StepUntil(() => GameStateManager.Instance.IsExploring, 900));
        }

        private static bool Shows(string text) => GameHost.Screen().Any(x => x.Contains(text));

        /// <summary>Job 1: Interact beside the Old Pilgrim picks his first-meeting dialogue; Navigate/Confirm pick the second option and its link leads to his answer; the dialogue is remembered and his next pick is the one that requires it.</summary>
        [Fact]
        public void TalkingToThePilgrimShowsHisLinesAndRemembersTheDialogue()
        {
            ArriveInPilgrimsRest();

            GameHost.Execute("Move -1 0");
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Assert.True(Shows("Old Pilgrim"));
            Assert.True(Shows("Welcome to Pilgrim's Rest, Aethermancer."));
            Assert.True(Shows("Who are you?") && Shows("I will return."));

            GameHost.Execute("Navigate 0 -1");
            GameHost.Execute("wait 60");
            GameHost.Execute("Confirm");
            Assert.True(Shows("They all say that."));
            Assert.False(Shows("Who are you?"));

            GameHost.Execute("Confirm");
            EngineHost.Step(30);
            Assert.False(Shows("They all say that."));
            Assert.True(GameStateManager.Instance.IsExploring);

            DialogueContainer welcome = GameObject.Find("NPC_OldPilgrim").GetComponent<DialogueInteractable>().Dialogue;
            Assert.Equal("Pilgrim_Welcome", welcome.name);
            Assert.True(DialogueManager.Instance.HasDialogueBeenPlayed(welcome));
            Assert.Equal("Pilgrim_Return", DialogueContent.Pilgrim.GetNextDialogue().name);
        }

        /// <summary>Job 2: turning to the Witch (on the spawn's other side) and choosing "Show me the upgrades." fires the node's event, which opens the meta upgrade menu with her upgrades.</summary>
        [Fact]
        public void TheWitchsOptionOpensTheMetaUpgradeMenu()
        {
            ArriveInPilgrimsRest();

            GameHost.Execute("Move 1 0");
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Assert.True(Shows("Aether crystals bind the memories of the world."));

            GameHost.Execute("Confirm");
            EngineHost.Step(30);
            Assert.True(UIController.Instance.MetaUpgradeMenu.gameObject.activeInHierarchy);
            Assert.True(Shows("Witch's Wisdom") && Shows("Soul Catcher"));
            Assert.False(Shows("Show me the upgrades."));
        }

        /// <summary>Starts a run at the portal (starter, confirm) and waits for its first zone.</summary>
        private static void StartRun()
        {
            ArriveInPilgrimsRest();
            GameHost.Execute("Move 0 1");
            foreach (string command in new[] { "wait 40", "Interact", "Confirm", "Confirm" })
                GameHost.Execute(command);
            Assert.True(EngineHost.StepUntil(() => SceneLoader.Instance.CurrentSceneType == ESceneType.Exploration && GameStateManager.Instance.IsExploring, 600));
        }

        /// <summary>Starts a run and takes the first zone's exit portal to the second zone, which holds the run's NPC event.</summary>
        private static void ReachTheSecondZone()
        {
            StartRun();
            WalkUpTo(LevelGenerator.Instance.PropGenerator.ExitInteractables.Single(exit => exit != null));
            GameHost.Execute("Interact");
            Assert.True(EngineHost.StepUntil(() => LevelGenerator.Instance.PropGenerator.NPCEvents.Count > 0 && !SceneLoader.Instance.IsLoading && GameStateManager.Instance.IsExploring, 600));
        }

        /// <summary>Walks the player to a little below the object and steps up to it.</summary>
        private static void WalkUpTo(GameObject target)
        {
            TestGame.WalkTo(target.transform.position + new Vector3(0f, -20f, 0f));
            InputHost.Hold("Move", Vector2.up);
            EngineHost.Step(5);
            InputHost.Release("Move");
            EngineHost.Step(2);
        }

        /// <summary>
        /// Job 2 in a run: the second zone's NPC event (the generation picks the Witch, Knight, Cook or Envoy) talks with its tier's
        /// values filled in; its last option (Navigate up wraps to it) is its refusal reward, which the event manager grants; the
        /// event ends: the NPC is used up and speaks its after-event line, whose second line has its random insert filled in.
        /// </summary>
        [Fact]
        public void TheRunsNpcEventGivesItsRewardAndThenSpeaksItsAfterEventLine()
        {
            ReachTheSecondZone();
            NPCDialogueEventManager npc = LevelGenerator.Instance.PropGenerator.NPCEvents.Single().GetComponent<NPCDialogueEventManager>();
            DialogueInteractable interactable = npc.GetComponent<DialogueInteractable>();
            Monster monster = MonsterManager.Instance.Active[0];
            monster.ModifyCorruption(5, ECorruptionSource.Any, false);
            int gold = InventoryManager.Instance.Gold, mementos = InventoryManager.Instance.BlankMemento;

            WalkUpTo(npc.gameObject);
            Assert.Same(interactable, PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            (int amount, string lastOption, System.Func<bool> rewarded) = npc switch
            {
                KnightDialogueEventManager knight => (knight.CalculatedRefuseGoldAmount, "I'll take the gold.", (System.Func<bool>)(() => InventoryManager.Instance.Gold == gold + knight.CalculatedRefuseGoldAmount)),
                EnvoyDialogueEventManager envoy => (envoy.CalculatedRefuseGoldAmount, "The gold, please.", () => InventoryManager.Instance.Gold == gold + envoy.CalculatedRefuseGoldAmount),
                WitchDialogueEventManager witch => (witch.CalculatedRefuseExpAmount, "Give me the blank memento.", () => InventoryManager.Instance.BlankMemento == mementos + 1),
                _ => (((CookDialogueEventManager)npc).CalculatedRandomExpAmountResult, "No, thank you.", () => monster.Stats.CurrentCorruption == 0)
            };
            Assert.True(amount > 0 && Shows(" " + amount + " ") && Shows(lastOption));
            Assert.False(rewarded());

            foreach (string command in new[] { "Navigate 0 1", "wait 30", "Confirm", "wait 60", "Confirm", "wait 60" })
                GameHost.Execute(command);
            Assert.True(GameStateManager.Instance.IsExploring);
            Assert.True(rewarded());
            Assert.True(interactable.WasUsedUp);
            Assert.Same(npc.AfterEventDialogue, interactable.Dialogue);

            // its after-event lines: the second has a random insert {int_12_48}, a number of that range is put in its place
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            List<DialogueNodeData> after = npc.AfterEventDialogue.DialogueNodeData;
            Assert.True(Shows(after[0].DialogueText));
            GameHost.Execute("Confirm");
            EngineHost.Step(60);
            string text = after[1].DialogueText, prefix = text.Substring(0, text.IndexOf("{int_12_48}"));
            string shown = GameHost.Screen().Single(x => x.StartsWith(prefix)).Substring(prefix.Length);
            string number = new string(shown.TakeWhile(char.IsDigit).ToArray());
            Assert.InRange(int.Parse(number), 12, 48);
            Assert.Equal(text.Substring(text.IndexOf('}') + 1), shown.Substring(number.Length));
        }

        /// <summary>
        /// The second zone's NPC is the Cook: the spices option (there for a fire monster) leads to a choice of the fire monsters,
        /// and the one picked gains the Cook's worthiness; the event ends. Starting the talk tells its listeners once.
        /// </summary>
        [Fact]
        public void TheCooksSpicesGiveTheChosenFireMonsterWorthinessAndEndTheEvent()
        {
            ReachTheSecondZone();
            CookDialogueEventManager cook = Assert.IsType<CookDialogueEventManager>(LevelGenerator.Instance.PropGenerator.NPCEvents.Single().GetComponent<NPCDialogueEventManager>());
            DialogueInteractable interactable = cook.GetComponent<DialogueInteractable>();
            Monster cherufe = MonsterManager.Instance.Active.Single(x => x.SkillManager.GetElements(EMonsterShift.Auto).Contains(EElement.Fire));
            int worthiness = cherufe.Worthiness.CurrentWorthiness, starts = 0;
            interactable.OnStartInteraction.AddListener(() => starts++);

            WalkUpTo(cook.gameObject);
            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Assert.Equal(1, starts);
            foreach (string command in new[] { "Navigate 0 -1", "wait 30", "Confirm", "wait 60", "Confirm", "wait 60" }) // the spices, the Cook's answer
                GameHost.Execute(command);
            Assert.Contains("Cherufe", GameHost.Screen());
            foreach (string command in new[] { "Confirm", "wait 60", "Confirm", "wait 60" })
                GameHost.Execute(command);
            Assert.Equal(worthiness + 20, cherufe.Worthiness.CurrentWorthiness);
            Assert.True(interactable.WasUsedUp);
            Assert.True(GameStateManager.Instance.IsExploring);
        }

        /// <summary>
        /// A one-line dialogue (the used pentagram's after-event line) ends on Confirm and gives control back with the HUD shown.
        /// The player walks there through the walls (the cheat menu's third entry, "Deactivate Player Collider").
        /// </summary>
        [Fact]
        public void AOneLineDialogueEndsOnConfirmAndShowsTheHudAgain()
        {
            StartRun();
            DialogueInteractable pentagram = Object.FindObjectsOfType<DialogueInteractable>(true).Single(x => x.name.StartsWith("SmallEvent_Pentagram"));
            InventoryManager.Instance.AddGold(10);
            foreach (string command in new[] { "CheatsUtilityControl", "Navigate 0 -1", "Navigate 0 -1", "Confirm" })
                GameHost.Execute(command);
            for (int i = 0; i < 200 && PlayerInteractionController.Instance.GetFocusedInteractable != pentagram; i++)
            {
                InputHost.Hold("Move", ((Vector2)(pentagram.GetInteractablePosition() - PlayerMovementController.Instance.transform.position)).normalized);
                EngineHost.Step(5);
            }
            InputHost.Release("Move");
            foreach (string command in new[] { "Interact", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60" })
                GameHost.Execute(command);   // rebirths the starter
            Assert.True(pentagram.WasUsedUp);

            GameHost.Execute("Interact");
            EngineHost.Step(60);
            Assert.True(Shows("The pentagram is dark."));
            GameHost.Execute("Confirm");
            EngineHost.Step(30);
            Assert.False(Shows("The pentagram is dark."));
            Assert.True(GameStateManager.Instance.IsExploring);
            Assert.True(UIController.Instance.ExplorationHUD.IsVisible);
        }

        /// <summary>A node's condition decides whether it is offered: the pentagram's rebirth option needs 10 gold.</summary>
        [Fact]
        public void AGoldConditionHidesTheOptionUntilThePlayerHasTheGold()
        {
            ArriveInPilgrimsRest(false);
            DialogueContainer pentagram = DialogueContent.PentagramPrefab.GetComponent<DialogueInteractable>().Dialogue;
            DialogueNodeData rebirth = pentagram.DialogueNodeData.Single(x => x.Conditions.Any(c => c.ConditionType == Condition.Gold));

            InventoryManager.Instance.RemoveGold(InventoryManager.Instance.Gold, false);
            InventoryManager.Instance.AddGold(9);
            Assert.False(rebirth.CheckConditions());
            InventoryManager.Instance.AddGold(1);
            Assert.True(rebirth.CheckConditions());
        }

        /// <summary>Placeholders: {PlayerMonster_ELEMENT} names the team's monster of that element; {var_TYPE_NAME} reads the talking event manager's fields.</summary>
        [Fact]
        public void PlaceholdersAreFilledFromTheTeamAndTheTalkingEventManager()
        {
            ArriveInPilgrimsRest(false);
            Monster starter = MonsterManager.Instance.AddActiveMonster(CombatContent.PlayerMonsters[0]);
            EElement element = starter.SkillManager.GetElements(EMonsterShift.Auto).First();
            GameObject pentagram = Object.Instantiate(DialogueContent.PentagramPrefab);
            SmallEventDialogueEventManager manager = pentagram.GetComponent<SmallEventDialogueEventManager>();
            manager.UpdateCurrentInteraction();
            manager.CameraMoveDuration = 0.25f;

            DialogueNodeData node = ScriptableObject.CreateInstance<DialogueNodeData>();
            node.LocalizedText = "{PlayerMonster_" + element + "} enters the {var_string_Name}: {var_int_FullRebirthCost} gold, {var_perc_CameraMoveDuration} faster.";
            Assert.Equal(starter.GetName() + " enters the Pentagram of Rebirth: 10 gold, 25% faster.", node.GetDialogueText());
        }
    }
}
