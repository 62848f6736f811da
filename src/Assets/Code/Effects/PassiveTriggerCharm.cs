/*
 * A triggered passive that makes each target carrying the BuffToTriggerEffect buff fire that
 * buff's effect through its skill manager. It runs TriggerBuffCount times, multiplied by the
 * instance's stacks when the passive is a buff that triggers on retaliation.
 */
using UnityEngine;

public class PassiveTriggerBuffEffect : PassiveTriggeredEffect
{
    public GameObject BuffToTriggerEffect;
    /// <summary>
    /// The attribute keeps values that were serialized under the old field name.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("TriggerCount")]
    public int TriggerBuffCount = 1;

    protected override int GetTriggerCount(PassiveInstance instance)
    {
        if (instance is BuffInstance && Trigger == ETriggerType.OnRetaliate)
        {
            // For example, 3 stacks with a TriggerBuffCount of 2 trigger six times.
            return instance.Stacks * TriggerBuffCount;
        }
        else
        {
            return TriggerBuffCount;
        }
    }

    protected override float TriggerPriority { get { return TriggerPrioTriggerBuffEffect; } }

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        return target.BuffManager.GetBuffStacks(BuffToTriggerEffect.GetComponent<Buff>()) > 0;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        target.SkillManager.TriggerBuffEffect(BuffToTriggerEffect, instance);
    }
}
