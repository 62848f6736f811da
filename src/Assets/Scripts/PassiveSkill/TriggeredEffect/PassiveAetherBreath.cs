/*
 * Totals aether the owner consumes in a combat and, once it reaches ConsumeAether, queues one
 * extra attack: the owner gains BuffStacks of BuffGained and starts AttackAction against its
 * opponents, and the timeline waits for that action to finish. The counter is created at combat
 * start, resets at combat end and is disabled after firing.
 */
using UnityEngine;

public class PassiveAetherBreath : PassiveEffect
{
    public int ConsumeAether = 25;
    public int BuffStacks = 2;
    public Buff BuffGained;
    public BaseAction AttackAction;
    public override GameObject AppliedBuff => BuffGained.gameObject;
    
    public override void OnCombatStart(PassiveInstance instance)
    {
        CombatVariablesManager.Instance.InitVariable(instance, EVariableResetType.OnCombatEnd);
    }

    public override void OnConsumeAether(PassiveInstance instance, Aether consumedAether, SkillInstance action)
    {
        if (CombatVariablesManager.Instance.IncreaseAndCheckVariable(instance, consumedAether.TotalCurrentAether, ConsumeAether))
        {
            CombatVariablesManager.Instance.GetCombatVariable(instance).SetDisabled(true);
            QueueTrigger(ExecuteAttack, instance, instance.Owner, TriggerPrioExtraAction, 0, 1, false, true);
        }
    }

    private new void ExecuteAttack(Monster target, PassiveInstance instance, int param)
    {
        // A dead owner gets neither the buff nor the attack when the trigger runs.
        if (instance.Owner.IsDead == false)
        {
            instance.Owner.BuffManager.AddBuff(BuffGained, instance.Owner, instance.Skill, BuffStacks);
            instance.Owner.State.StartIrregularAction(instance, AttackAction, CombatController.Instance.GetOppositeMonsterList(instance.Owner), false, false);

            CombatTimeline.Instance.AddCombatTrigger(new IrregularActionWaitFinishTrigger(instance.Owner));
        }

    }
    
    
}
