/*
 * Converts up to MaxAetherToConvert of the owner's aether into ConvertTo when the trigger fires,
 * with the effect allowed only while some convertible aether exists. When ConvertFrom is Any, each
 * source unit is picked at random among eligible elements, and previews skip the conversion in
 * that case. Each pick is tallied in consumedAether, so stock that is already claimed is not
 * picked again. Each pick also adds one ConvertTo to generatedAether, and both totals are then
 * consumed and generated in one call each.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PassiveConvertAether : PassiveTriggeredEffect
{
    public int MaxAetherToConvert = 1;
    public EElement ConvertFrom = EElement.Any;
    public EElement ConvertTo = EElement.Wild;


    protected override float TriggerPriority
    {
        get
        {
            return TriggerPrioAether;
        }
    }

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        return GetConvertableAetherCount(CombatController.Instance.GetAether(instance.Owner).Aether) > 0;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        // With ConvertFrom set to Any, the source element would be random, so previews leave the
        // aether unchanged instead of showing one possible outcome.
        if(ConvertFrom == EElement.Any && IsPreview())
        {
            return;
        }
        
        if(ConvertFrom == EElement.Any && CombatStateManager.Instance.IsPreview)
        {
            return;
        }
        
        Monster owner = instance.Owner;
        Aether aether = CombatController.Instance.GetAether(owner).Aether;
        Aether consumedAether = new Aether();
        Aether generatedAether = new Aether();

        // The bound i is computed once, as min(convertible, MaxAetherToConvert). For example, with
        // 5 convertible aether and a maximum of 1, one unit is converted.
        for (int i = Mathf.Min(GetConvertableAetherCount(aether), MaxAetherToConvert), j = 0; j < i; j++)
        {
            EElement convertFrom = GetConvertFromElement(aether, consumedAether);
            consumedAether.Modify(convertFrom);
            generatedAether.Modify(ConvertTo);
        }

        // The tally consumed here never exceeds what the pool held when the loop started, because
        // each pick checks the remaining unclaimed amount.
        CombatController.Instance.GetAether(owner).ConsumeAether(consumedAether, instance.Owner);
        CombatController.Instance.GetAether(owner).GenerateAether(target, generatedAether, 0.15f);
    }

    /// <summary>
    /// With Any, this sums every main type except ConvertTo, so aether that is already the target
    /// element is not counted. Otherwise it counts only the ConvertFrom element.
    /// </summary>
    private int GetConvertableAetherCount(Aether aether)
    {
        int count = 0;
        if (ConvertFrom == EElement.Any)
        {
            for (int i = 0; i < Aether.AetherMainTypes; i++)
            {
                if(i != (int)ConvertTo)
                {
                    count += aether.Get(i);
                }
            }

            return count;
        }
        else
        {
            return aether.Get(ConvertFrom);
        }
    }

    /// <summary>
    /// Each main element that still has unclaimed aether, other than ConvertTo, draws a random
    /// score, and the highest score wins, so every candidate is equally likely. bestRand starts at
    /// -1, so the first candidate is always accepted.
    /// </summary>
    private EElement GetConvertFromElement(Aether aether, Aether alreadyConvertedAether)
    {
        if (ConvertFrom == EElement.Any)
        {
            EElement convertFrom = EElement.Any;
            float bestRand = -1;
            for (int i = 0; i < Aether.AetherMainTypes; i++)
            {
                if( i != (int)ConvertTo && aether.Get(i) - alreadyConvertedAether.Get(i) > 0)
                {
                    float rand = UnityEngine.Random.Range(0f, 1f);
                    if(rand > bestRand)
                    {
                        convertFrom = (EElement)i;
                        bestRand = rand;
                    }
                }
            }

            return convertFrom;
        }
        else
        {
            return ConvertFrom;
        }
    }
}
