/*
 * Sets the number of hits from the caster's stacks of Buff, one hit per PerBuffCount stacks, using
 * integer division so 8 stacks at 3 give 2 hits.
 */
using UnityEngine;

public class ActionDamageHundredHanded : ActionDamage
{

    public GameObject Buff = null;
    public int PerBuffCount = 3;

    protected override int GetHitCount()
    {
        int hitCount = Action.Caster.BuffManager.GetBuffStacks(Buff.GetComponent<Buff>()) / PerBuffCount;
        return hitCount;
    }


}
