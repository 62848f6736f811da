/*
 * Moves a Transform's local position from a start point to an end point over time, with easing
 * types, an optional upward arc of JumpHeight, a delay, repeating and a queue. PositionTweenData
 * holds one move. Init copies it and either starts it or appends it to QueuedTweens, and
 * SetCurrentTween resets the clock and, once any delay is over, resolves the start and end points.
 * Update advances dTimeAcc, computes percent per type and writes localPosition. CheckEnd calls
 * EndTween once the duration has passed; it snaps to the final point, then repeats the tween,
 * starts the next queued one by index, or marks the component finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PositionTweenData
{
    /// <summary>
    /// When set, the start point is the position at the moment motion begins, not startPosition.
    /// </summary>
    public bool startAtCurrentPosition;
    [DrawIf("startAtCurrentPosition", false)]
    public Vector3 startPosition;
    
    /// <summary>
    /// When set, endPosition is an offset that is added to the start point before the tween runs.
    /// </summary>
    public bool endRelativeToStart;
    public Vector3 endPosition;
    
    public float duration;
    public PositionTweenType type;
    
    [DrawIf("type", PositionTweenType.Custom)]
    public AnimationCurve customTween;
    
    public float delay;
    
    /// <summary>
    /// Scales the vertical offset that the types using it add on top of the path.
    /// </summary>
    public float JumpHeight;
    
    [DrawIf("type", PositionTweenType.Custom)]
    public AnimationCurve customJumpTween;
    
    /// <summary>
    /// A repeating tween restarts itself in EndTween instead of advancing the queue.
    /// </summary>
    public bool repeat;
}

public class PositionTween : MonoBehaviour
{
    [Header("Settings")]
    public ETweenTrigger Trigger;
    public PositionTweenData TweenData;
    
    public List<PositionTweenData> QueuedTweens;
    
    public bool RestartOnActivate;
    public bool IgnoreTimeScale;
    public ETweenTrigger StopTrigger;
    
    [DrawIf("StopTrigger", ETweenTrigger.None, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.NotEqual)]
    public bool ResetPositionOnStop;

    private PositionTweenData currentTween;

    /// <summary>
    /// Target of resetPosition in StopTween and EndTween; Awake sets it to Vector3.zero, so a reset
    /// moves to the parent-space origin.
    /// </summary>
    private Vector3 originPosition;

    /// <summary>
    /// Reads and writes the running tween's JumpHeight, so a change alters the arc from the next
    /// frame.
    /// </summary>
    public float JumpHeight
    {
        get => currentTween.JumpHeight;
        set => currentTween.JumpHeight = value;
    }

    public PositionTweenData CurrentTween => currentTween;
    
    private float dTimeAcc;
    
    private float currentDelay = 0;
    /// <summary>
    /// Last progress value computed by Update and exposed through Percent; its meaning depends on
    /// the type, for example eased for Accelerated.
    /// </summary>
    private float percent;
    
    /// <summary>
    /// True from the halfway point of a Boomerang tween onward.
    /// </summary>
    private bool boomerangHalfWay;
    
    public bool Paused
    {
        get;
        set;
    }

    public float Percent => percent;
    public bool BoomerangHalfWay => boomerangHalfWay;

    public bool IsFinished => finished;

    /// <summary>
    /// Set by each Init call and passed to EndTween by CheckEnd, so it applies to every tween that
    /// finishes, not only the one given to that Init.
    /// </summary>
    private bool resetPositionAfterAnimation;

    /// <summary>
    /// Index of the next QueuedTweens entry to play; entries are kept, not removed.
    /// </summary>
    private int queuedTweenIndex;

    /// <summary>
    /// Set when the last tween ends or StopTween runs; Update does nothing while it is set.
    /// </summary>
    private bool finished;

    public void Init(PositionTweenData newTween, bool queued = false, bool resetPosition = false)
    {
        // Fields are copied into a fresh instance, so InitStartAndEndPosition, which rewrites the
        // start and end points, changes the copy and not the caller's data.
        PositionTweenData tweenData = new PositionTweenData();
        tweenData.endRelativeToStart = newTween.endRelativeToStart;
        tweenData.endPosition = newTween.endPosition;
        tweenData.startAtCurrentPosition = newTween.startAtCurrentPosition;
        tweenData.startPosition = newTween.startPosition;
        tweenData.duration = newTween.duration;
        tweenData.type = newTween.type;
        tweenData.delay = newTween.delay;
        // Missing curves are replaced with empty AnimationCurves, so Custom mode always has a
        // curve to evaluate.
        tweenData.customTween = newTween.customTween != null ? newTween.customTween : new AnimationCurve();
        tweenData.customJumpTween = newTween.customJumpTween != null ? newTween.customJumpTween : new AnimationCurve();
        tweenData.JumpHeight = newTween.JumpHeight;
        tweenData.repeat = newTween.repeat;

        resetPositionAfterAnimation = resetPosition;
        
        if (queued)
        {
            QueuedTweens ??= new List<PositionTweenData>();
            QueuedTweens.Add(tweenData);

            // When nothing is running, the entry at queuedTweenIndex, the first unplayed one,
            // starts at once; otherwise it waits for EndTween.
            if (currentTween == null || finished)
            {
                SetCurrentTween(QueuedTweens[queuedTweenIndex]);
                ++queuedTweenIndex;
            }
        }
        else
        {
            // Starting directly discards the queue and rewinds the index.
            SetCurrentTween(tweenData);
            QueuedTweens?.Clear();
            queuedTweenIndex = 0;
        }

        enabled = true;
    }

    /// <summary>
    /// Replays TweenData from the beginning and moves the object to its startPosition; this uses
    /// TweenData itself, not a copy.
    /// </summary>
    public void RestartTween()
    {
        queuedTweenIndex = 0;

        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
            transform.localPosition = TweenData.startPosition;
        }
    }

    protected void SetCurrentTween(PositionTweenData tween)
    {
        currentTween = tween;
        dTimeAcc = 0;

        enabled = true;
        finished = false;

        // Resolving the start and end points waits for the delay, so startAtCurrentPosition
        // captures the position when motion begins.
        if (tween.delay == 0)
        {
            InitStartAndEndPosition();
            currentDelay = 0;
        }
        else
        {
            currentDelay = tween.delay;
        }
    }

    private void InitStartAndEndPosition()
    {
        if (currentTween.startAtCurrentPosition)
        {
            currentTween.startPosition = transform.localPosition;
        }
        else
        {
            transform.localPosition = currentTween.startPosition;
        }

        // Example: a start of (1,0,0) with a relative end of (0,2,0) becomes an absolute end of
        // (1,2,0).
        if (currentTween.endRelativeToStart)
        {
            currentTween.endPosition += currentTween.startPosition;
        }
    }

    /// <summary>
    /// Halts without snapping to any end point and clears the current tween.
    /// </summary>
    public void StopTween(bool resetPosition = false)
    {
        if (resetPosition)
        {
            transform.localPosition = originPosition;
        }
        currentTween = null;
        dTimeAcc = 0;
        enabled = false;

        finished = true;
    }

    /// <summary>
    /// Linear, Accelerated, Decelerated, DecelerateAccelerate, CubicJump and Custom snap to
    /// endPosition; any other type, such as PulseOnce, Jump or Boomerang, snaps to startPosition.
    /// </summary>
    public void EndTween(bool resetPosition = false)
    {
        if (resetPosition)
        {
            transform.localPosition = originPosition;
        }
        else if (currentTween != null && (currentTween.type == PositionTweenType.Linear || currentTween.type == PositionTweenType.Accelerated ||
                 currentTween.type == PositionTweenType.Decelerated || currentTween.type == PositionTweenType.DecelerateAccelerate ||
                 currentTween.type == PositionTweenType.CubicJump || currentTween.type == PositionTweenType.Custom))
        {
            transform.localPosition = currentTween.endPosition;
        }
        else if (currentTween != null)
        {
            transform.localPosition = currentTween.startPosition;
        }

        // Repeat restarts the same data, so queued tweens are not reached while it is set.
        if (currentTween != null && currentTween.repeat)
        {
            SetCurrentTween(currentTween);
            return;
        }
        
        if (QueuedTweens != null && queuedTweenIndex < QueuedTweens.Count)
        {
            SetCurrentTween(QueuedTweens[queuedTweenIndex]);
            ++queuedTweenIndex;
        }
        else
        {
            // Finished stops Update; the component stays enabled when RestartOnActivate is set.
            finished = true;
            
            if (!RestartOnActivate)
                enabled = false;
        }
    }

    void Awake()
    {
        if (!enabled) return;
        
        originPosition = Vector3.zero;

        if (Trigger != ETweenTrigger.Awake)
        {
            return;
        }
        
        // Only Awake-triggered components start TweenData here.
        RestartTween();
    }

    public void OnEnable()
    {
        if (RestartOnActivate)
        {
            RestartTween();
        }
    }

    void OnDisable()
    {
        // Disabling runs EndTween for any tween except PulseEndless, snapping the object to that
        // tween's final point.
        if (currentTween != null && currentTween.type != PositionTweenType.PulseEndless)
            EndTween();
    }

    void Update()
    {
        if (finished || currentTween == null || Paused) return;
        
        // During a delay nothing moves; when the delay runs out, the start and end points are
        // resolved and motion begins on the next frame.
        if (currentDelay > 0)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            
            if (currentDelay <= 0)
            {
                InitStartAndEndPosition();
            }
            
            return;
        }

        dTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        // A zero or negative duration skips the curve math, which divides by duration, and ends
        // the tween this frame because dTimeAcc is already at least the duration.
        if (currentTween.duration <= 0)
        {
            CheckEnd();
            return;
        }
        
        switch (currentTween.type)
        {
            case PositionTweenType.Linear:
                percent = dTimeAcc / currentTween.duration;
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                // The arc term JumpHeight * (1 - (2p - 1)^2) is 0 at p = 0 and p = 1 and full
                // height at p = 0.5; for example, p = 0.25 gives 0.75 * JumpHeight.
                transform.localPosition += Vector3.up * (JumpHeight * (1 - Mathf.Pow((percent * 2 - 1), 2)));
                
                CheckEnd();
                break;
            case PositionTweenType.PulseOnce:
                percent = dTimeAcc / currentTween.duration;
                if (percent < 0.5f)
                {
                    transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent * 2);
                }
                else
                {
                    transform.localPosition = Vector3.Lerp(currentTween.endPosition, currentTween.startPosition, (percent - 0.5f) * 2);
                }
                
                CheckEnd();
                break;
            case PositionTweenType.PulseEndless:
                // The period is duration, with the end point reached at half a period; CheckEnd is
                // never called, so only an outside call stops it.
                percent = 0.5f - 0.5f * Mathf.Cos(dTimeAcc / currentTween.duration * Mathf.PI * 2);
                
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                break;
            case PositionTweenType.Jump:
                // The value 1 - (2t - 1)^2 reaches the end point at half the duration and returns
                // to the start by the end; for example, t = 0.25 gives 0.75 of the way.
                percent = 1 - Mathf.Pow((dTimeAcc / currentTween.duration * 2 - 1), 2);
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                
                CheckEnd();
                break;
            case PositionTweenType.Accelerated:
                // The path uses quadratic ease-in while the arc uses raw time, so the arc peaks at
                // half the time, when the path is only a quarter done.
                percent = Mathf.Pow(dTimeAcc / currentTween.duration, 2);
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                transform.localPosition += Vector3.up * JumpHeight * (1 - Mathf.Pow((dTimeAcc / currentTween.duration * 2 - 1), 2));
                
                CheckEnd();
                break;
            case PositionTweenType.DecelerateAccelerate:
                // Time maps to the path in three pieces: the first 20% of time covers 0 to 0.4,
                // the middle 60% covers 0.4 to 0.6, and the last 20% covers 0.6 to 1. For example,
                // percent 0.5 gives (0.5 - 0.2) / 0.6 = 0.5, so fromPercent is 0.5.
                percent = dTimeAcc / currentTween.duration;

                if (percent < 0.2f)
                {
                    float fromPercent = Mathf.Lerp(0f, 0.4f, percent/0.2f);
                    transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, fromPercent);
                    transform.localPosition += Vector3.up * JumpHeight * (1 - Mathf.Pow((fromPercent * 2 - 1), 2));
                }
                else if (percent < 0.8f)
                {
                    float fromPercent = Mathf.Lerp(0.4f, 0.6f, (percent - 0.2f)/0.6f);
                    transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, fromPercent);
                    transform.localPosition += Vector3.up * JumpHeight * (1 - Mathf.Pow((fromPercent * 2 - 1), 2));
                }
                else
                {
                    float fromPercent = Mathf.Lerp(0.6f, 1f, (percent - 0.8f)/0.2f);
                    transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, fromPercent);
                    transform.localPosition += Vector3.up * JumpHeight * (1 - Mathf.Pow((fromPercent * 2 - 1), 2));
                }
                
                CheckEnd();
                break;
            case PositionTweenType.CubicJump:
                float _percent = dTimeAcc / currentTween.duration;
                // The cubic is centred at t = 0.4375, where percent is 0.5. At t = 0 it gives
                // 0.157, and it reaches 1 near t = 0.93, where the clamp holds it.
                percent = Mathf.Clamp01(Mathf.Pow(1.6f * _percent - 0.7f, 3) + 0.5f);

                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                // The lift 3 * JumpHeight * (0.25 - (p - 0.5)^2) peaks at 0.75 * JumpHeight when p
                // = 0.5 and is 0 when p = 1.
                transform.localPosition += Vector3.up * (JumpHeight * 3) * (-1 * Mathf.Pow(percent-0.5f, 2) + .25f);
                
                CheckEnd();
                break;
            case PositionTweenType.Decelerated:
                // Quadratic ease-out: half the time gives 0.75 of the path, while the arc uses raw
                // time.
                percent = 1 - Mathf.Pow(1 - (dTimeAcc / currentTween.duration), 2);
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, percent);
                transform.localPosition += Vector3.up * JumpHeight * (1 - Mathf.Pow((dTimeAcc / currentTween.duration * 2 - 1), 2));
                
                CheckEnd();
                break;
            case PositionTweenType.Custom:
                // The object moves along the start-to-end line by distance times the curve value,
                // which is not clamped, so a curve value above 1 goes past endPosition. The jump
                // curve gives the vertical offset in units of JumpHeight.
                Vector3 direction = (currentTween.endPosition - currentTween.startPosition).normalized;
                float distance = Vector3.Distance(currentTween.startPosition, currentTween.endPosition);
                // Mathf.Min keeps the curves sampled no further than 1 on the final, overshooting
                // frame.
                percent = Mathf.Min((dTimeAcc / currentTween.duration), 1);
                transform.localPosition = currentTween.startPosition + direction * distance * currentTween.customTween.Evaluate(percent) ;
                transform.localPosition += Vector3.up * JumpHeight * currentTween.customJumpTween.Evaluate(percent);
                
                CheckEnd();
                break;
            case PositionTweenType.Boomerang:
                percent = dTimeAcc / currentTween.duration;

                // sin(pi t) rises to its peak at t = 0.5 and falls back to 0, so the object heads
                // toward endPosition and returns to startPosition.
                float overshootPercent = 1.02f * Mathf.Sin(percent * Mathf.PI);
                transform.localPosition += new Vector3(0f, 10f * percent, 0f);
                transform.localPosition = Vector3.Lerp(currentTween.startPosition, currentTween.endPosition, overshootPercent);
                // sin(2 pi t) lifts the object during the first half and lowers it below the path
                // during the second.
                transform.localPosition += Vector3.up * JumpHeight * Mathf.Sin(Mathf.PI * percent * 2);

                if (percent >= 0.5)
                {
                    boomerangHalfWay = true;
                }
                else
                {
                    boomerangHalfWay = false;
                }

                CheckEnd();
                break;
        }
    }

    private void CheckEnd()
    {
        // Uses the resetPosition flag from the most recent Init call.
        if (dTimeAcc >= currentTween.duration)
            EndTween(resetPositionAfterAnimation);
    }

    /// <summary>
    /// Finds or adds the component, then starts the tween at once, discarding any queue; the
    /// component is returned so callers can read IsFinished or Percent.
    /// </summary>
    public static PositionTween StartTween(GameObject gameObject, PositionTweenData tweenData)
    {
        PositionTween positionTween = gameObject.GetComponent<PositionTween>();
        if (positionTween == null)
        {
            positionTween = gameObject.AddComponent<PositionTween>();
        }
        positionTween.Init(tweenData);

        return positionTween;
    }

    /// <summary>
    /// Appends the tween; it starts immediately only if the component is idle.
    /// </summary>
    public static PositionTween QueueTween(GameObject gameObject, PositionTweenData tweenData)
    {
        PositionTween positionTween = gameObject.GetComponent<PositionTween>();
        if (positionTween == null)
        {
            positionTween = gameObject.AddComponent<PositionTween>();
        }
        positionTween.Init(tweenData, true);
        
        return positionTween;
    }

    public static void EndTween(GameObject gameObject, bool resetPosition = false)
    {
        PositionTween positionTween = gameObject.GetComponent<PositionTween>();
        // Disabled components are left alone.
        if (positionTween != null && positionTween.enabled)
        {
            positionTween.EndTween(resetPosition);
        }
    }
}
