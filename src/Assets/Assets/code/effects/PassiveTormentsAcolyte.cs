/*
 * Each time an action starts, two triggers are queued. One adds Stacks of the Buff prefab's buff
 * to the monsters opposite the owner, and the other heals the boss or deity by HealAmount.
 */
using UnityEngine;

public class PassiveTormentsAcolyte : PassiveEffect
{
    public GameObject Buff;

    public float Chance=1f;
    public int Stacks=1;
    public int HealAmount =10;

    public override void OnActionStarted(PassiveInstance instance, BaseAction action)
    {
        QueueTrigger(ApplyTerror, instance, CombatController.Instance.GetOppositeMonsterList(instance.Owner), TriggerPrioBuff);
        QueueTrigger(HealChernobog, instance, CombatController.Instance.GetBossOrDeity(), TriggerPrioHeal);
    }

    protected void ApplyTerror(Monster target, PassiveInstance instance, int param)
    {
        // Buff is a GameObject, so the prefab must carry a Buff component, which is fetched on
        // each application.
        target.BuffManager.AddBuff(Buff.GetComponent<Buff>(),instance.Owner, instance.Source, Stacks);
    }

    protected void HealChernobog(Monster target, PassiveInstance instance, int param)
    {
        target.Heal(instance.Owner, instance.Source, new CombinedStat(HealAmount));
    }

}
