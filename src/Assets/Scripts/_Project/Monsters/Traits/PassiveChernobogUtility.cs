/*
 * Drives the Chernobog body. At combat start it builds both arms, can remove the extra turn, and
 * starts a transformation countdown. Each turn end lowers the countdown. An untransformed
 * Chernobog at or below the health threshold, or at a countdown of 0, queues a single
 * transformation. Otherwise each arm's respawn counter ticks. Until transformation, lethal damage
 * is capped to leave 1 health. Once health reaches 0, both arms and both corrupted copies are set
 * to 0 health as well.
 */
using UnityEngine;

public class PassiveChernobogUtility : PassiveEffect
{
    [Header("Settings")]
    public bool StartsCombatWithoutSecondTurn = true;

    /// <summary>
    /// This is a fraction of max health: at 0.75 and 1000 max health, transformation triggers at
    /// 750 health or below.
    /// </summary>
    public float TransformationThreshold = 0.75f;
    public int ChernobogTransformTimer = 3;
    public int ArmRespawnRounds = 3;
    [Header("Transformation")]
    public float PercentHealthHealOnTransformation = 0.12f;

    public const string ChernobogTransformationCountDown = "CHERNOBOG_TRANSFORMATION_COUNTDOWN";
    public const string QueuedTransformationIdentifier = "CHERNOBOG_QUEUED_TRANSFORMATION";
    public const string FrontArmIdentifier = "CHERNOBOG_FRONT_ARM";
    public const string BackArmIdentifier = "CHERNOBOG_BACK_ARM";

    public override void OnCombatStart(PassiveInstance instance)
    {
        ((Chernobog)instance.Owner).InitializeBothArms();

        if (StartsCombatWithoutSecondTurn)
        {
            instance.Owner.GetsAdditionalTurn = false;
        }

        // Starting at 3, the turn-end decrements reach 0 at the third turn end, so transformation
        // happens by then at the latest.
        CombatVariablesManager.Instance.SetVariable(instance, ChernobogTransformationCountDown, ChernobogTransformTimer);
    }

    /// <summary>
    /// Custom animations set by the arm passives last until the end of the current action and are
    /// then reset to Normal here.
    /// </summary>
    public override void OnActionFinishedLate(PassiveInstance instance, BaseAction action)
    {
        ((MonsterAnimatorChernobog)instance.Owner.Animator).CurrentCustomAnim = MonsterAnimatorChernobog.CurrentCustomAnimation.Normal;
    }

    public override Monster TryToJumpOnEnemy_AnimationOnlyOther(PassiveInstance instance, Monster attacker, Monster target)
    {
        // Attacks aimed at either arm are redirected in animation to the body; all other targets
        // return null.
        if (target == ((Chernobog)instance.Owner).FrontArm || target == ((Chernobog)instance.Owner).BackArm)
        {
            return instance.Owner;
        }
        return null;
    }

    public override void OnAllyDeath(PassiveInstance instance, Monster ally)
    {
        if (IsPreview())
        {
            return;
        }

        if (((Chernobog)instance.Owner).FrontArm == ally)
        {
            // The displayed counter starts the arm's respawn wait, which CheckArm counts down each
            // turn end.
            CombatVariablesManager.Instance.SetVariable(instance, FrontArmIdentifier, ArmRespawnRounds).IsDisplayed = true;
            ((Chernobog)instance.Owner).FrontArm = null;
            ((Chernobog)instance.Owner).Animator.Play(((Chernobog)instance.Owner).Animator.CurrentAnimation);
        }
        else if (((Chernobog)instance.Owner).BackArm == ally)
        {
            CombatVariablesManager.Instance.SetVariable(instance, BackArmIdentifier, ArmRespawnRounds).IsDisplayed = true;
            ((Chernobog)instance.Owner).BackArm = null;
            ((Chernobog)instance.Owner).Animator.Play(((Chernobog)instance.Owner).Animator.CurrentAnimation);
        }
    }

    public override void OnTurnEnd(PassiveInstance instance)
    {
        {
            // Trace from a timer of 3: the countdown reads 3 and becomes 2, then 1, then 0, and
            // the third turn end queues the transformation.
            int countdown = CombatVariablesManager.Instance.GetVariable(instance, ChernobogTransformationCountDown);
            countdown = countdown - 1;
            CombatVariablesManager.Instance.SetVariable(instance, ChernobogTransformationCountDown, countdown);

            if (!((Chernobog)instance.Owner).IsTransformed)
            {
                if (instance.Owner.CurrentHealth <= TransformationThreshold * instance.Owner.MaxHealth || countdown <= 0)
                {
                    QueueTransformation(instance, instance.Owner);
                    // Returning here skips this turn's arm checks; StartTransformation runs them
                    // itself.
                    return;
                }
            }

            CheckArm(instance, true);
            CheckArm(instance, false);
        }
    }

