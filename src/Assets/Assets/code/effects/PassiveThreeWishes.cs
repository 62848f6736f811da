/*
 * At each turn start, while a per-instance combat counter is below FreeWildAether, the passive
 * raises the counter and generates one Wild aether for its target. Whenever the passive sees
 * aether generated with any Wild in it, the owner gains a shield of ShieldOnGainAether.
 */
using UnityEngine;

public class PassiveThreeWishes : PassiveEffect
{
    public int FreeWildAether = 3; //nb of time the trait is free of charge
    public int WildAetherAmount = 1;
    public int ShieldOnGainAether = 3;

    public override void OnTurnStart(PassiveInstance instance)
    {
        // With the default of 3, counter values 0, 1 and 2 pass, so this path grants at most three
        // free Wild aether while the counter is not reset.
        if ((int)CombatVariablesManager.Instance.GetVariable(instance, null, "") < FreeWildAether)
        {
            CombatVariablesManager.Instance.IncreaseVariable(instance, 1);

            Aether temp= new Aether(EElement.Wild, 1);
            CombatController.Instance.GetAether(instance.Target).GenerateAether(instance.Target, temp, 0f);

        }
    }

    public override void OnGenerateAether(PassiveInstance instance, Aether aether, float delay)
    {
        if (aether.Wild > 0)
        {
            GenerateShield(instance);
        }
    }
    private void GenerateShield(PassiveInstance instance)
    {
        // The shield amount is a combined stat that never resets, credited to the owner and
        // source.
        instance.Owner.AddShield(instance.Owner, instance.Source, new CombinedStat(instance.Owner, instance.Source, ShieldOnGainAether, EVariableResetType.Never));
    }
}
