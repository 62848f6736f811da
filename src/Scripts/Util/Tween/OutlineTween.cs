/*
 * Drives a sprite outline through shader properties on the SpriteRenderer's material. While a
 * tween is active, the outline colour follows a Gradient over the tween's duration after an
 * optional delay. The static StartTween and QueueTween find or add the component and call
 * Initialize, which either replaces the current tween or appends to a queue. Update advances Timer
 * and calls UpdateOutline; once delay plus duration has passed, EndCurrentTween moves to the next
 * queued entry by index, or hides the outline and disables the component. Queued entries are kept
 * after playing, so RestartTween can replay them.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class OutlineTween : MonoBehaviour
{
    [System.Serializable]
    public class OutlineTweenData
    {
        public Gradient Gradient;
        public float Delay;
        [Range(0, 3)]
        public int OutlineThickness = 1;
        public float Duration = .25f;
    }

    public OutlineTweenData StartingTween;
    public List<OutlineTweenData> QueuedTweens;

    public ETweenTrigger Trigger;

    public OutlineTweenData CurrentTween => currentTween;
    private OutlineTweenData currentTween;

    private Material targetMaterial;

    /// <summary>
    /// Position of the next queued tween to play; entries are skipped past, not removed.
    /// </summary>
    private int queuedTweenIndex = 0;

    /// <summary>
    /// Seconds since the current tween was set, including its delay.
    /// </summary>
    public float Timer
    {
        get;
        set;
    }

    public bool IgnoreTimeScale
    {
        get;
        set;
    }

    private void Awake()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        // Renderer.material gives this renderer its own material instance, so the shader property
        // changes below affect only this sprite.
        targetMaterial = spriteRenderer.material;

        // Automatic start happens only when the component is enabled and Trigger is Awake;
        // otherwise RestartTween or Initialize starts it.
        if (!enabled) return;

        if (Trigger != ETweenTrigger.Awake)
            return;
        if (StartingTween != null)
        {
            SetCurrentTween(StartingTween);
        }
    }

    private void Update()
    {
        Timer += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        UpdateOutline();
    }

    public void RestartTween()
    {
        queuedTweenIndex = 0;
        enabled = true;

        if (StartingTween != null)
        {
            SetCurrentTween(StartingTween);
        }
    }

    private void UpdateOutline()
    {
        // Nothing is written during the delay, so the outline keeps whatever state it had.
        if (Timer < CurrentTween.Delay) return;

        if (Timer >= CurrentTween.Duration + CurrentTween.Delay)
        {
            EndCurrentTween();
            return;
        }

        // Example: Delay 0.1, Duration 0.25 and Timer 0.2 give percent (0.2 - 0.1) / 0.25 = 0.4.
        float percent = (Timer - CurrentTween.Delay) / CurrentTween.Duration;
        Color color = CurrentTween.Gradient.Evaluate(percent);

        // Each frame turns the outline on and rewrites its thickness and colour.
        targetMaterial.SetInt("_ShowOutline", 1);
        targetMaterial.SetFloat("_OutlineThickness", CurrentTween.OutlineThickness);
        targetMaterial.SetColor("_OutlineColor", color);
    }

    private void SetCurrentTween(OutlineTweenData tweenData)
    {
        currentTween = tweenData;
        Timer = 0;
    }

    private void EndCurrentTween()
    {
        if (QueuedTweens != null && queuedTweenIndex < QueuedTweens.Count)
        {
            // Calling UpdateOutline right away draws the next tween in this same frame. Timer is
            // reset to 0, so the previous frame's overshoot is dropped.
            SetCurrentTween(QueuedTweens[queuedTweenIndex]);
            ++queuedTweenIndex;
            UpdateOutline();
            return;
        }

        targetMaterial.SetInt("_ShowOutline", 0);

        enabled = false;
    }

    /// <summary>
    /// Discards the remaining queue and hides the outline at once, without finishing the current
    /// tween.
    /// </summary>
    private void StopTweening()
    {
        QueuedTweens?.Clear();
        queuedTweenIndex = 0;
        targetMaterial.SetInt("_ShowOutline", 0);

        enabled = false;
    }

    /// <summary>
    /// A non-queued tween replaces the current one and drops any pending queue; a queued one is
    /// only appended.
    /// </summary>
    public void Initialize(Gradient gradient, int outlineThickness, float duration, float delay, bool queue)
    {
        OutlineTweenData newTween = new OutlineTweenData()
        {
            Gradient = gradient,
            OutlineThickness = outlineThickness,
            Duration = duration,
            Delay = delay
        };
        enabled = true;

        if (queue)
        {
            QueuedTweens ??= new List<OutlineTweenData>();
            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
            QueuedTweens?.Clear();
            queuedTweenIndex = 0;
        }
    }

    public static void StartTween(GameObject gameObject, Gradient gradient, int outlineThickness, float duration, float delay, bool queue = false)
    {
        if (gameObject == null) return;

        // Only sprites whose renderer has a material get a tween; otherwise the call does nothing.
        if (gameObject.GetComponent<SpriteRenderer>()?.material != null)
        {
            OutlineTween outlineTween = gameObject.GetComponent<OutlineTween>();
            if (outlineTween == null)
            {
                outlineTween = gameObject.AddComponent<OutlineTween>();
            }

            outlineTween.Initialize(gradient, outlineThickness, duration, delay, queue);
        }
    }

    public static void QueueTween(GameObject gameObject, Gradient gradient, int outlineThickness, float duration, float delay)
    {
        StartTween(gameObject, gradient, outlineThickness, duration, delay, true);
    }

    public static void EndTween(GameObject gameObject)
    {
        // Every enabled OutlineTween on the object is stopped.
        var tweens = gameObject.GetComponents<OutlineTween>();
        foreach (var tween in tweens)
        {
            if (tween.enabled)
                tween.StopTweening();
        }
    }
}
