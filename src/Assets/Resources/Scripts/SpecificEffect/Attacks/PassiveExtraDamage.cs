/*
 * Holds a stat, a scaling factor and an action type as configuration, with no hook overrides.
 */
using UnityEngine;

public class PassiveExtraDamage : PassiveEffect
{
    public EStat Stat;
    public float Scaling;
    
    public EActionType ActionType;
}
