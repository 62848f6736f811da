/*
 * Extends MonsterAnimator for a multi-part monster. Each state resolves to a container of core,
 * wings, front-arm and back-arm clips, and those clips play together on four SpriteAnim
 * components. Play replaces the base clip lookup with GetAnimationContainer, which swaps the
 * attack and cast containers according to CurrentCustomAnim. The inherited Update still detects
 * the end of the core clip and chains follow-up states. This Play does not call DeathAnimator, and
 * it casts Monster to Chernobog, so the component must sit on that monster type.
 */
using System;
using UnityEngine;

public class MonsterAnimatorChernobog : MonsterAnimator
{
    #region Enums
    /// <summary>
    /// Set from outside through CurrentCustomAnim to pick variant containers. Normal and any state
    /// without a variant use the default containers.
    /// </summary>
    public enum CurrentCustomAnimation
    {
        Normal,
        CorruptedAetherFront,
        CorruptedAetherBack,
        CorruptionsGrasp
    }

    #endregion
    #region Properties
    public CurrentCustomAnimation CurrentCustomAnim { get; set; }
    #endregion
    #region References
    [Header("Additonal Settings")]
    public Vector3 ArmPositonIdle = new Vector3(0, 0, -1);
    public Vector3 ArmPositonNormal = new Vector3(0, 0, 1);
    [Serializable]
    public class ChernobogAnimationContainer
    {
        public AnimationClip CoreAnimation;
        public AnimationClip WingsAnimation;
        public AnimationClip FrontArmAnimation;
        public AnimationClip BackArmAnimation;
        public AnimationClip FrontArmStaggeredAnimation;
        public AnimationClip BackArmStaggeredAnimation;
    }

    [Header("Chernobog Animations")]
    public ChernobogAnimationContainer DetailedCombatIdle;
	public ChernobogAnimationContainer DetailedCombatAttackJump;
	public ChernobogAnimationContainer DetailedCombatAttack;
	public ChernobogAnimationContainer DetailedCombatAttackEnd;
	public ChernobogAnimationContainer DetailedCombatJumpBack;
	public ChernobogAnimationContainer DetailedCombatCastStart;
	public ChernobogAnimationContainer DetailedCombatCast;
	public ChernobogAnimationContainer DetailedCombatCastEnd;
	public ChernobogAnimationContainer DetailedCombatHit;
	public ChernobogAnimationContainer DetailedCombatDeath;
	public ChernobogAnimationContainer DetailedCombatIntro;
    public ChernobogAnimationContainer DetailedCombatTransformation;

    [Header("Specific Chernobog Animations")]
    public ChernobogAnimationContainer DetailedCorruptedAetherAAttackJump;
    public ChernobogAnimationContainer DetailedCorruptedAetherAAttack;
    public ChernobogAnimationContainer DetailedCorruptedAetherAAttackEnd;

    public ChernobogAnimationContainer DetailedCorruptedAetherBAttackJump;
    public ChernobogAnimationContainer DetailedCorruptedAetherBAttack;
    public ChernobogAnimationContainer DetailedCorruptedAetherBAttackEnd;

    public ChernobogAnimationContainer DetailedCorruptionGraspCastStart;
    public ChernobogAnimationContainer DetailedCorruptionGraspCast;
    public ChernobogAnimationContainer DetailedCorruptionGraspCastEnd;

    [Header("Chernobog Animator References")]
    public SpriteAnim WingsAnimator;
    public SpriteAnim FrontArmAnimator;
    public SpriteAnim BackArmAnimator;
    #endregion

    public override void Play(EAnim anim)
    {
        if (!CheckIfAnimationCanBePlayed(anim))
        {
            return;
        }

        ChernobogAnimationContainer container = GetAnimationContainer(anim);
        if (container == null)
        {
            return;
        }
        // Uses the same restart rule as the base class: nothing restarts while all four parts
        // already play this container's clips, except CombatAttack, which always restarts.
        if (!PlayingTheseAnimation(container) || anim == EAnim.CombatAttack)
        {
            // CurrentAnimation is set before the parts play because PlayAnimForEachBodyPart reads
            // it to place the arms.
            CurrentAnimation = anim;
            PlayAnimForEachBodyPart(container);
            isPlayingAnimation = true;
        }
    }

    /// <summary>
    /// The speed argument is applied through the Speed property of the wings and both arms only.
    /// The core SpriteAnim never receives it.
    /// </summary>
    public void PlayAnimForEachBodyPart(ChernobogAnimationContainer container, float speed = 1.0f)
    {

        SpriteAnim.Play(container.CoreAnimation, 1.0f);

        // Wings are shown only while the Chernobog is transformed and the container has a wings
        // clip. Play is still called on them when they are hidden.
        WingsAnimator.gameObject.SetActive(((Chernobog)Monster).IsTransformed && container.WingsAnimation != null);
        WingsAnimator.Play(container.WingsAnimation, 1.0f);
        WingsAnimator.Speed = speed;

        FrontArmAnimator.gameObject.transform.localPosition = CurrentAnimation == EAnim.CombatIdle ? ArmPositonIdle : ArmPositonNormal;
        BackArmAnimator.gameObject.transform.localPosition = CurrentAnimation == EAnim.CombatIdle ? ArmPositonIdle : ArmPositonNormal;


        AnimationClip frontArmClip = GetFrontArmAnimationClip(container);
        // An arm with no clip for its current stagger state is deactivated rather than left on its
        // previous clip.
        FrontArmAnimator.gameObject.SetActive(frontArmClip != null);
        FrontArmAnimator.Play(frontArmClip, 1.0f);
        FrontArmAnimator.Speed = speed;

        AnimationClip backArmClip = GetBackArmAnimationClip(container);
        BackArmAnimator.gameObject.SetActive(backArmClip != null);
        BackArmAnimator.Play(backArmClip, 1.0f);
        BackArmAnimator.Speed = speed;
    }

