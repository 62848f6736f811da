using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for tools (cheat menu, combat recorder, bug report, prototype: issue 9).</summary>
    public static class ToolsSetup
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
