/*
 * Permanently raises Max Health once per combat for a skill used by a player-owned monster.
 * StartAction reads a per-skill combat variable and stops if it is above 0; otherwise it queues
 * ModifyMaxHealth per target. ModifyMaxHealth applies the increase and sets the variable to 1.
 * GetDescription reads the same variable to strike the text through once the skill has been used.
 */
using UnityEngine;

public class ActionModifyMaxHealth : ActionModifier
{
    public int   MaxHealthAmount = 1;
    public float ApplyDelay      = 0;

    public bool      OverrideTarget = false;
    
    [DrawIf("OverrideTarget", true)] 
    public ETargetType Target = ETargetType.SelfOrOwner;
    
    public override void StartAction()
    {
        // The flag is read before anything is queued, so every target of this use is raised; later
        // uses see 1 and stop.
        var variable = CombatVariablesManager.Instance.GetVariable(GetAssociatedSkillInstance(Action.Caster.State.ActionInstance), null);
        if (variable > 0)
            return;
        
        if (!Action.Caster.BelongsToPlayer)
            return;
        
        if (OverrideTarget)
            AddQueueEntryPerTarget(AddMaxHealth, Target, ApplyDelay);
        else
            AddQueueEntryPerTarget(AddMaxHealth, action.Target, ApplyDelay);
    }

    /// <summary>
    /// Breach-the-Void instances are swapped for the owner's SkillManager entry for the same
    /// action, so both forms read and write one flag.
    /// </summary>
    SkillInstance GetAssociatedSkillInstance(SkillInstance instance)
    {
        if (instance.IsBreachTheVoid)
            instance = instance.Owner.SkillManager.GetAction(instance.Action, false);

        return instance;
    }

    public void AddMaxHealth(Monster target, float delay)
    {
        float actionQueueTime = action.GetActionQueueTime(target, delay, 0.4f);
        action.AddToActionQueue(new DelegateQueueItem.TriggerQueueItem(ModifyMaxHealth), target, actionQueueTime);
    }

    void ModifyMaxHealth(BaseAction action, Monster target)
    {
        target.Stats.MaxHealthIncrease += MaxHealthAmount;

        // Stats are recalculated after the increase is raised so the new maximum takes effect.
        target.Stats.Calculate(true);
        
        var skillInstance = GetAssociatedSkillInstance(this.action.Caster.State.ActionInstance);

        CombatVariablesManager.Instance.SetVariable(skillInstance, 1);

    }

    public override string GetDescription(SkillInstance skillInstance)
    {
        var target = OverrideTarget ? Target : skillInstance.Action.TargetType;
        
        var desc = string.Empty;
        if (target == ETargetType.SelfOrOwner)
        {
            // SelfOrOwner gets this wording; other target types get the "their" wording only when
            // the target is not overridden, otherwise the text stays empty.
            desc =
                Loca.TEXT_FORMAT(
                    "Permanently increases {{Max Health}} by {0} when used for the first time each combat.",
                    ColorCodes.InfoText(MaxHealthAmount));
        }
        else if (!OverrideTarget)
        {
            desc =
                Loca.TEXT_FORMAT(
                    "Permanently increases their {{Max Health}} by {0} when used for the first time each combat.",
                    ColorCodes.InfoText(MaxHealthAmount));
        }

        var variable = CombatVariablesManager.Instance.GetVariable(GetAssociatedSkillInstance(skillInstance), null);
        // Once the flag is set, the text is wrapped in strikethrough tags.
        if (variable > 0)
            desc = "<s>" + desc + "</s>";
        
        return desc;
    }
}
