using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for ui (UIController and its menus and HUDs: issue 5).</summary>
    public static class UiSetup
    {
        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void Create(GameController gameController)
        {
        }
    }
}
