using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tests
{
    /// <summary>Boots the game the way the host does, with a fresh persistent data folder; walks the player as a user does.</summary>
    public static class TestGame
    {
        public static void Boot()
        {
            // Each boot gets its own random folder, so no test sees another test's save.
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
        }

        /// <summary>
        /// Walks the player with Move, steering as a user does, along the shortest way over the cells it can stand on (the ground,
        /// or the height it is on) to the reachable cell nearest to the target; stops there or once the player is no longer exploring.
        /// </summary>
        public static void WalkTo(Vector3 target)
        {
            GeneratedMap map = LevelGenerator.Instance.Map;
            PlayerMovementController player = PlayerMovementController.Instance;
            bool onHeight = player.IsOnHeight;
            Vector3 lift = onHeight ? player.HeightTileOffset * map.scale * Vector3.up : Vector3.zero; // heights are drawn two tiles up
            // Start and goal are converted to ground cells by taking off the lift. The lift is
            // added back when steering.
            Vector3Int start = map.WorldPositionToDataPosition(player.transform.position - lift, true);
            Vector3Int goal = map.WorldPositionToDataPosition(target - lift, true);
            // This map is both the visited set and the back-links. The start points to itself, so
            // the walk back stops there.
            Dictionary<Vector3Int, Vector3Int> from = new Dictionary<Vector3Int, Vector3Int> { [start] = start };
            Queue<Vector3Int> open = new Queue<Vector3Int>(new[] { start });
            // best keeps the visited cell closest to the goal. An unreachable goal therefore still
            // leads to the nearest reachable cell, or nowhere if that is the start.
            Vector3Int best = start;
            // The search is breadth-first over four neighbours, so each cell's back-link gives a
            // path with the fewest steps.
            while (open.Count > 0)
            {
                Vector3Int cell = open.Dequeue();
                if (Vector3Int.Distance(cell, goal) < Vector3Int.Distance(best, goal))
                    best = cell;
                foreach (Vector3Int next in new[] { cell + Vector3Int.up, cell + Vector3Int.down, cell + Vector3Int.left, cell + Vector3Int.right })
                {
                    // A cell counts only once, and only if it exists and is accessible. On a
                    // height only height cells count. On the ground a cell counts only without a
                    // height and not just above one.
                    if (!from.ContainsKey(next) && map.TryGetPositionDataViaDataPosition(next, out PositionData data) && data.IsAccessible()
                        && (onHeight ? data.IsHeight() : !data.HasHeight() && !BelowIsHeight(map, next)))
                    {
                        from[next] = cell;
                        open.Enqueue(next);
                    }
                }
            }
            List<Vector3Int> path = new List<Vector3Int>();
            // The path is built backwards from best and does not include the start. It is empty
            // when best is the start.
            for (Vector3Int cell = best; cell != start; cell = from[cell])
                path.Insert(0, cell);
            foreach (Vector3Int cell in path)
            {
                Vector3 point = TileCenter(map, cell) + lift;
                // Each cell gets at most 60 frames and counts as reached within 3 units. The walk
                // stops as soon as the game leaves exploring, for example when a fight starts.
                for (int frame = 0; frame < 60 && GameStateManager.Instance.IsExploring && Vector2.Distance(point, player.transform.position) > 3f; frame++)
                {
                    InputHost.Hold("Move", ((Vector2)(point - player.transform.position)).normalized);
                    EngineHost.Step(1);
                }
            }
            InputHost.Release("Move");
            // Two frames let the release take effect before the caller goes on.
            EngineHost.Step(2);
        }

        /// <summary>A height's wall collider also covers the ground row just above it.</summary>
        private static bool BelowIsHeight(GeneratedMap map, Vector3Int cell)
        {
            return map.TryGetPositionDataViaDataPosition(cell + Vector3Int.down, out PositionData below) && below.HasHeight();
        }

        /// <summary>The middle of the cell's tile as drawn (tiles and colliders lie half a tile up and right of the cell's position).</summary>
        public static Vector3 TileCenter(GeneratedMap map, Vector3Int cell)
        {
            return map.DataPositionToWorldPosition(cell) + 0.5f * map.scale * new Vector3(1f, 1f, 0f);
        }
    }
}
