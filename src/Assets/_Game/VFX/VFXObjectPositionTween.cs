/*
 * Moves this object's local position from a start point to an end point over a duration, shaped by
 * one of several easing formulas or custom curves, then runs queued tweens in order. Start and end
 * points are resolved once, when a tween becomes current, from the caster, the target or the
 * object's own position plus fixed or randomised offsets. Update advances Timer and UpdatePosition
 * applies the chosen easing after the tween's delay. When delay plus duration has elapsed,
 * EndCurrentTween takes the next queued tween, or snaps to the end and disables the component. The
 * static helpers add the component to a game object on demand and stop its tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VFX))]
public class VFXObjectPositionTween : MonoBehaviour
{
    public enum TargetType { Caster, Target, LocalPosition }

    public enum TweenType {
        Linear, PulseOnce, PulseEndless, Jump,
        Accelerated, Decelerated, DecelerateAccelerate, CubicJump,
        Custom
    }

    [Serializable]
    public class PositionTweenData
    {
        public TargetType StartTarget;
        public Vector3 StartOffset;
        /// <summary>
        /// When set, each axis of RandomStartOffset is a half-range of jitter added around
        /// StartOffset; see GetStartOffset.
        /// </summary>
        public bool RandomizeStartOffset;
        [DrawIf(nameof(RandomizeStartOffset), true)]
        public Vector3 RandomStartOffset;

        public TargetType EndTarget;
        public Vector3 EndOffset;
        public bool RandomizeEndOffset;
        [DrawIf(nameof(RandomizeEndOffset), true)]
        public Vector3 RandomEndOffset;

        public float Duration;
        public TweenType Type;
        [DrawIf(nameof(Type), TweenType.Custom)]
        public AnimationCurve CustomTween;
        public float Delay;
        /// <summary>
        /// Peak height of the upward arc; the Jump and both Pulse easings ignore it, CubicJump
        /// triples it, and Custom scales CustomJumpTween by it.
        /// </summary>
        public float JumpOffset;
        [DrawIf(nameof(Type), TweenType.Custom)]
        public AnimationCurve CustomJumpTween;
    }

    public PositionTweenData StartingTween;
    public List<PositionTweenData> QueuedTweens;

    /// <summary>
    /// Tween being played; null until SetCurrentTween runs.
    /// </summary>
    private PositionTweenData currentTween;
    public PositionTweenData CurrentTween => currentTween;

    /// <summary>
    /// Seconds since the current tween was set; SetCurrentTween resets it, so each queued tween's
    /// Delay counts from its own start.
    /// </summary>
    public float Timer { get; set; }

    public Vector3 StartPosition { get; set; }

    public Vector3 EndPosition { get; set; }

    private VFX parentVFX;

    private void Start() {
        parentVFX = GetComponent<VFX>();

        // Skips the starting tween when Initialize already set one before this first frame.
        if (StartingTween != null && currentTween == null) {
            SetCurrentTween(StartingTween);
        }
    }

    private void Update()
    {
        Timer += Time.deltaTime;

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // Until the delay ends the object stays where SetCurrentTween placed it, on StartPosition.
        if (Timer < CurrentTween.Delay) {
            return;
        }

        // Time spent inside the tween proper, from 0 at the end of the delay up to Duration.
        var tweenTimer = Timer - CurrentTween.Delay;

        switch (CurrentTween.Type)
        {
            case TweenType.Linear:
                UpdatePositionLinear(tweenTimer);
            break;

            case TweenType.PulseOnce:
                UpdatePositionPulseOnce(tweenTimer);
            break;

            case TweenType.PulseEndless:
                UpdatePositionPulseEndless(tweenTimer);
            break;

            case TweenType.Jump:
                UpdatePositionJump(tweenTimer);
            break;

            case TweenType.Accelerated:
                UpdatePositionAccelerated(tweenTimer);
            break;

            case TweenType.DecelerateAccelerate:
                UpdatePositionDecelerateAccelerate(tweenTimer);
            break;

            case TweenType.CubicJump:
                UpdatePositionCubicJump(tweenTimer);
            break;

            case TweenType.Decelerated:
                UpdatePositionDecelerated(tweenTimer);
            break;

            case TweenType.Custom:
                UpdatePositionCustom(tweenTimer);
            break;
        }

        // Ending the tween
        if (Timer >= CurrentTween.Duration + CurrentTween.Delay) {
            EndCurrentTween();
            return;
        }
    }

    // Updating the object position with linear tween
    private void UpdatePositionLinear(float timeInTween)
    {
        var tweenTimer = timeInTween / CurrentTween.Duration;

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);
        // 1 - (2t - 1)^2 is 0 at both ends and 1 at the midpoint; JumpOffset 2 at t 0.25 lifts the
        // object by 1.5.
        transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(tweenTimer * 2 - 1, 2));
    }

    // Updating the object position with the pulse once tween
    private void UpdatePositionPulseOnce(float timeInTween)
    {
        var tweenTimer = timeInTween / CurrentTween.Duration;

        // Reaches EndPosition at half the duration and returns to StartPosition by the end; t 0.75
        // puts it halfway back.
        if (tweenTimer < 0.5f) {
            transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer * 2);
        }
        else {
            transform.localPosition = Vector3.Lerp(EndPosition, StartPosition, (tweenTimer - 0.5f) * 2);
        }
    }

    // Updating the object position with the pulse endless tween
    private void UpdatePositionPulseEndless(float timeInTween)
    {
        // Cosine wave from 0 up to 1 at half Duration and back to 0 at Duration, so one full
        // out-and-back takes Duration.
        var tweenTimer = 0.5f - (0.5f * Mathf.Cos(timeInTween / CurrentTween.Duration * Mathf.PI * 2));

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);
    }

    // Updating the object position with the jump tween
    private void UpdatePositionJump(float timeInTween)
    {
        // Parabola that is 0 at the start, 1 at half Duration and 0 again at the end: the object
        // reaches EndPosition midway and comes back toward StartPosition.
        var tweenTimer = 1 - Mathf.Pow(timeInTween / CurrentTween.Duration * 2 - 1, 2);

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);
    }

    // Updating the object position with accelerated tween
    private void UpdatePositionAccelerated(float timeInTween)
    {
        // Quadratic ease-in: at t 0.5 only a quarter of the path is covered.
        var tweenTimer = Mathf.Pow(timeInTween / CurrentTween.Duration, 2);

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);
        transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(timeInTween / CurrentTween.Duration * 2 - 1, 2));
    }

    // Updating the object position with decelerate to accelerate tween
    private void UpdatePositionDecelerateAccelerate(float timeInTween)
    {
        var xAxis = timeInTween / CurrentTween.Duration;
        float tweenTimer;

        // Three linear pieces: the first 20% of time covers 40% of the path, the middle 60% covers
        // only 20%, and the last 20% covers the remaining 40%. For example, xAxis 0.5 maps to 0.4
        // + 0.2 * 0.5 = 0.5.
        if (xAxis < 0.2f)
        {
            tweenTimer = Mathf.Lerp(0, 0.4f, xAxis / 0.2f);
            transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);

            // The arc follows path progress, not elapsed time, so it stays highest around mid-path
            // during the slow middle section.
            transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(tweenTimer * 2 - 1, 2));
        }
        else if (xAxis < 0.8f)
        {
            tweenTimer = Mathf.Lerp(0.4f, 0.6f, (xAxis - 0.2f) / (0.8f - 0.2f));
            transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);

            transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(tweenTimer * 2 - 1, 2));
        }
        else
        {
            tweenTimer = Mathf.Lerp(0.6f, 1f, (xAxis - 0.8f) / (1f - 0.8f));
            transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenTimer);

            transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(tweenTimer * 2 - 1, 2));
        }
    }

    // Updating the object position with the cubic jump tween
    private void UpdatePositionCubicJump(float timeInTween)
    {
        var tweenTimer = timeInTween / CurrentTween.Duration;
        // Cubic centred on t 0.4375, where the value is 0.5; t 0 gives about 0.157 and t 1 gives
        // 1.229, clamped to 1. The object therefore starts part-way along and reaches the end
        // before t 0.94.
        var tweenVal = Mathf.Clamp01(Mathf.Pow(1.6f * tweenTimer - 0.7f, 3) + 0.5f);

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenVal);
        // -(v - 0.5)^2 + 0.25 peaks at 0.25 when v is 0.5, so the arc's top is 0.75 * JumpOffset;
        // at v 0.157 it is already about 0.13 before tripling.
        transform.localPosition += Vector3.up * (CurrentTween.JumpOffset * 3) * (-1 * MathF.Pow(tweenVal - 0.5f, 2) + 0.25f);
    }

    // Updating the object position with decelerated tween
    private void UpdatePositionDecelerated(float timeInTween)
    {
        // Quadratic ease-out: t 0.5 already covers three quarters of the path.
        var tweenVal = 1 - Mathf.Pow((1 - (timeInTween / CurrentTween.Duration)), 2);

        transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, tweenVal);
        transform.localPosition += Vector3.up * CurrentTween.JumpOffset * (1 - Mathf.Pow(timeInTween / CurrentTween.Duration * 2 - 1, 2));
    }

    // Updating the object position with the custom tween
    private void UpdatePositionCustom(float timeInTween)
    {
        // Moves along the straight line from start to end by the curve's value, which may go below
        // 0 or above 1 to overshoot. If start and end coincide the direction is zero and only the
        // jump curve moves the object.
        var dir = (EndPosition - StartPosition).normalized;
        var dist = Vector3.Distance(StartPosition, EndPosition);

        var tweenVal = timeInTween / CurrentTween.Duration;
        // Caps the curve input at 1 for the final frame, where Timer passes Duration.
        tweenVal = Mathf.Min(tweenVal, 1f);

        transform.localPosition = StartPosition + (dir * dist * CurrentTween.CustomTween.Evaluate(tweenVal));
        transform.localPosition += Vector3.up * CurrentTween.JumpOffset * CurrentTween.CustomJumpTween.Evaluate(tweenVal);
    }

    // Setting up and initializing the current tween
    private void SetCurrentTween(PositionTweenData tweenData)
    {
        currentTween = tweenData;

        Timer = 0;

        // Both points are fixed here, so later movement of the caster or targets is not followed.
        StartPosition = GetPosition(tweenData.StartTarget) + GetStartOffset(tweenData);
        EndPosition = GetPosition(tweenData.EndTarget) + GetEndOffset(tweenData);
        // Snaps to the start so the first frame does not lerp from wherever the object was.
        transform.localPosition = StartPosition;
    }

    private Vector3 GetPosition(TargetType targetType)
    {
        // Fetched lazily because Initialize can reach this before Start has cached the reference.
        if (parentVFX == null) {
            parentVFX = GetComponent<VFX>();
        }

        if (parentVFX == null) {
            return Vector3.zero;
        }

        switch (targetType) {
            case TargetType.Caster: {
                return parentVFX.Caster.GetCenterPosition();
            }

            case TargetType.Target: {
                if (parentVFX.Target is Monster monster) {
                    return monster.GetCenterPosition();
                }
                else if (parentVFX.Target is MonsterList monsterList) {
                    // Picks any index from 0 to Count - 1 at random on each call, so the start and
                    // end of one tween can resolve to different monsters.
                    var monsterIndex = UnityEngine.Random.Range(0, monsterList.Monsters.Count);

                    return monsterList.Monsters[monsterIndex].GetCenterPosition();
                }

                break;
            }

            case TargetType.LocalPosition: {
                // The object's current world position, so the offsets are relative to where it
                // already is.
                return transform.position;
            }
        }

        return Vector3.zero;
    }

    public Vector3 GetStartOffset(PositionTweenData tweenData)
    {
        if (!tweenData.RandomizeStartOffset) {
            return tweenData.StartOffset;
        }

        // Each axis is drawn uniformly within ±RandomStartOffset; (1, 0, 0) jitters x between -1
        // and 1 and leaves y and z at StartOffset.
        var xRandom = UnityEngine.Random.Range(-tweenData.RandomStartOffset.x, tweenData.RandomStartOffset.x);
        var yRandom = UnityEngine.Random.Range(-tweenData.RandomStartOffset.y, tweenData.RandomStartOffset.y);
        var zRandom = UnityEngine.Random.Range(-tweenData.RandomStartOffset.z, tweenData.RandomStartOffset.z);

        return tweenData.StartOffset + new Vector3(xRandom, yRandom, zRandom);
    }

    public Vector3 GetEndOffset(PositionTweenData tweenData)
    {
        if (!tweenData.RandomizeEndOffset) {
            return tweenData.EndOffset;
        }

        // Same per-axis jitter as GetStartOffset, around EndOffset.
        var xRandom = UnityEngine.Random.Range(-tweenData.RandomEndOffset.x, tweenData.RandomEndOffset.x);
        var yRandom = UnityEngine.Random.Range(-tweenData.RandomEndOffset.y, tweenData.RandomEndOffset.y);
        var zRandom = UnityEngine.Random.Range(-tweenData.RandomEndOffset.z, tweenData.RandomEndOffset.z);

        return tweenData.EndOffset + new Vector3(xRandom, yRandom, zRandom);
    }

    // Handle the end of the tween
    private void EndCurrentTween()
    {
        if (QueuedTweens.Count > 0)
        {
            // Takes the queue head, then removes it. UpdatePosition runs at once so the next tween
            // starts on this same frame; a chain of zero-length tweens all resolve within it.
            SetCurrentTween(QueuedTweens[0]);
            QueuedTweens.RemoveAt(0);
            UpdatePosition();
        }
        else
        {
            // With nothing queued, pins the object exactly on EndPosition, since the last eased
            // frame may stop short, and stops Update.
            transform.localPosition = EndPosition;

            enabled = false;
        }
    }

    // Stopping the tweening
    private void StopTweening()
    {
        // Unlike a natural end, this leaves the object where it is rather than snapping to
        // EndPosition.
        QueuedTweens?.Clear();

        enabled = false;
    }

    // Used to initialize a new tween on the object
    public void Initialize(PositionTweenData tweenData, bool queue)
    {
        // Queued tweens wait behind the current one; with queue false the current tween is
        // replaced at once and the queue is kept.
        if (queue)
        {
            if (QueuedTweens == null) {
                QueuedTweens = new List<PositionTweenData>();
            }
            
            QueuedTweens.Add(tweenData);

            return;
        }

        SetCurrentTween(tweenData);
    }

    // Starting the tweening on a gameObject
    public static void StartTween(GameObject gameObject, PositionTweenData tweenData, bool queue = false)
    {
        if (gameObject == null) {
            return;
        }

        // Reuses an existing component, so a new tween replaces or queues on the same one instead
        // of stacking components.
        var vfxPositionTween = gameObject.GetComponent<VFXObjectPositionTween>();
        if (vfxPositionTween == null) {
            vfxPositionTween = gameObject.AddComponent<VFXObjectPositionTween>();
        }

        vfxPositionTween.Initialize(tweenData, queue);
    }

    // Queue a tween
    public static void QueueTween(GameObject gameObject, PositionTweenData tweenData)
    {
        StartTween(gameObject, tweenData, true);
    }

    // Ending all the tweens on a gameObject
    public static void EndTween(GameObject gameObject)
    {
        // Disabled components are skipped.
        var tweens = gameObject.GetComponents<VFXObjectPositionTween>();

        foreach (var tween in tweens) {
            if (tween.enabled) {
                tween.StopTweening();
            }
        }
    }
}
