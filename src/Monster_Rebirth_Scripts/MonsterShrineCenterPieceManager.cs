/*
 * Moves and animates the shrine's centre piece. Its spin speed is tweened between
 * IdleSpinningSpeed and MaxSpinningSpeed on the SpriteAnim, its rise is a PositionTween between
 * two local positions fixed in Awake, and its disperse animation runs through the sibling
 * MonsterShrineAnimator. The shrine manager calls SpinUp and StopSpinning when the shrine is
 * accessed or cancelled, and Rise then StartExplosion during activation.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MonsterShrineAnimator))]
public class MonsterShrineCenterPieceManager : MonoBehaviour
{
    [Header("Settings")]
    public float RiseHeight = 1.2f;
    public float MaxSpinningSpeed = 1.5f;
    public float IdleSpinningSpeed = 0.25f;

    [Space]
    [Header("Tweening")]
    public PositionTweenType RiseUpTween = PositionTweenType.Accelerated;
    public PositionTweenType FallDownTween = PositionTweenType.Accelerated;

    private Vector3 startPosition;
    private Vector3 endPosition;

    private MonsterShrineAnimator animator;

    private void Awake()
    {
        startPosition = transform.localPosition;
        // Both y and z grow by RiseHeight. From a local (0,0,0), the default 1.2 gives
        // (0,1.2,1.2).
        endPosition = transform.localPosition + new Vector3(0, RiseHeight, RiseHeight);

        animator = GetComponent<MonsterShrineAnimator>();
    }

    private void Start()
    {
        // The piece spins at idle speed until SpinUp tweens it faster.
        GetComponent<SpriteAnim>().SetSpeed(IdleSpinningSpeed);
    }

    public void SpinUp(float spinUpTime)
    {
        animator.Play(MonsterShrineAnimator.EAnim.TransitionToActive);
        // The tween always starts from IdleSpinningSpeed, not from the current speed. A SpinUp
        // during a spin-down therefore jumps to idle speed before accelerating.
        AnimationSpeedTween.StartTween(gameObject, IdleSpinningSpeed, MaxSpinningSpeed, spinUpTime, AnimationSpeedTween.Type.Linear);
    }

    public void Rise(float riseTime)
    {
        // Always runs from the Awake-time position to the raised one, whatever the piece's current
        // position.
        var tweenData = new PositionTweenData()
        {
            startPosition = startPosition,
            endPosition = endPosition,

            duration = riseTime,
            type = RiseUpTween
        };

        PositionTween.StartTween(gameObject, tweenData);
    }

    public void StopSpinning(float spinDownTime)
    {
        animator.Play(MonsterShrineAnimator.EAnim.TransitionToIdle);
        // The mirror of SpinUp: it tweens from MaxSpinningSpeed down to idle, while the animator
        // plays TransitionToIdle and then chains it into Idle.
        AnimationSpeedTween.StartTween(gameObject, MaxSpinningSpeed, IdleSpinningSpeed, spinDownTime, AnimationSpeedTween.Type.Linear);
    }

    public void StartExplosion()
    {
        StartCoroutine(HandleExplosion());
    }

    private IEnumerator HandleExplosion()
    {
        animator.Play(MonsterShrineAnimator.EAnim.Disperse);

        yield return new WaitForSeconds(animator.Disperse.length);
    }
}
