/*
 * Animates a LineRenderer's widthMultiplier from a start width to an end width over a duration,
 * using one of several easing shapes, with an optional delay and a queue of follow-up tweens. Init
 * or Awake passes a WidthTweenData to SetCurrentTween, which resets the clock and either snaps to
 * the start width or arms the delay. Update then advances the accumulated time each frame and
 * writes the eased width. When a finite tween runs out, EndTween snaps to its final width and
 * either pulls the next queued tween, carrying over leftover time, or disables the component so
 * Update stops.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineRendererWidthTween : MonoBehaviour
{
    [System.Serializable]
    public class WidthTweenData
    {
        public float startWidth;
        public float endWidth;
        public float duration;
        public Type type;
    
        [DrawIf("type", Type.Custom)]
        [Tooltip("The custom tween currently doesn't support negative values")]
        public AnimationCurve customTween;
        public float delay;
    }
    
    public WidthTweenData TweenData;
    
    public List<WidthTweenData> QueuedTweens;
    public bool IgnoreTimeScale = false;
    
    private WidthTweenData currentTween;
    /// <summary>
    /// Width read from the LineRenderer in Awake; EndTween(true) restores it instead of the tween's
    /// own final width.
    /// </summary>
    private float originWidth;
    
    /// <summary>
    /// Seconds elapsed in the current tween after its delay; dividing by duration gives the 0-to-1
    /// progress.
    /// </summary>
    private float dTimeAcc;
    
    private float currentDelay = 0;
    
    public WidthTweenData CurrentTween => currentTween;

    public enum Type
    {
        Linear,
        PulseOnce,
        PulseEndless,
        Accelerated,
        Decelerated,
        Custom
    }

    private LineRenderer lineRenderer;

    /// <summary>
    /// Enabling the component is what lets Update run the tween. With queued set the tween is only
    /// appended and the running tween is untouched; otherwise it replaces the current tween at
    /// once.
    /// </summary>
    public void Init(float startWidth, float endWidth, float duration, Type type = Type.Linear, float delay = 0f, bool queued = false)
    {
        WidthTweenData newTween = new WidthTweenData();
        newTween.endWidth = endWidth;
        newTween.startWidth = startWidth;
        newTween.duration = duration;
        newTween.type = type;
        newTween.delay = delay;

        
        enabled = true;
        if (queued)
        {
            QueuedTweens ??= new List<WidthTweenData>();
            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
        }
    }
    
    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        originWidth = lineRenderer.widthMultiplier;
        
        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
        }
    }
    
    void Update()
    {
        // While a delay is pending the width is not touched and time does not accumulate. On the
        // frame the delay runs out the width jumps to startWidth, and progress starts on the next
        // frame.
        if (currentDelay > 0)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            
            if (currentDelay <= 0)
            {
                lineRenderer.widthMultiplier = currentTween.startWidth;
            }
            
            return;
        }

        dTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        switch (currentTween.type)
        {
            case Type.Linear:
                // Mathf.Lerp clamps its factor to 0..1, so overshoot past duration still yields
                // endWidth. Example: start 1, end 3, duration 2 and 0.5 s elapsed give factor 0.25
                // and width 1.5.
                lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, dTimeAcc / currentTween.duration);
                
                if (dTimeAcc >= currentTween.duration)
                    EndTween();
                break;
            case Type.PulseOnce:
                // The first half goes from start to end and the second half goes back. For
                // example, percent 0.75 gives (0.75 - 0.5) * 2 = 0.5, halfway back from endWidth
                // toward startWidth.
                float percent = dTimeAcc / currentTween.duration;
                if (percent < 0.5f)
                {
                    lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, percent * 2);
                }
                else
                {
                    lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.endWidth, currentTween.startWidth, (percent - 0.5f) * 2);
                }
                
                if (dTimeAcc >= currentTween.duration)
                    EndTween();
                break;
            case Type.PulseEndless:
                // A cosine wave whose period is duration: 0 s gives factor 0 (startWidth), and
                // duration/2 gives cos(pi) = -1, so factor 1 (endWidth), then it swings back. This
                // case never calls EndTween, so it runs until EndTween is called from outside.
                percent = 0.5f - 0.5f * Mathf.Cos(dTimeAcc / currentTween.duration * Mathf.PI * 2);
                
                    lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, percent);
                break;
            case Type.Accelerated:
                // Quadratic ease-in: halfway through the time, the factor is 0.25.
                percent = Mathf.Pow(dTimeAcc / currentTween.duration, 2);
                lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, percent);
                
                if (dTimeAcc >= currentTween.duration)
                    EndTween();
                break;
            case Type.Decelerated:
                // Cubic ease-out: halfway through the time, the factor is 1 - 0.5^3 = 0.875.
                percent = 1 - Mathf.Pow(1 - (dTimeAcc / currentTween.duration), 3);
                lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, percent);
                
                if (dTimeAcc >= currentTween.duration)
                    EndTween();
                break;
            case Type.Custom:
                percent = dTimeAcc / currentTween.duration;

                // The curve's output, not raw time, is the lerp factor. Lerp clamps it to 0..1, so
                // the width stays between startWidth and endWidth.
                lineRenderer.widthMultiplier = Mathf.Lerp(currentTween.startWidth, currentTween.endWidth, currentTween.customTween.Evaluate(percent));
                if (dTimeAcc >= currentTween.duration)
                    EndTween();
                break;
        }
    }
    
    protected void SetCurrentTween(WidthTweenData tween, bool isQueuedTween = false)
    {
        // When advancing from the queue, the finished tween's duration is subtracted instead of
        // zeroing the clock, so the frame's overshoot carries into the next tween. CurrentTween
        // still refers to the old tween here because currentTween is assigned below. Example: a
        // tween of duration 1 that ended at 1.03 s makes the next one start at 0.03 s.
        if (isQueuedTween)
        {
            dTimeAcc -= CurrentTween.duration;
        }
        else
        {
            dTimeAcc = 0;
        }
        

        currentTween = tween;

        // With no delay the width snaps to startWidth now; otherwise Update snaps it when the
        // delay expires.
        if (tween.delay == 0)
        {
            lineRenderer.widthMultiplier = tween.startWidth;
            currentDelay = 0;
        }
        else
        {
            currentDelay = tween.delay;
        }
    }

    /// <summary>
    /// Pulse types end where they began, at startWidth; the other types end at endWidth.
    /// </summary>
    public void EndTween(bool resetScale = false)
    {
        if (resetScale)
        {
            lineRenderer.widthMultiplier = originWidth;
        }
        else if (currentTween.type == Type.PulseOnce || currentTween.type == Type.PulseEndless)
        {
            lineRenderer.widthMultiplier = currentTween.startWidth;
        }
        else
        {
            lineRenderer.widthMultiplier = currentTween.endWidth;
        }

        // The queue is consumed from the front; with nothing left, the component disables itself.
        if (QueuedTweens != null && QueuedTweens.Count > 0)
        {
            SetCurrentTween(QueuedTweens[0], true);
            QueuedTweens.RemoveAt(0);
        }
        else
        {
            enabled = false;
        }
    }
}
