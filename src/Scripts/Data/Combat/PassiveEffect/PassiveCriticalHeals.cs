/*
 * Sets HasCriticalHeals on the target whenever its stats are calculated.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveCriticalHeals : PassiveEffect
{
    public override void OnCalculateStats(PassiveInstance instance)
    {
        instance.Target.Stats.HasCriticalHeals = true;
    }
}
