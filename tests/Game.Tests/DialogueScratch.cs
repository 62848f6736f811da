using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class DialogueScratch
    {
        private readonly ITestOutputHelper output;
        public DialogueScratch(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Scratch()
        {
            TestGame.Boot();
            foreach (string c in new[] { "Confirm", "wait 120", "Confirm", "wait 60", "Confirm", "wait 60", "Confirm", "wait 60", "Navigate 0 -1", "wait 30", "Confirm", "wait 600" })
                GameHost.Execute(c);
            InputHost.Hold("Move", new Vector2(0f, 1f));
            EngineHost.StepUntil(() => PlayerInteractionController.Instance.GetFocusedInteractable is NextAreaInteractable, 600);
            InputHost.Release("Move");
            output.WriteLine("focus " + PlayerInteractionController.Instance.GetFocusedInteractable);
            GameHost.Execute("Interact");
            EngineHost.Step(120);
            for (int i = 0; i < 4 && LevelGenerator.Instance == null; i++) { GameHost.Execute("Confirm"); EngineHost.Step(120); }
            EngineHost.Step(600);
            foreach (string l in GameHost.Screen()) output.WriteLine("S: " + l);
            output.WriteLine("scene " + SceneLoader.Instance.CurrentSceneType + " lg " + (LevelGenerator.Instance != null));
            foreach (var go in LevelGenerator.Instance.PropGenerator.NPCEvents) output.WriteLine("placed npc " + go + " at " + go.transform.position);
            output.WriteLine("placed merchant " + LevelGenerator.Instance.PropGenerator.Merchant + " smallevents " + LevelGenerator.Instance.PropGenerator.GeneratedSmallEvents.Count + " player " + PlayerMovementController.Instance.transform.position);
            Vector3 at = PlayerMovementController.Instance.transform.position + new Vector3(20f, 0f, 0f);
            output.WriteLine("tier " + LevelGenerator.Instance.Map?.LevelBiome?.Tier + " active " + MonsterManager.Instance.Active.Count + " gold " + InventoryManager.Instance.Gold);
            string which = System.Environment.GetEnvironmentVariable("NPC") ?? "Cook";
            GameObject prefab = which == "Merchant" ? ItemContent.MerchantPrefab : (GameObject)typeof(DialogueContent).GetProperty(which + "Prefab").GetValue(null);
            InventoryManager.Instance.AddGold(int.Parse(System.Environment.GetEnvironmentVariable("GOLD") ?? "0"));
            GameObject npc = Object.Instantiate(prefab, at, Quaternion.identity);
            EngineHost.Step(10);
            output.WriteLine("focus " + PlayerInteractionController.Instance.GetFocusedInteractable);
            string[] cmds = (System.Environment.GetEnvironmentVariable("CMDS") ?? "Interact,wait 60,screen,Confirm,wait 60,screen,Confirm,wait 60,screen").Split(',');
            foreach (string c in cmds)
            {
                if (c == "dbg") { var d = UIController.Instance.DialogueDisplay; var data = (DialogueDisplayData)typeof(DialogueDisplay).GetField("currentData", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(d); output.WriteLine("DBG opts " + (data?.DialogueOptions == null ? "null" : string.Join("|", data.DialogueOptions)) + " choice " + data?.IsChoiceEvent + " left " + data?.ShowCharacterLeft + " cur " + DialogueEventManager.CurrentInteraction?.CurrentOptions?.Count + " evlist " + d.RightCharacter.ChoiceEventOptions.List.Count + "/" + d.LeftCharacter.ChoiceEventOptions.List.Count); continue; }
                if (c == "screen") { output.WriteLine("----"); foreach (string l in GameHost.Screen()) output.WriteLine("S: " + l); }
                else GameHost.Execute(c);
            }
            output.WriteLine("after items " + InventoryManager.Instance.GetAllConsumables().Count + " blank " + InventoryManager.Instance.BlankMemento + " gold " + InventoryManager.Instance.Gold + " corr " + string.Join(",", MonsterManager.Instance.Active.Select(m => m.Stats.CurrentCorruption)) + " exp " + string.Join(",", MonsterManager.Instance.Active.Select(m => m.LevelManager.ExpTotal)));
        }
    }
}
