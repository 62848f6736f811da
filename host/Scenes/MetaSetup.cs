using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for systems (saves, meta progression, items, dialogue: issues 6 and 7).</summary>
    public static class MetaSetup
    {
        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
        }
    }
}
