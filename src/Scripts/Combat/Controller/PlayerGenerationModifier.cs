using UnityEngine;

// Player gets no base aether generation for the given number of rounds (-1 for the whole combat)
public class NoBaseAetherGenerationPlayerCombatModifier : CombatModifier
{
    public int RoundsWithReducedAetherGeneration = -1;

    public override void StartCombatTrigger()
    {
        
    }

    public override void StartRoundTrigger()
    {
        // The bound is inclusive and is rechecked every round. With 2, rounds whose CurrentRound
        // is 2 or less get no base generation, and later rounds get it back.
        if (CombatTimeline.Instance.CurrentRound <= RoundsWithReducedAetherGeneration || RoundsWithReducedAetherGeneration == -1)
        {
            CombatController.Instance.PlayerAether.NoBaseAetherGeneration = true;
        }
        else
        {
            CombatController.Instance.PlayerAether.NoBaseAetherGeneration = false;
        }
    }

    /// <summary>
    /// Clears the flag so it does not carry into the next combat.
    /// </summary>
    public override void EndOfCombatResetTrigger()
    {
        CombatController.Instance.PlayerAether.NoBaseAetherGeneration = false;
    }
}
