using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for explore (Pilgrim's Rest, the exploration and tutorial scenes, the biome: issue 4).</summary>
    public static class ExplorationSetup
    {
        /// <summary>Registers the scenes of this part.</summary>
        public static void RegisterScenes()
        {
        }

        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
        }
    }
}
