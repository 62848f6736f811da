using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for combat (monsters, skills, buffs, the combat scene: issue 3).</summary>
    public static class CombatSetup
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
