/*
 * Tweens this object's local scale between two vectors over time, using several curves including
 * pulses, a user curve and a squash-like jump. Tweens can be delayed, repeated or queued. Init
 * copies the data and replaces the active tween or appends it to the queue. SetCurrentTween resets
 * timing, and Update evaluates the curve each frame. On completion, EndTween leaves the object at
 * the tween's final scale and moves on to a repeat, the next queued entry, or finished. When
 * moving to a queued entry, the leftover time from the previous tween is carried into the next
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScaleTweenData
{
    /// <summary>
    /// When set, the start scale is read from the object at the moment the tween actually begins,
    /// which is after any delay, rather than taken from startScale.
    /// </summary>
    public bool startAtCurrentScale;

    [DrawIfAttribute("startAtCurrentScale", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 startScale;

    public Vector3 endScale;
    public float duration;
    public ScaleTweenType type;

    [DrawIfAttribute("type", ScaleTweenType.Custom, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    [Tooltip("The custom tween currently doesn't support negative values")]
    public AnimationCurve customTween;

    public float delay;
    public bool repeat;
}

public class ScaleTween : MonoBehaviour
{
    public ETweenTrigger Trigger;
    public ScaleTweenData TweenData;
    public List<ScaleTweenData> QueuedTweens;
    public bool RestartOnActivate;
    public ScaleTweenData CurrentTween => currentTween;
    public bool IgnoreTimeScale;
    public bool IsFinished => finished;

    private ScaleTweenData currentTween;
    private Vector3 originScale;
    private float dTimeAcc;
    private float currentDelay;
    /// <summary>
    /// Strength of the CubicJump squash. It is divided by 200 for x and by 100 for y, so height
    /// changes twice as much as width.
    /// </summary>
    public float JumpOffset;

    private int queuedTweenIndex;
    private bool finished;

    /// <summary>
    /// The copy detaches the running tween from the caller's object. Queued entries start
    /// immediately only when nothing is playing or the previous tween finished; otherwise they wait
    /// for EndTween.
    /// </summary>
    public void Init(ScaleTweenData newTween, bool queued = false)
    {
        ScaleTweenData tweenDataCopy = new ScaleTweenData();
        tweenDataCopy.startAtCurrentScale = newTween.startAtCurrentScale;
        tweenDataCopy.repeat = newTween.repeat;
        tweenDataCopy.endScale = newTween.endScale;
        // Both the end scale and the start scale get a z of 1, so only x and y are ever tweened.
        tweenDataCopy.endScale.z = 1;

        tweenDataCopy.startScale = newTween.startScale;
        tweenDataCopy.startScale.z = 1;
        tweenDataCopy.duration = newTween.duration;
        tweenDataCopy.type = newTween.type;
        tweenDataCopy.delay = newTween.delay;
        // A missing curve is replaced by an empty one, so the Custom case never evaluates a null
        // curve.
        tweenDataCopy.customTween = newTween.customTween != null ? newTween.customTween : new AnimationCurve();

        // reactive component if needed.
        enabled = true;

        if (queued)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<ScaleTweenData>();
            }

            QueuedTweens.Add(tweenDataCopy);

            if ((currentTween == null || finished) && queuedTweenIndex < QueuedTweens.Count)
            {
                SetCurrentTween(QueuedTweens[queuedTweenIndex]);
                queuedTweenIndex++;
            }
        }
        else
        {
            SetCurrentTween(tweenDataCopy);
            QueuedTweens?.Clear();
            queuedTweenIndex = 0;
        }
    }

    /// <summary>
    /// Plays TweenData itself rather than a copy, so with startAtCurrentScale set, InitStartScale
    /// overwrites TweenData.startScale.
    /// </summary>
    public void RestartTween()
    {
        queuedTweenIndex = 0;
        enabled = true;

        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
        }
    }

    /// <summary>
    /// For queued follow-ups, the previous tween's duration is subtracted from the elapsed time so
    /// the overshoot carries over. Example: a 0.5 s tween ending at 0.52 s starts the next one at
    /// 0.02 s. This subtraction must happen before currentTween is replaced, because CurrentTween
    /// still refers to the old tween at that point.
    /// </summary>
    protected void SetCurrentTween(ScaleTweenData tween, bool isQueuedTween = false)
    {
        finished = false;

        if (isQueuedTween)
        {
            dTimeAcc -= CurrentTween.duration;
        }
        else
        {
            dTimeAcc = 0;
        }
        
        currentTween = tween;


        if (tween.delay == 0f)
        {
            InitStartScale();
            currentDelay = 0f;
        }
        else
        {
            currentDelay = tween.delay;
        }
    }

    /// <summary>
    /// Either captures the live scale as the start, or forces the object to the stored start so the
    /// curve begins there.
    /// </summary>
    private void InitStartScale()
    {
        if (currentTween.startAtCurrentScale)
        {
            currentTween.startScale = transform.localScale;
        }
        else
        {
            transform.localScale = currentTween.startScale;
        }        
    }

    public void StopTween(bool resetScale = false)
    {
        if (resetScale)
        {
            transform.localScale = originScale;
        }

        currentTween = null;
        dTimeAcc = 0f;

        this.enabled = false;
        finished = true;
    }

    /// <summary>
    /// Pulse types return to the start scale, since their curve ends where it began; all other
    /// types end on endScale. A CubicJump therefore snaps to endScale, even though its curve
    /// returns to startScale.
    /// </summary>
    public void EndTween(bool resetScale = false)
    {
        if (currentTween == null) return;

        if (resetScale)
        {
            transform.localScale = originScale;
        }
        else
        {
            if (currentTween.type == ScaleTweenType.PulseEndless || currentTween.type == ScaleTweenType.PulseOnce)
            {
                transform.localScale = currentTween.startScale;
            }
            else
            {
                transform.localScale = currentTween.endScale;
            }

        }      

        if (currentTween != null && currentTween.repeat)
        {
            SetCurrentTween(currentTween);
        }
        else if (QueuedTweens != null && queuedTweenIndex < QueuedTweens.Count)
        {
            // Passing true carries leftover time into the next queued tween, unlike the repeat
            // branch, which restarts at zero.
            SetCurrentTween(QueuedTweens[queuedTweenIndex], true);
            queuedTweenIndex++;
        }
        else
        {
            finished = true;
            if (!RestartOnActivate) this.enabled = false;
        }
    }

    private void Awake()
    {
        if (!enabled)
        {
            return;
        }

        // The reset target is a scale of one on every axis, not the scale the object had before
        // the tween.
        originScale = Vector3.one;

        if (Trigger == ETweenTrigger.OnEnable)
        {
            RestartTween();
        }
    }

    private void OnEnable()
    {
        if (RestartOnActivate)
        {
            RestartTween();

        }
    }

    private void Update()
    {
        if (finished || currentTween == null)
        {
            return;
        }

        if (currentDelay > 0)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            if (currentDelay <= 0f)
            {
                InitStartScale();
            }
            return;
        }

        dTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        switch (currentTween.type)
        {
            case ScaleTweenType.Linear:
                transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, dTimeAcc / currentTween.duration);

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;

            // The first half of the duration goes from start to end and the second half comes
            // back. With a duration of 1, t = 0.25 and t = 0.75 both sit halfway between the two
            // scales.
            case ScaleTweenType.PulseOnce:
                float pulseOncePercentage = dTimeAcc / currentTween.duration;

                if (pulseOncePercentage < 0.5f)
                {
                    transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, pulseOncePercentage * 2f);
                }
                else
                {
                    transform.localScale = Vector3.Lerp(currentTween.endScale, currentTween.startScale, (pulseOncePercentage - 0.5f) * 2f);
                }

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;

            case ScaleTweenType.PulseEndless:
                // A cosine wave: 0 at t = 0, 1 at t = 0.5, back to 0 at t = 1. This case has no
                // end check, so it runs until it is ended from outside.
                float pulseEndlessPercentage = 0.5f - 0.5f * Mathf.Cos((dTimeAcc / currentTween.duration) * Mathf.PI * 2);

                transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, pulseEndlessPercentage);
                break;

            case ScaleTweenType.Accelerated:
                float accValue = Mathf.Pow(dTimeAcc / currentTween.duration, 2);
                transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, accValue);

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;

            case ScaleTweenType.Decelerated:
                float decValue = 1 - Mathf.Pow(1 - dTimeAcc / currentTween.duration, 3);
                transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, decValue);

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;
            case ScaleTweenType.Custom:
                float time = dTimeAcc / currentTween.duration;
                transform.localScale = Vector3.Lerp(currentTween.startScale, currentTween.endScale, currentTween.customTween.Evaluate(time));

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;

            // t follows a cubic that is flat around current = 0.4375, where 1.6 * current - 0.7 =
            // 0 and t = 0.5. The bump t(1-t) peaks at 0.25 there; with JumpOffset 40, this shrinks
            // y by 0.1 and x by 0.05. At current = 1, t clamps to 1, so the offset returns to
            // zero.
            case ScaleTweenType.CubicJump:
                float current = dTimeAcc / currentTween.duration;
                float t = Mathf.Clamp01(Mathf.Pow((1.6f * current) - 0.7f, 3) + 0.5f);

                Vector3 scaleOffset = new Vector3((JumpOffset/200)*(-1*Mathf.Pow(t - 0.5f, 2) + 0.25f), (JumpOffset/100)*(-1 * Mathf.Pow(t - 0.5f, 2) + 0.25f), 0);
                transform.localScale = currentTween.startScale - scaleOffset;

                if (dTimeAcc >= currentTween.duration)
                {
                    EndTween(false);
                }
                break;
        }
    }


    /// <summary>
    /// Queues up a new tween on the object
    /// </summary>
    public static void QueueTween(GameObject gameObject, ScaleTweenData tweenData)
    {

        ScaleTween tween = gameObject.GetComponent<ScaleTween>();
        if (tween == null)
        {
            tween = gameObject.AddComponent<ScaleTween>();
        }

        tween.Init(tweenData, true);

    }

    /// <summary>
    /// Starts a tween on the object, replacing any active one.
    /// </summary>
    public static ScaleTween StartTween(GameObject gameObject, ScaleTweenData tweenData)
    {
        ScaleTween tween = gameObject.GetComponent<ScaleTween>();
        if (tween == null)
        {
            tween = gameObject.AddComponent<ScaleTween>();
        }

        tween.Init(tweenData);

        return tween;
    }

    /// <summary>
    /// Ends the active tween on the object, if any
    /// </summary>
    public static void EndTween(GameObject gameObject, bool resetScale = false)
    {
        // Acts only on an enabled component, which it completes rather than stops.
        ScaleTween tween = gameObject.GetComponent<ScaleTween>();
        if (tween != null && tween.enabled)
        {
            tween.EndTween(resetScale);
        }
    }
}
