using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for tools (cheat menu, combat recorder, bug report, prototype).</summary>
    public static class ToolsSetup
    {
        /// <summary>The combat recorder's scene (loaded by the cheat menu's "Open Combat Recorder" from the main menu).</summary>
        public const string CombatRecorderScene = "CombatRecorder";

        /// <summary>The combat prototype's scene (the first scene of the prototype build; WwiseAudioController knows its name).</summary>
        public const string CombatPrototypeScene = "CombatPrototype";

        /// <summary>Registers the scenes of this part.</summary>
        public static void RegisterScenes()
        {
            EngineHost.RegisterScene(CombatRecorderScene, CreateCombatRecorderScene);
            EngineHost.RegisterScene(CombatPrototypeScene, CreateCombatPrototypeScene);
        }

        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
            ToolsContent.CreateDebugOverlay(gameController.gameObject);
            // The cheat value menu's stat buff is a buff of the game's world data like the others
            gameController.WorldData.Referenceables.Add(ToolsContent.StatChangerBuffPrefab());
        }

        /// <summary>The recorder with its default test fight: the first three player monsters against the first three enemies.</summary>
        public static void CreateCombatRecorderScene()
        {
            CombatRecorder recorder = GameScenes.Add<CombatRecorder>(new GameObject("CombatRecorder"));
            for (int i = 0; i < 3; i++)
            {
                recorder.DefaultPlayerMonsters[i] = i < CombatContent.PlayerMonsters.Count ? CombatContent.PlayerMonsters[i] : null;
                recorder.DefaultEnemyMonsters[i] = i < CombatContent.EnemyMonsters.Count ? CombatContent.EnemyMonsters[i] : null;
            }
        }

        /// <summary>The prototype's endless encounters: the PrototypeScript (InitializationHandler loads the ControllerScene beside it).</summary>
        public static void CreateCombatPrototypeScene()
        {
            GameObject prototype = new GameObject("PrototypeScript");
            PrototypeScript script = GameScenes.Add<PrototypeScript>(prototype);
            script.FightsPerRest = 5;
            script.AmountOfDuplicateMonsters = 2;
        }
    }
}
