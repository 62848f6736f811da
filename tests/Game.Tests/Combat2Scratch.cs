using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Combat2Scratch
    {
        [Fact]
        public void Replay()
        {
            TestGame.Boot();
            foreach (string c in System.IO.File.ReadAllLines("/tmp/combat2_run/route.txt")) GameHost.Execute(c);
            System.Console.WriteLine("REPLAY " + PlayerMovementController.Instance.transform.position + " " + SceneLoader.Instance.CurrentSceneType + " " + string.Join(";", ExplorationController.Instance.EncounterGroups.Select(g => g.transform.position + string.Join(",", g.EncounterData.Enemies.Select(e => e.name)))));
        }

        [Fact]
        public void Route()
        {
            TestGame.Boot();
            List<string> cmds = new List<string> { "Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300", "Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400" };
            foreach (string c in cmds) GameHost.Execute(c);
            GeneratedMap map = LevelGenerator.Instance.Map;
            Transform player = PlayerMovementController.Instance.transform;
            MonsterGroup group = ExplorationController.Instance.EncounterGroups.OrderBy(g => Vector3.Distance(g.transform.position, player.position)).First();
            System.Console.WriteLine("GROUP " + string.Join(",", group.EncounterData.Enemies.Select(e => e.name)));
            string held = null; int frames = 0;
            Vector3Int[] steps = { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right };
            for (int f = 0; f < 4000 && SceneLoader.Instance.CurrentSceneType != ESceneType.Combat && !CombatStateManager.Instance.IsCombatLoop; f++)
            {
                Vector3 p = player.position;
                Vector3Int cell = map.WorldPositionToDataPosition(p);
                Vector3Int target = map.WorldPositionToDataPosition(group.OverworldMonsters[0].transform.position);
                Dictionary<Vector3Int, Vector3Int> prev = new Dictionary<Vector3Int, Vector3Int> { [cell] = cell };
                Queue<Vector3Int> open = new Queue<Vector3Int>(); open.Enqueue(cell);
                while (open.Count > 0 && !prev.ContainsKey(target))
                {
                    Vector3Int c = open.Dequeue();
                    foreach (Vector3Int s in steps)
                    {
                        Vector3Int n = c + s;
                        if (!prev.ContainsKey(n) && (n == target || (map.TryGetPositionDataViaDataPosition(n, out PositionData d) && d.IsAccessible()))) { prev[n] = c; open.Enqueue(n); }
                    }
                }
                Vector3Int next = target;
                if (prev.ContainsKey(target)) { Vector3Int c = target; while (prev[c] != cell) c = prev[c]; next = c; }
                Vector3 w = map.DataPositionToWorldPosition(next);
                if (f % 100 == 0) System.Console.WriteLine($"POS {p} cell {cell} next {next} target {target} found {prev.ContainsKey(target)} w {w} monster {group.OverworldMonsters[0].transform.position}");
                float dx = w.x - p.x, dy = w.y - p.y;
                string cmd = Mathf.Abs(dx) > Mathf.Abs(dy) ? $"Move {(dx > 0 ? 1 : -1)} 0" : $"Move 0 {(dy > 0 ? 1 : -1)}";
                if (cmd != held)
                {
                    if (held != null && frames > 0) cmds.Add("wait " + frames);
                    cmds.Add(cmd); GameHost.Execute(cmd); held = cmd; frames = 0;
                }
                else { GameHost.Execute("wait 1"); frames++; }
            }
            if (frames > 0) cmds.Add("wait " + frames);
            cmds.Add("wait 300");
            GameHost.Execute("wait 300");
            System.Console.WriteLine("SCENE " + SceneLoader.Instance.CurrentSceneType + " loop " + CombatStateManager.Instance.IsCombatLoop);
            System.IO.File.WriteAllLines("/tmp/combat2_run/route.txt", cmds);
            System.Console.WriteLine("SCREENA " + string.Join(" | ", GameHost.Screen()));
            for (int i = 0; i < 80 && CombatStateManager.Instance.IsCombatLoop; i++) { GameHost.Execute("Confirm"); GameHost.Execute("Confirm"); GameHost.Execute("wait 60"); }
            GameHost.Execute("wait 300");
            System.Console.WriteLine("SCREENB won " + CombatStateManager.Instance.WonEncounter + " " + string.Join(" | ", GameHost.Screen()));
            for (int i = 0; i < 6; i++) { GameHost.Execute("Confirm"); GameHost.Execute("wait 90"); System.Console.WriteLine("SCREENC " + string.Join(" | ", GameHost.Screen())); }
        }
    }
}
