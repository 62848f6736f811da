using System.Linq;
using Host;
using UnityEngine;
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
