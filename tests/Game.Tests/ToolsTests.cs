using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>Developer tools: bug report, cheat menu, combat recorder, FPS/version display, combat prototype (issue 9).</summary>
    public class ToolsTests
    {
        /// <summary>Runs the action and returns the lines logged meanwhile.</summary>
        private static List<string> Log(Action action)
        {
            List<string> lines = new List<string>();
            Action<LogType, string> previous = EngineHost.LogSink;
            EngineHost.LogSink = (type, text) => { lines.Add(text); previous(type, text); };
            try { action(); }
            finally { EngineHost.LogSink = previous; }
            return lines;
        }

        [Fact]
        public void BugReportIsTypedAndSentAndTheServiceAnswerIsShown()
        {
            TestGame.Boot();
            List<string> log = Log(() =>
            {
                GameHost.Execute("ReportBug");
                InputHost.Type("Tester");
                EngineHost.Step(5);
                InputHost.Type("Menu stuck");
                EngineHost.Step(5);
                GameHost.Execute("Confirm");          // category: Combat
                InputHost.Type("It froze.");
                EngineHost.Step(5);
                GameHost.Execute("Next");             // to Send
                GameHost.Execute("Confirm");
                EngineHost.Step(10);
            });
            IngameBugReportMenu menu = IngameBugReportMenu.Instance;
            Assert.Equal("Tester", menu.NameInput.text);
            Assert.Equal("Menu stuck", menu.TitleInput.text);
            Assert.StartsWith("It froze.", menu.DescriptionInput.text);
            Assert.Contains("[codecks] report not sent: unavailable", log);
            Assert.Contains("The report could not be sent.", GameHost.Screen());
            Assert.True(menu.IsOpen);
        }
    
        [Fact]
        public void ScratchRecorder()
        {
            TestGame.Boot();
            UnityEngine.SceneManagement.SceneManager.LoadScene("CombatRecorder", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("MainMenuScene");
            EngineHost.Step(300);
            foreach (string l in GameHost.Screen()) Console.WriteLine("SCREEN " + l);
            Console.WriteLine("STATE " + CombatStateManager.Instance.State.CurrentState.ID + " players " + CombatController.Instance.PlayerMonsters.Count + " enemies " + CombatController.Instance.Enemies.Count);
        }
    }
}
