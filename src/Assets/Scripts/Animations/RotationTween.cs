/*
 * Rotates this object's local transform from a start angle to an end angle about a rotation axis,
 * with an optional delay, easing, looping, repeating and a queue of follow-up tweens. Init copies
 * the incoming data and either replaces the active tween or appends it to QueuedTweens.
 * SetCurrentTween resets the timing state, and Update advances it each frame. When a pass
 * completes, EndTween snaps to the end angle and then repeats the tween, starts the next queued
 * entry or finishes, checked in that order. The static helpers add the component when it is
 * missing, so callers only need a GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotationTween : MonoBehaviour
{
    public RotationTweenData TweenData;
    public List<RotationTweenData> QueuedTweens;
    public ETweenTrigger Trigger;
    public RotationTweenData CurrentTween => currentTween;

    public bool IgnoreTimeScale { get; set; }
    public bool RestartOnActivate { get; set; }

    private RotationTweenData currentTween;
    /// <summary>
    /// Angle used by a reset. Awake sets it to 0, so a reset leaves the object at zero rotation
    /// about the tween's axis.
    /// </summary>
    private float originalRotation;
    private float dTimeAcc;
    private float currentDelay;

    private bool shouldLoop;
    /// <summary>
    /// Loop passes still allowed. It is decremented on each completed pass while shouldLoop holds,
    /// so a starting value of -1 never reaches 0 and loops forever.
    /// </summary>
    private int remainingLoops;

    private int queuedTweenIndex;
    private bool finished;

    /// <summary>
    /// Copies every field so later edits to the caller's object cannot alter a running tween, and
    /// normalizes the axis so the angle scales a unit vector. With queued false, the copy replaces
    /// the active tween and the queue is emptied. With queued true, it is appended and starts at
    /// once only if nothing is playing or the last tween has finished.
    /// </summary>
    public void Init(RotationTweenData newTween, bool queued = false)
    {
        RotationTweenData tweenDataCopy = new RotationTweenData();
        tweenDataCopy.endRotation = newTween.endRotation;
        tweenDataCopy.startRotation = newTween.startRotation;
        tweenDataCopy.duration = newTween.duration;
        tweenDataCopy.type = newTween.type;
        tweenDataCopy.delay = newTween.delay;
        tweenDataCopy.rotationAxis = newTween.rotationAxis.normalized;
        tweenDataCopy.repeat = newTween.repeat;

        tweenDataCopy.shouldLoop = newTween.shouldLoop;
        tweenDataCopy.loopCount = newTween.loopCount;

        if(newTween.type == RotationTweenType.Endless)
        {
            Debug.LogWarning("WARNING - The rotation type \"Endless\" is deprecated. Use a loop count of -1 instead");
        }

        // reactive component if needed.
        enabled = true;

        if (queued)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<RotationTweenData>();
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
    /// Replays TweenData from its start and rewinds the queue. It uses TweenData itself rather than
    /// a copy, so the axis is not normalized here.
    /// </summary>
    public void RestartTween()
    {
        queuedTweenIndex = 0;
        enabled = true;

        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
            transform.localRotation = Quaternion.Euler(0, 0, TweenData.startRotation);
        }
    }

    /// <summary>
    /// With no delay, the start angle is applied now. Otherwise Update applies it when the delay
    /// runs out, so the object keeps its current pose while waiting.
    /// </summary>
    protected void SetCurrentTween(RotationTweenData tween)
    {
        currentTween = tween;
        dTimeAcc = 0f;
        finished = false;
        shouldLoop = tween.shouldLoop;
        remainingLoops = tween.loopCount;

        if (tween.delay == 0f)
        {
            transform.localRotation = Quaternion.Euler(0, 0, tween.startRotation);
            currentDelay = 0f;
        }
        else
        {
            currentDelay = tween.delay;
        }
    }

    /// <summary>
    /// Halts at once without moving to the end angle and without consulting repeat or the queue.
    /// The reset reads CurrentTween before it is cleared.
    /// </summary>
    public void StopTween(bool resetRotation = false)
    {
        if (resetRotation)
        {
            transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * originalRotation);
        }

        currentTween = null;
        dTimeAcc = 0f;

        this.enabled = false;
        finished = true;
    }

    /// <summary>
    /// Places the object at the end angle, or at the reset angle if requested, then picks what
    /// plays next. With RestartOnActivate set, the component stays enabled after finishing.
    /// </summary>
    public void EndTween(bool resetRotation = false)
    {
        if (currentTween == null)
        {
            return;
        }

        if (resetRotation)
        {
            transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * originalRotation);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * CurrentTween.endRotation);
        }

        // Repeat is checked first, so while a repeating tween is active, queued entries never
        // play.
        if (currentTween != null && currentTween.repeat)
        {
            SetCurrentTween(currentTween);
        }
        else if (QueuedTweens != null && queuedTweenIndex < QueuedTweens.Count)
        {
            SetCurrentTween(QueuedTweens[queuedTweenIndex]);
            queuedTweenIndex++;
        }
        else
        {
            finished = true;
            if(!RestartOnActivate) this.enabled = false;
        }
    }

    private void Awake()
    {
        if (!enabled)
        {
            return;
        }

        originalRotation = 0;

        if (Trigger == ETweenTrigger.OnEnable)
        {
            if (TweenData != null)
                Init(TweenData);
        }
    }

    private void OnDisable()
    {
        RotationTween.EndTween(gameObject);
    }

    private void OnEnable()
    {
        if (RestartOnActivate && TweenData != null)
        {
            RestartTween();
        }
    }

    /// <summary>
    /// Time is unscaled when IgnoreTimeScale is set, so the tween keeps running while timeScale is
    /// zero. The frame on which the delay expires does not advance dTimeAcc.
    /// </summary>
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
                transform.localRotation = Quaternion.Euler(0, 0, currentTween.startRotation);
            }
            return;
        }

        dTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        switch (currentTween.type)
        {
            case RotationTweenType.Linear:
                // Mathf.Lerp clamps its fraction to 0..1, so an overshooting frame lands exactly
                // on endRotation. Example: start 0, end 90, duration 2 and 0.5 s elapsed give 22.5
                // degrees about the axis.
                transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * Mathf.Lerp(currentTween.startRotation, currentTween.endRotation, dTimeAcc / currentTween.duration));

                if (dTimeAcc >= currentTween.duration)
                {
                    // With loopCount 2, the first completion drops it to 1, the second to 0, and
                    // the third ends the tween, so three passes play in all.
                    if (shouldLoop && remainingLoops != 0)
                    {
                        // Subtracting the duration instead of zeroing keeps the overshoot, so loop
                        // timing does not drift with frame length.
                        dTimeAcc -= CurrentTween.duration;
                        remainingLoops--;
                    }
                    else
                    {
                        EndTween(false);
                    }
                }
                break;

            // This type wraps forever and never calls EndTween; it stops only through StopTween,
            // EndTween or a new Init.
            case RotationTweenType.Endless:
                transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * Mathf.Lerp(currentTween.startRotation, currentTween.endRotation, dTimeAcc / currentTween.duration));

                if (dTimeAcc >= currentTween.duration)
                {
                    dTimeAcc -= CurrentTween.duration;
                }
                break;

            case RotationTweenType.Accelerated:
                // Quadratic ease-in: halfway through the duration the fraction is 0.25.
                float accValue = Mathf.Pow(dTimeAcc / currentTween.duration, 2);
                transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * Mathf.Lerp(currentTween.startRotation, currentTween.endRotation, accValue));

                if (dTimeAcc >= currentTween.duration)
                {
                    if (shouldLoop && remainingLoops != 0)
                    {
                        dTimeAcc -= CurrentTween.duration;
                        remainingLoops--;
                    }
                    else
                    {
                        EndTween(false);
                    }
                }
                break;

            case RotationTweenType.Decelerated:
                // Cubic ease-out: halfway through the duration the fraction is 1 - 0.125 = 0.875.
                float decValue = 1 - Mathf.Pow(1 - dTimeAcc / currentTween.duration, 3);
                transform.localRotation = Quaternion.Euler(CurrentTween.rotationAxis * Mathf.Lerp(currentTween.startRotation, currentTween.endRotation, decValue));

                if (dTimeAcc >= currentTween.duration)
                {
                    if (shouldLoop && remainingLoops != 0)
                    {
                        dTimeAcc -= CurrentTween.duration;
                        remainingLoops--;
                    }
                    else
                    {
                        EndTween(false);
                    }
                }
                break;
        }
    }


    /// <summary>
    /// Queues up a new tween on the object
    /// </summary>
    public static void QueueTween(GameObject gameObject, RotationTweenData tweenData)
    {
        RotationTween tween = gameObject.GetComponent<RotationTween>();
        if (tween == null)
        {
            tween = gameObject.AddComponent<RotationTween>();
        }

        tween.Init(tweenData, true);
    }

    /// <summary>
    /// Starts a tween on the object, replacing any active one.
    /// </summary>
    public static void StartTween(GameObject gameObject, RotationTweenData tweenData)
    {
        RotationTween tween = gameObject.GetComponent<RotationTween>();
        if (tween == null)
        {
            tween = gameObject.AddComponent<RotationTween>();
        }

        tween.Init(tweenData);
    }

    /// <summary>
    /// Ends the active tween on the object, if any
    /// </summary>
    public static void EndTween(GameObject gameObject, bool resetScale = false)
    {
        // Only an enabled component is ended; a disabled one is left untouched.
        RotationTween tween = gameObject.GetComponent<RotationTween>();
        if (tween != null && tween.enabled)
        {
            tween.EndTween(resetScale);
        }
    }
}
