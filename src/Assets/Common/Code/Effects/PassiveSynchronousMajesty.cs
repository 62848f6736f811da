/*
 * When an element reaches the threshold, purges one aether of that element from the opposing side
 * and gives the owner one stack of Buff, sourced from this object's Trait.
 */
using UnityEngine;

public class PassiveSynchronousMajesty : PassiveSynchronousEffect
{
    public Buff Buff;

    protected override void TriggerEffect(Monster target, PassiveInstance instance, int element)
    {
        CombatController.Instance.GetOppositeAether(instance.Owner).PurgeAether(instance.Owner, null, null, new Aether((EElement)element, 1));
        instance.Owner.BuffManager.AddBuff(Buff, instance.Owner, gameObject.GetComponent<Trait>(), 1);
    }

    public override bool IsPurgeEnabler()
    {
        return true;
    }
}