    private static void CheckArm(PassiveInstance instance, bool frontArm)
    {
        // The counter is the one OnAllyDeath sets under the matching arm identifier. A missing or
        // zero counter means that arm is not waiting to respawn.
        CombatVariable combatvariable = CombatVariablesManager.Instance.GetCombatVariable(instance, null, frontArm ? FrontArmIdentifier : BackArmIdentifier);

        if (combatvariable != null && combatvariable.Value > 0)
        {
            // With ArmRespawnRounds at 3, the arm is rebuilt on the third check after its death.
            combatvariable.Value--;

            if (combatvariable.Value == 0)
            {
                if (frontArm && ((Chernobog)instance.Owner).FrontArm == null)
                {
                    ((Chernobog)instance.Owner).SetUpFrontArm();
                }
                else if (((Chernobog)instance.Owner).BackArm == null)
                {
                    ((Chernobog)instance.Owner).SetUpBackArm();
                }

                // The counter is hidden once it reaches 0, and later checks skip it because it is
                // no longer above zero.
                combatvariable.IsDisplayed = false;
            }
        }
    }

    public override void OnRoundStart(PassiveInstance instance)
    {
        ((Chernobog)instance.Owner).RandomisePoiseForArmsAndChernobog();
    }

    public override void OnTakeDamageEarly(PassiveInstance instance, CombinedStat damage, Monster sourceMonster)
    {
        // After transformation, or during a preview, damage passes through unchanged.
        if (((Chernobog)instance.Owner).IsTransformed || IsPreview())
            return;

        // The comparison uses rounded-up damage. With 50 health and 50.2 damage, the ceiling of 51
        // is at least 50, so damage becomes 49 and 1 health remains.
        if (instance.Owner.CurrentHealth <= damage.CeilToInt)
        {
            damage.Value = instance.Owner.CurrentHealth - 1;
        }
    }

    public override void OnTakeDamage(PassiveInstance instance, CombinedStat damage)
    {
        // Only reached once damage has dropped the body to 0 or below; the arms and copies then
        // fall with it.
        if (instance.Owner.CurrentHealth <= 0)
        {
            if(((Chernobog)instance.Owner).FrontArm != null)
            {
                foreach (StaggerDefine stagger in ((Chernobog)instance.Owner).FrontArm.SkillManager.StaggerDefines)
                {
                    // Each arm's stagger defines are set to their maximum hits before that arm's
                    // health is zeroed.
                    stagger.SetHits(stagger.MaxHits, 0);
                }
                ((Chernobog)instance.Owner).FrontArm.Stats.CurrentHealth = 0;
            }

            if (((Chernobog)instance.Owner).BackArm != null)
            {
                foreach (StaggerDefine stagger in ((Chernobog)instance.Owner).BackArm.SkillManager.StaggerDefines)
                {
                    stagger.SetHits(stagger.MaxHits, 0);
                }
                ((Chernobog)instance.Owner).BackArm.Stats.CurrentHealth = 0;
            }

            if (((Chernobog)instance.Owner).TopCorruptedMonster != null)
            {
                ((Chernobog)instance.Owner).TopCorruptedMonster.Stats.CurrentHealth = 0;
            }

            if (((Chernobog)instance.Owner).BotCorruptedMonster != null)
            {
                ((Chernobog)instance.Owner).BotCorruptedMonster.Stats.CurrentHealth = 0;
            }
        }
    }

    #region Transformation Effect

    public void QueueTransformation(PassiveInstance instance, Monster chernobog)
    {
        // The flag makes the transformation queue only once: while it is at least 1, further calls
        // return early.
        CombatVariable combatvariable = CombatVariablesManager.Instance.GetCombatVariable(instance, null, QueuedTransformationIdentifier);
        if (combatvariable != null && combatvariable.Value >= 1)
        {
            return;
        }

        CombatVariablesManager.Instance.SetVariable(instance, null, QueuedTransformationIdentifier, 1);
        QueueTrigger(StartTransformation, instance, chernobog, TriggerPrioExtraAction, forceImmediateExecution: true);
    }

    // This needs `target` and `param` to work with OwnerCatDamageHit.
    // ReSharper disable once UnusedParameter.Global
    // ReSharper disable once UnusedParameter.Local
    // ReSharper disable once MemberCanBeMadeStatic.Global
    public void StartTransformation(Monster target, PassiveInstance instance, int param)
    {
        ((Chernobog)target).Transformation();
        CheckArm(instance, true);
        CheckArm(instance, false);

        target.Animator.Play(MonsterAnimator.EAnim.CombatTransformation);
        // The heal is a share of max health: at 0.12 and 1000 max health, the body heals 120.
        target.Heal(target, instance.Source, new CombinedStat(target.MaxHealth * PercentHealthHealOnTransformation));
        // Adds a trigger built on the transformed monster, so that later triggers queue behind it.
        CombatTimeline.Instance.AddCombatTrigger(new ChernobogTransformActionWaitFinishTrigger(target));
    }
    #endregion
}
