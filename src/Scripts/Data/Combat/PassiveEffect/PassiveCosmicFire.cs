/*
 * Lets Wild aether stand in for Element, which is Fire by default. When Element aether is
 * generated for the owner, a combat counter advances, and when the counter check against
 * ReplaceAetherCounter passes, the new aether becomes Wild instead. Wild aether is also counted
 * toward Element totals, added as a consumable element for actions that spend Element, and used to
 * cover an Element shortfall when a cost is paid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PassiveCosmicFire : PassiveEffect
{
    public EElement Element = EElement.Fire;
    public int ReplaceAetherCounter = 3;


    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariablesManager.Instance.InitVariable(instance, instance.Owner, "Counter", true, EVariableResetType.OnCombatEnd);
    }

    public override void OnTryToGenerateAether(PassiveInstance instance, ref EElement element)
    {
        // Only generation for the owner itself advances the counter, and other elements pass
        // through unchanged.
        if (element == Element && instance.Owner == instance.Target)
        {
            if(CombatVariablesManager.Instance.IncreaseAndCheckVariable(instance, instance.Owner, "Counter", 1, ReplaceAetherCounter))
            {
                element = EElement.Wild;
            }
        }
    }

    public override int GetTotalAetherModifierForElement(PassiveInstance instance, Aether aether, EElement element)
    {
        if(element == Element)
        {
            return aether.Get(EElement.Wild);
        }

        return 0;
    }

    public override List<EElement> GetAdditionalConsumeAetherForAction(PassiveInstance instance, List<EElement> consumeAetherElements)
    {
        // The list is copied before Wild is appended, so the caller's list is not changed. A list
        // without Element is returned as it is.
        if(consumeAetherElements.Contains(Element))
        {
            List<EElement> result = new List<EElement>();
            result.AddRange(consumeAetherElements);
            result.Add(EElement.Wild);
            return result;
        }

        return consumeAetherElements;
    }

    public override Aether GetAetherToConsume(PassiveInstance instance, Aether aether)
    {
        CombatAetherManager aetherManager = CombatController.Instance.GetAether(instance.Owner);
        
        // Example: a cost of 3 Element against a pool holding 1 Element and 2 Wild gives a
        // shortfall of 2, so the cost becomes 1 Element plus 2 Wild.
        int missingAether = aether.Get(Element) - aetherManager.Aether.Get(Element);

        // This is all or nothing: if Wild cannot cover the whole shortfall, the cost is returned
        // unchanged. The passed Aether is modified in place and also returned.
        if(missingAether > 0 && aetherManager.Aether.Get(EElement.Wild) >= missingAether)
        {
            aether.Modify(Element, -missingAether);
            aether.Modify(EElement.Wild, missingAether);
        }

        return aether;
    }
}
