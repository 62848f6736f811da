/*
 * At each round start, while this instance's combat variable reads zero, two triggers are queued
 * that give the target ShieldAmount shield and one stack of Buff. When the owner starts any action
 * that carries an ActionDamage component, the variable is set to 1, and later round starts skip
 * both triggers while it stays 1.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveConcealed : PassiveEffect
{
    public int ShieldAmount = 3;

    public GameObject Buff;
    public override GameObject AppliedBuff { get { return Buff; } }


    public override void OnRoundStart(PassiveInstance instance)
    {
        if (CombatVariablesManager.Instance.GetVariable(instance) == 0)
        {
            QueueTrigger(ApplyEffectShield, instance, instance.Target, 0, 0, 1, false, true);
            QueueTrigger(ApplyEffectBuff, instance, instance.Target, 0, 0, 1, false, true);
        }
    }


    protected void ApplyEffectShield(Monster target, PassiveInstance instance, int param)
    {
        target.AddShield(instance.Owner, instance.Source, new CombinedStat(instance.Owner, instance.Source, ShieldAmount), true);
    }

    protected void ApplyEffectBuff(Monster target, PassiveInstance instance, int param)
    {
        target.BuffManager.AddBuff(Buff.GetComponent<Buff>(), instance.Owner, instance.Source, 1);
    }

    public override void OnActionStarted(PassiveInstance instance, BaseAction action)
    {
        // Only actions with an ActionDamage component count. Any other action leaves the variable
        // as it was, so the shield and buff keep coming.
        if (action.GetComponent<ActionDamage>() != null)
        {
            CombatVariablesManager.Instance.SetVariable(instance, 1);
        }
    }

}
