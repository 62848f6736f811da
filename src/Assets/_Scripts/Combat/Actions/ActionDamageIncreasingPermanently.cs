/*
 * Raises this action's damage by DamageIncrease each time an attack using it kills a target. The
 * increase is kept in a combat variable tied to the caster's skill instance, and that variable is
 * set never to reset. GetDamage adds the stored increase to Damage when the queue is filled, and
 * an ActionHeal on the same object, if any, is told about the kill.
 */
using UnityEngine;

public class ActionDamageIncreasingPermanently : ActionDamage
{
    public int DamageIncrease = 2;
    /// <summary>
    /// Once set, it blocks further increases from this component. Nothing in this class clears it.
    /// </summary>
    protected bool TriggeredIncrease { get; set; } = false;

    /// <summary>
    /// Example: Damage 5 after two recorded kills at 2 each gives 5 + 4 = 9.
    /// </summary>
    protected override int GetDamage(Monster caster)
    {
        return Damage + CombatVariablesManager.Instance.GetVariable(caster.SkillManager.GetAction(Action, false));
    }
    public override void OnPostHit(Referenceable source, Monster target)
    {
        if (target.CurrentHealth <= 0 && !TriggeredIncrease)
        {
            SkillInstance action = (Action.Caster.SkillManager.GetAction(Action, false));
            CombatVariablesManager.Instance.IncreaseVariable(action, DamageIncrease);
            CombatVariablesManager.Instance.GetCombatVariable(action).ResetType = EVariableResetType.Never;
            TriggeredIncrease = true;

            ActionHeal heal = GetComponent<ActionHeal>();
            if (heal != null)
            {
                heal.OnEnemyKilled();
            }
        }

    }
}
