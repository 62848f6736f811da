/*
 * A base class for passives that fire once per element when that element's aether reaches
 * AetherTreshold. On each received aether it totals, per element, the held and incoming amounts
 * plus their modifiers, then queues TriggerEffect with the element index. Subclasses supply the
 * effect.
 */
using UnityEngine;

public class PassiveSynchronousEffect : PassiveEffect
{
    public int AetherTreshold = 5;

    public override void OnReceiveAether(PassiveInstance instance, Aether aether, float delay)
    {
        CombatAetherManager aetherManager = CombatController.Instance.GetAether(instance.Target);

        for (int element = 0; element < Aether.AetherTypes; element++)
        {
            // For example, 3 held and 2 incoming with no modifiers make a total of 5, which meets
            // the default threshold.
            int total = aetherManager.Aether.Get(element) + aether.Get(element)
                + instance.Target.SkillManager.GetTotalAetherModifierForElement(aetherManager.Aether, (EElement)element)
                + instance.Target.SkillManager.GetTotalAetherModifierForElement(aether, (EElement)element);

            // A flag keyed by the element index's string lets each element fire only while its
            // flag is still 0.
            if (CombatVariablesManager.Instance.GetVariable(instance, element.ToString()) == 0 && total >= AetherTreshold)
            {
                CombatVariablesManager.Instance.SetVariable(instance, element.ToString(), 1);
                QueueTrigger(TriggerEffect, instance, instance.Target, TriggerPrioSlowEffect, element, 1);
            }
        }
    }

    protected virtual void TriggerEffect(Monster target, PassiveInstance instance, int element)
    {
    }
}
