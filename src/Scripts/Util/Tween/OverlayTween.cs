/*
 * Tints a sprite by setting an overlay colour on its material, following a Gradient across each
 * tween's duration after an optional delay. StartTween and QueueTween find or add the component
 * and call Initialize, which replaces the current tween or appends to a queue. Update advances
 * Timer and calls UpdateOverlay; once delay plus duration has elapsed, EndCurrentTween pops the
 * next queued tween, or clears the overlay and disables the component. Queued tweens are removed
 * as they start, so each plays once.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class OverlayTween : MonoBehaviour
{
    [System.Serializable]
    public class OverlayTweenData
    {
        public Gradient Gradient;
        public float Delay;
        public float Duration = .25f;
    }

    public OverlayTweenData StartingTween;
    public List<OverlayTweenData> QueuedTweens;

    public bool IgnoreTimeScale;

    public OverlayTweenData CurrentTween => currentTween;
    private OverlayTweenData currentTween;

    private Material targetMaterial;

    public float Timer
    {
        get;
        set;
    }
    
    private void Awake()
    {
        // A component that starts disabled does not fetch its material or start StartingTween
        // here.
        if (!enabled) return;

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        // Renderer.material yields a per-renderer instance, so the colour change stays on this
        // sprite.
        targetMaterial = spriteRenderer.material;

        if (StartingTween != null)
        {
            SetCurrentTween(StartingTween);
        }
    }

    private void Update()
    {
        Timer += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        UpdateOverlay();
    }

    private void UpdateOverlay()
    {
        // With no current tween set, Update only advances Timer and nothing is drawn.
        if (CurrentTween == null || Timer < CurrentTween.Delay) return;

        if (Timer >= CurrentTween.Duration + CurrentTween.Delay)
        {
            EndCurrentTween();
            return;
        }

        // Example: Delay 0, Duration 0.25 and Timer 0.125 give percent 0.5, the middle of the
        // Gradient.
        float percent = (Timer - CurrentTween.Delay) / CurrentTween.Duration;
        Color color = CurrentTween.Gradient.Evaluate(percent);

        targetMaterial.SetColor("_OverlayColor", color);
    }

    private void SetCurrentTween(OverlayTweenData tweenData)
    {
        currentTween = tweenData;
        Timer = 0;
    }

    private void EndCurrentTween()
    {
        if (QueuedTweens != null && QueuedTweens.Count > 0)
        {
            // The front of the queue is taken and removed, then drawn in the same frame with Timer
            // restarted at 0.
            SetCurrentTween(QueuedTweens[0]);
            QueuedTweens.RemoveAt(0);
            UpdateOverlay();
            return;
        }

        // Color.clear removes the tint when no tweens are left.
        targetMaterial.SetColor("_OverlayColor", Color.clear);

        enabled = false;
    }

    private void StopTweening()
    {
        QueuedTweens?.Clear();
        targetMaterial.SetColor("_OverlayColor", Color.clear);

        enabled = false;
    }

    /// <summary>
    /// A non-queued tween replaces the current one but leaves any queue in place, so queued entries
    /// still follow it.
    /// </summary>
    public void Initialize(Gradient gradient, float duration, float delay, bool queue)
    {
        OverlayTweenData newTween = new OverlayTweenData()
        {
            Gradient = gradient,
            Duration = duration,
            Delay = delay
        };
        enabled = true;

        if (queue)
        {
            QueuedTweens ??= new List<OverlayTweenData>();
            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
        }
    }

    public static void StartTween(GameObject gameObject, Gradient gradient, float duration, float delay, bool queue = false)
    {  
        if (gameObject == null) return;

        // Objects without a SpriteRenderer material are skipped.
        if (gameObject.GetComponent<SpriteRenderer>()?.material != null)
        {
            OverlayTween overlayTween = gameObject.GetComponent<OverlayTween>();
            if (overlayTween == null)
            {
                overlayTween = gameObject.AddComponent<OverlayTween>();
            }

            overlayTween.Initialize(gradient, duration, delay, queue);
        }
    }

    public static void QueueTween(GameObject gameObject, Gradient gradient, float duration, float delay)
    {
        StartTween(gameObject, gradient, duration, delay, true);
    }

    public static void EndTween(GameObject gameObject)
    {
        // Every enabled OverlayTween on the object is stopped.
        var tweens = gameObject.GetComponents<OverlayTween>();
        foreach (var tween in tweens)
        {
            if (tween.enabled)
                tween.StopTweening();
        }
    }
}
