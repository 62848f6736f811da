/*
 * Purges enemy aether whenever the owner uses a temporary action, then forgets that action. After
 * the effects of a temporary action complete, a purge trigger is queued. The trigger takes the
 * single enemy target, or a random opposing monster for other target types. For each aether type,
 * it purges up to the action's cost plus any AdditionalAetherConsumed, capped by what that monster
 * holds. When the action finishes outside a preview, the temporary skill is unlearned and AI
 * owners refresh their list.
 */
using UnityEngine;
using UnityEngine.UI;


public class PassiveEagleEyesPurge : PassiveEffect
{
    public override bool IsPurgeEnabler()
    {
        return true;
    }
                    
    public override void OnActionEffectsCompleted(PassiveInstance instance, BaseAction action)
    {
        // State.ActionInstance is the owner's current action, and only temporary ones queue the
        // purge.
        if (instance.Owner.State.ActionInstance.IsTemporary)
        {
            QueueTrigger(PurgeAether, instance, instance.Owner, TriggerPrioPurge);
        }
    }

    protected void PurgeAether(Monster target, PassiveInstance instance, int param)
    {
        Monster monster;
        if(CombatStateManager.Instance.CurrentAction.TargetType == ETargetType.SingleEnemy)
        {
            monster = CombatStateManager.Instance.CurrentAction.Target as Monster;
        }
        else
        {
            monster = Utils.DetermineRandom(CombatController.Instance.GetOppositeMonsters(instance.Owner));
        }

        ActionDamage damageAction = CombatStateManager.Instance.CurrentAction.GetComponent<ActionDamage>();
        // Example: a cost of 2 of one element plus 1 additional against an enemy holding 2 of it
        // purges 2.
        for (int i = 0; i < Aether.AetherTypes; i++)
        {
            int cost = CombatStateManager.Instance.CurrentAction.Cost.Get(i);
            if (damageAction != null && damageAction.AdditionalAetherConsumed != null)
            {
                cost += damageAction.AdditionalAetherConsumed.Get(i);
            }

            int a = Mathf.Min(cost, CombatController.Instance.GetAether(monster).Aether.Get(i));
            if (a > 0)
            {
                // Each element is purged separately, with the owner as source and the current
                // action passed along.
                CombatController.Instance.GetAether(monster).PurgeAether(instance.Owner, monster, CombatStateManager.Instance.CurrentAction, new Aether((EElement)i, a));
            }
        }
    }

    public override void OnActionFinished(PassiveInstance instance, BaseAction action)
    {
        if(instance.Owner.State.ActionInstance.IsTemporary && !CombatStateManager.Instance.IsPreview)
        {
            // The skill is unlearned only after it finishes, so the purge trigger queued earlier
            // can still read CurrentAction's cost.
            instance.Owner.SkillManager.UnlearnSkill(instance.Owner.State.ActionInstance);
            if (!instance.Owner.BelongsToPlayer)
            {
                instance.Owner.AI.UpdateTemporaryActions();
            }
        }
    }

    /// <summary>
    /// After a load, temporary skills get their icons again from a PassiveEagleEyes on the same
    /// object. If there is none, the skills keep the icons they have.
    /// </summary>
    public override void OnSavegameLoaded(PassiveInstance instance)
    {
        foreach (SkillInstance skill in instance.Owner.SkillManager.Actions)
        {
            if (skill.IsTemporary)
            {
                PassiveEagleEyes eagleEyes = GetComponent<PassiveEagleEyes>();
                if(eagleEyes != null)
                {
                    skill.TemporaryIcon = eagleEyes.TemporaryIconSprite;
                    skill.TemporaryOutline = eagleEyes.TemporaryIconOutline;
                }
            }
        }
    }

}
