/*
 * Stores an element to convert to; its stat-calculation hook is empty.
 */
using UnityEngine;

public class PassiveElementConversion : PassiveEffect
{
    public EElement Element;
    
    public override void OnCalculateStats(PassiveInstance instance)
    {
    }
}
