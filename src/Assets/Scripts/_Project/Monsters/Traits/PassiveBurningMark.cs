/*
 * Crit chance compounds per stack of Buff on the target: three stacks at 0.04 give 1 − 0.96³ ≈
 * 11.5%.
 */
using UnityEngine;

public class PassiveBurningMark : PassiveEffect
{
    public float CritChance = 0.04f;
    public GameObject Buff;

    public override float GetAdditionalCritChance(PassiveInstance instance, Monster target)
    {
        return (1 - Mathf.Pow(1 - CritChance,
            target.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>())));
    }
}