    private AnimationClip GetBackArmAnimationClip(ChernobogAnimationContainer container)
    {
        // The back arm passes false to IsArmStaggered and the front arm passes true. When that
        // call returns false, the staggered clip is chosen.
        if (!((Chernobog)Monster).IsArmStaggered(false))
        {
            return container.BackArmStaggeredAnimation;
        }
        return container.BackArmAnimation;
    }

    private AnimationClip GetFrontArmAnimationClip(ChernobogAnimationContainer container)
    {
        if (!((Chernobog)Monster).IsArmStaggered(true))
        {
            return container.FrontArmStaggeredAnimation;
        }
        return container.FrontArmAnimation;
    }

    /// <summary>
    /// True only if all four parts match. It uses the same arm selectors, so a change in stagger
    /// state makes it false and forces Play to restart the parts.
    /// </summary>
    public bool PlayingTheseAnimation(ChernobogAnimationContainer container)
    {
        return SpriteAnim.IsPlaying(container.CoreAnimation) && WingsAnimator.IsPlaying(container.WingsAnimation)
            && FrontArmAnimator.IsPlaying(GetFrontArmAnimationClip(container))
            && BackArmAnimator.IsPlaying(GetBackArmAnimationClip(container));
    }

    /// <summary>
    /// Variants apply only to jump, attack and attack end under the two CorruptedAether modes, and
    /// to the three cast states under CorruptionsGrasp. For example, CorruptionsGrasp with
    /// CombatAttack returns DetailedCombatAttack. Order and select states return null, so Play
    /// ignores them here.
    /// </summary>
    public ChernobogAnimationContainer GetAnimationContainer(EAnim anim)
    {
        switch (anim)
        {
            case EAnim.CombatIdle:
                return DetailedCombatIdle;
            case EAnim.CombatActionJump:
                switch (CurrentCustomAnim)
                {
                    case CurrentCustomAnimation.CorruptedAetherFront:
                        return DetailedCorruptedAetherAAttackJump;
                    case CurrentCustomAnimation.CorruptedAetherBack:
                        return DetailedCorruptedAetherBAttackJump;
                }
                return DetailedCombatAttackJump;
            case EAnim.CombatAttack:
                switch (CurrentCustomAnim)
                {
                    case CurrentCustomAnimation.CorruptedAetherFront:
                        return DetailedCorruptedAetherAAttack;
                    case CurrentCustomAnimation.CorruptedAetherBack:
                        return DetailedCorruptedAetherBAttack;
                }
                return DetailedCombatAttack;
            case EAnim.CombatAttackEnd:
                switch (CurrentCustomAnim)
                {
                    case CurrentCustomAnimation.CorruptedAetherFront:
                        return DetailedCorruptedAetherAAttackEnd;
                    case CurrentCustomAnimation.CorruptedAetherBack:
                        return DetailedCorruptedAetherBAttackEnd;
                }
                return DetailedCombatAttackEnd;
            case EAnim.CombatJumpBack:
                return DetailedCombatJumpBack;
            case EAnim.CombatCastStart:
                if (CurrentCustomAnim == CurrentCustomAnimation.CorruptionsGrasp)
                {
                    return DetailedCorruptionGraspCastStart;
                }
                return DetailedCombatCastStart;
            case EAnim.CombatCast:
                if (CurrentCustomAnim == CurrentCustomAnimation.CorruptionsGrasp)
                {
                    return DetailedCorruptionGraspCast;
                }
                return DetailedCombatCast;
            case EAnim.CombatCastEnd:
                if (CurrentCustomAnim == CurrentCustomAnimation.CorruptionsGrasp)
                {
                    return DetailedCorruptionGraspCastEnd;
                }
                return DetailedCombatCastEnd;
            case EAnim.CombatHit:
                return DetailedCombatHit;
            case EAnim.CombatEnemyDeath:
                return DetailedCombatDeath;
            case EAnim.CombatPlayerDeath:
                return DetailedCombatDeath;
            case EAnim.CombatSummonDeath:
                return DetailedCombatDeath;
            case EAnim.CombatIntro:
                return DetailedCombatIntro;
            // Only this override maps CombatTransformation to animation data; the base
            // GetAnimationClip returns null for it.
            case EAnim.CombatTransformation:
                return DetailedCombatTransformation;
            default:
                return null;
        }
    }
}
