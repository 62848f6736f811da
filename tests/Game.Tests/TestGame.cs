using System.IO;
using Host;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Boots the game the way the host does, with a fresh persistent data folder.</summary>
    public static class TestGame
    {
        public static void Boot()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            EngineHost.PersistentDataPath = folder;
            GameHost.Boot();
        }
    }
}
