/*
 * Replaces the element of aether about to be generated with AetherToGenerate. At Chance 1 it
 * always does so; otherwise it uses a synced roll and skips in previews.
 */
using UnityEngine;

public class PassiveChangeGeneratedAether : PassiveEffect
{
    public float Chance = 1f;
    public EElement AetherToGenerate;

    public override void OnTryToGenerateAether(PassiveInstance instance, ref EElement element)
    {
        if (Chance < 1f && CombatStateManager.Instance.IsPreview)
            return;

        if (Chance == 1f || instance.GetSyncRandom(instance) < Chance)
            element = AetherToGenerate;
    }
}
