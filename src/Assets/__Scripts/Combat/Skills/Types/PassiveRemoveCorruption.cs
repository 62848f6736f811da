using UnityEngine;

/// <summary>
/// Cleanses corruption from the targets when triggered (shown as "Corruption Cleanse" in trait descriptions when triggered at combat end).
/// </summary>
public class PassiveRemoveCorruption : PassiveTriggeredEffect
{
    public int CorruptionAmount = 1;

    protected override float TriggerPriority => TriggerPrioCleanse;

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        return !target.IsAethermancer && target.Stats.CurrentCorruption > 0;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        target.ModifyCorruption(-Mathf.RoundToInt(CorruptionAmount * instance.Multiplier));
    }
}
