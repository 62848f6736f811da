/*
 * Queues extra hits from the owner, AmountOfHits per trigger, each dealing a fixed Damage or
 * Damage times one of the owner's stats. CanApplyEffect rejects summon targets, failed chance
 * rolls, non-damaging actions when ActionSubType demands damage, and zero damage. When a hit is
 * applied, it reuses the current action only if the owner cast it, and it retargets if an
 * all-enemies attack's target is already dead. Its elements come from the parameter, the override
 * list or the action, in that order. Retargeting stores a synced target on the instance so that
 * repeated hits aim at the same enemy.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveGrantAdditionalHit : PassiveTriggeredEffect
{
    [Header("Additional Hit")]
    public float Chance = 1.0f;
    public int AmountOfHits = 1;
    public float Damage = 1.0f;
    public bool ScaleWithStat;
    [DrawIf("ScaleWithStat", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public EStat StatToChoseFrom = EStat.CurrentShield;

    public List<EElement> ElementOverride;
    public bool ElementByParameter;
    protected override bool QueuePreviewTrigger => true;
    protected override int GetTriggerCount(PassiveInstance instance) => AmountOfHits;

    protected override float TriggerPriority => TriggerPrioDamage;

    protected override bool CanApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        var action = CombatStateManager.Instance.CurrentAction;

        // Summons are never valid extra-hit targets.
        if (target.IsSummon)
            return false;
        
        if (Chance < 1)
        {
            // Random chances are never taken in previews, and a Chance of 1 or more skips the roll
            // entirely.
            if (CombatStateManager.Instance.IsPreview || Chance < UnityEngine.Random.Range(0.0f, 1.0f))
            {
                return false;
            }
        }

        // The current action is checked only when the inherited ActionSubType setting asks for
        // damaging actions.
        if (ActionSubType == EActionSubType.DamagingAction)
        {
            if (action == null || !action.IsActionSubType(EActionSubType.DamagingAction, instance.Owner))
            {
                return false;
            }
        }

        // Also catches buff-scaled subclasses whose damage comes out as zero.
        if (GetFinalDamage(instance, target) <= 0)
        {
            return false;
        }

        return true;
    }

    protected override void ApplyEffect(Monster target, PassiveInstance instance, int param)
    {
        var action = CombatStateManager.Instance.CurrentAction;
        // An action cast by another monster is dropped, so its elements and targeting are not used
        // for this hit.
        if (action != null && action.Caster != instance.Owner)
        {
            action = null;
        }
        
        // Only all-enemies attacks redirect away from a dead or zero-health target.
        if(action != null && action.TargetType == ETargetType.AllEnemies && target.State.IsDeadOrNoHealth)
        {
            target = DetermineTargetEnemy(instance, target, action);
        }

        // Example: Damage 1.5 scaled by a stat of 10, with multiplier 2, gives 30.
        float damage = GetFinalDamage(instance, target) * instance.Multiplier;
        instance.Owner.HitEnemy(target, action, new CombinedStat(instance, damage, EVariableResetType.Never), GetElements(action, param), instance.Source, instance);
    }

    private List<EElement> GetElements(BaseAction action, int param)
    {
        // The int parameter is read as the element value.
        if (ElementByParameter)
        {
            var elements = new List<EElement>();
            elements.Add((EElement)param);
            return elements;
        }
        
        // An empty override list falls back to the action's own elements.
        if (action != null && ElementOverride.Count == 0)
        {
            return action.Elements;
        }

        if(ElementOverride != null)
        {
            return ElementOverride;
        }

        return new List<EElement>();
    }

    protected override Monster DetermineTargetEnemy(PassiveInstance instance, Monster targetMonster, BaseAction action)
    {
        // Actions from the opposing side give no targeting hint.
        if (action != null && action.Caster.BelongsToPlayer != instance.Owner.BelongsToPlayer)
        {
            action = null;
        }

        // Single-enemy actions pin the synced target to the action's target.
        if (action != null && action.TargetType == ETargetType.SingleEnemy)
        {
            instance.SetSyncTarget(instance, (Monster)action.Target);
            return (Monster) action.Target;
        }

        if (action != null)
        {
            // Keeps the previously synced target while it is still an opponent, so later hits go
            // to the same monster.
            if (CombatController.Instance.GetOppositeMonsters(instance.Owner).Contains(instance.GetSyncTarget(instance)))
            {
                return instance.GetSyncTarget(instance);
            }
            
            // Otherwise picks a new opponent by rating and remembers it.
            var newTarget = Utils.DetermineRated(CombatController.Instance.GetOppositeMonsters(action.Caster),
                monster => ExtraHitTargetMonsterRating(action, monster));
            instance.SetSyncTarget(instance, newTarget);
            return newTarget;
        }

        return base.DetermineTargetEnemy(instance, targetMonster, action);
    }

    public override string GetDescription(PassiveInstance instance)
    {
        // The description computes damage with the owner as the target.
        return Loca.TEXT_FORMAT("+{0} Hit x {1} Damage", AmountOfHits.ToString(), ColorCodes.InfoText(GetFinalDamage(instance, instance.Owner).ToString()));
    }

    protected virtual float GetFinalDamage(PassiveInstance instance, Monster target)
    {
        if (!ScaleWithStat)
            return Damage;
        return instance.Owner.Stats.GetStat(StatToChoseFrom).Value * Damage;
    }
}
