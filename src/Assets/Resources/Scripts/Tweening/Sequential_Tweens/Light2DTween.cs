/*
 * Animates a URP Light2D's color, intensity and inner and outer point-light radii between start
 * and end values held in a Light2DTweenData record. Init or static StartTween make a record
 * current or append it to QueuedTweens. SetCurrentTween resets the elapsed time and either applies
 * the start state or begins a delay countdown. Update turns the elapsed time into a factor
 * according to the type and passes it to ApplyTween, which interpolates every value. CheckEndTween
 * then calls EndTween, which applies the final state and either takes the next queued record or
 * disables the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[Serializable]
public class Light2DTweenData
{
    public float Duration;
    public float Delay;
    public Light2DTweenType Type;
    [DrawIf("Type", Light2DTweenType.Custom)]
    public AnimationCurve CustomTween;
    /// <summary>
    /// CustomSeparate evaluates three curves at the same progress: one for color, one for
    /// intensity, and one shared by the inner and outer radius.
    /// </summary>
    [DrawIf("Type", Light2DTweenType.CustomSeparate)]
    public AnimationCurve CustomColorTween;
    [DrawIf("Type", Light2DTweenType.CustomSeparate)]
    public AnimationCurve CustomIntensityTween;
    [DrawIf("Type", Light2DTweenType.CustomSeparate)]
    public AnimationCurve CustomRadiusTween;

    public Color StartColor;
    public Color EndColor;

    public float StartIntensity;
    public float EndIntensity;

    public float StartInnerRadius;
    public float EndInnerRadius;
    public float StartOuterRadius;
    public float EndOuterRadius;
}
public class Light2DTween : MonoBehaviour
{
    public Light2DTweenData TweenData;
    public List<Light2DTweenData> QueuedTweens;
    public bool IgnoreTimeScale;

    private Light2DTweenData currentTween;
    public Light2DTweenData CurrentTween { get => currentTween; }
    public float DTimeAcc { get; set; }

    private float currentDelay;
    private Light2D lightSource;

    /// <summary>
    /// A queued record is appended even when nothing is running, and it becomes current only when
    /// EndTween next runs.
    /// </summary>
    public void Init(Light2DTweenData newTween, bool queued = false)
    {
        if (queued)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<Light2DTweenData>();
            }

            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
        }

        enabled = true;
    }
    protected void SetCurrentTween(Light2DTweenData tween)
    {
        currentTween = tween;
        DTimeAcc = 0f;

        if (tween.Delay == 0f)
        {
            ApplyTween(0);
            currentDelay = 0f;
        }
        else
        {
            currentDelay = tween.Delay;
        }
    }

    /// <summary>
    /// Ends the current tween and starts the next queued one, if any.
    /// </summary>
    public void EndTween(bool clearQueuedTweens = false)
    {
        // Pulses end at their start state (factor 0) and other types at their end state (factor
        // 1). For Custom this gives the plain end values, not the curve's value at 1, while
        // CustomSeparate passes 1 through its curves.
        ApplyTween(currentTween.Type == Light2DTweenType.PulseOnce || currentTween.Type == Light2DTweenType.PulseEndless ? 0 : 1);

        if (QueuedTweens != null && clearQueuedTweens)
        {
            QueuedTweens.Clear();
        }

        // Records are taken from the front and removed, so the queue cannot be replayed.
        if (QueuedTweens != null && QueuedTweens.Count > 0)
        {
            SetCurrentTween(QueuedTweens[0]);
            QueuedTweens.RemoveAt(0);
        }
        else
        {
            enabled = false;
        }
    }

    private void Awake()
    {
        // The light is cached before the enabled check, so a component that starts disabled can
        // still drive the light once Init enables it.
        lightSource = GetComponent<Light2D>();

        if (!enabled) { return; }

        if (TweenData != null)
        {
            // Applying factor 0 here shows the start state right away even when the tween has a
            // delay.
            SetCurrentTween(TweenData);
            ApplyTween(0);
        }
    }

    private void Update()
    {
        if (currentDelay > 0f)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            if (currentDelay <= 0)
            {
                ApplyTween(0);
            }
        }
        else
        {
            DTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            float t;

            switch (currentTween.Type)
            {
                case Light2DTweenType.Linear:

                    // With Duration 2 and 1 s elapsed the factor is 0.5, so an intensity tween
                    // from 0 to 4 sets 2. Mathf.Lerp and Color.Lerp clamp the factor, so overshoot
                    // on the last frame stays at the end values.
                    ApplyTween(DTimeAcc / currentTween.Duration);
                    CheckEndTween();

                    break;

                case Light2DTweenType.PulseOnce:

                    t = DTimeAcc / currentTween.Duration;

                    if (t < 0.5f)
                    {
                        ApplyTween(t * 2);
                    }
                    else
                    {
                        // The second half runs back down: progress 0.75 gives 1 - 0.25 * 2 = 0.5.
                        ApplyTween(1f - (t - 0.5f) * 2);
                    }

                    CheckEndTween();

                    break;

                case Light2DTweenType.PulseEndless:

                    // 0 at the start, 1 at half the duration and 0 again at the full duration;
                    // there is no end check, so it runs until ended from outside.
                    t = 0.5f - 0.5f * Mathf.Cos(DTimeAcc / currentTween.Duration * Mathf.PI * 2);
                    ApplyTween(t);

                    break;

                case Light2DTweenType.Accelerate:

                    // Squaring progress makes the change start slowly: halfway in time gives a
                    // factor of 0.25.
                    t = Mathf.Pow(DTimeAcc / currentTween.Duration, 2);
                    ApplyTween(t);
                    CheckEndTween();
                    break;
                case Light2DTweenType.Custom:
                    t = DTimeAcc / currentTween.Duration;
                    ApplyTween(currentTween.CustomTween.Evaluate(t));
                    CheckEndTween();
                    break;
                case Light2DTweenType.CustomSeparate:
                    t = DTimeAcc / currentTween.Duration;
                    ApplyTween(
                        currentTween.CustomColorTween.Evaluate(t),
                        currentTween.CustomIntensityTween.Evaluate(t),
                        currentTween.CustomRadiusTween.Evaluate(t));
                    CheckEndTween();
                    break;
            }
        }
    }

    private void CheckEndTween()
    {
        if (DTimeAcc >= currentTween.Duration)
        {
            EndTween();
        }
    }

    private void ApplyTween(float t)
    {
        // Routing CustomSeparate through its curves here keeps the start state applied by
        // SetCurrentTween, Awake and the end of the delay, and the final state applied by
        // EndTween, in line with the curves.
        if (currentTween.Type == Light2DTweenType.CustomSeparate)
        {
            ApplyTween(currentTween.CustomColorTween.Evaluate(t), currentTween.CustomIntensityTween.Evaluate(t), currentTween.CustomRadiusTween.Evaluate(t));
            return;
        }

        SetColor(Color.Lerp(currentTween.StartColor, currentTween.EndColor, t));
        SetIntensity(Mathf.Lerp(currentTween.StartIntensity, currentTween.EndIntensity, t));
        SetRadius(Mathf.Lerp(currentTween.StartInnerRadius, currentTween.EndInnerRadius, t), Mathf.Lerp(currentTween.StartOuterRadius, currentTween.EndOuterRadius, t));
    }

    private void ApplyTween(float colorT, float intensityT, float radiusT)
    {
        SetColor(Color.Lerp(currentTween.StartColor, currentTween.EndColor, colorT));
        SetIntensity(Mathf.Lerp(currentTween.StartIntensity, currentTween.EndIntensity, intensityT));
        SetRadius(Mathf.Lerp(currentTween.StartInnerRadius, currentTween.EndInnerRadius, radiusT), Mathf.Lerp(currentTween.StartOuterRadius, currentTween.EndOuterRadius, radiusT));
    }

    /// <summary>
    /// The setters do nothing when the object has no Light2D, which StartTween allows for objects
    /// that only have a SpriteRenderer or TextMeshPro.
    /// </summary>
    private void SetColor(Color color)
    {
        if (lightSource == null) { return; }

        lightSource.color = color;
    }

    private void SetRadius(float inner, float outer)
    {
        if (lightSource == null) { return; }

        lightSource.pointLightInnerRadius = inner;
        lightSource.pointLightOuterRadius = outer;
    }

    private void SetIntensity(float intensity)
    {
        if (lightSource == null) { return; }

        lightSource.intensity = intensity;
    }

    public static void QueueTween(GameObject gameObject, Light2DTweenData tweenData, bool recursive = false)
    {
        StartTween(gameObject, tweenData, recursive, true);
    }

    /// <summary>
    /// With recursive set, children are handled first. An object gets a tween only if it has a
    /// SpriteRenderer, TextMeshPro or Light2D, and the first existing Light2DTween is reused.
    /// </summary>
    public static void StartTween(GameObject gameObject, Light2DTweenData tweenData, bool recursive = false, bool queued = false)
    {
        if (gameObject == null) { return; }

        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
        TMPro.TextMeshPro textComponent = gameObject.GetComponent<TMPro.TextMeshPro>();

        if (recursive)
        {
            foreach (Transform child in gameObject.transform)
            {
                StartTween(child.gameObject, tweenData, recursive, queued);
            }
        }

        if (renderer != null || textComponent != null || gameObject.GetComponent<Light2D>() != null)
        {
            Light2DTween existingTween = gameObject.GetComponent<Light2DTween>();

            if (existingTween == null)
            {
                existingTween = gameObject.AddComponent<Light2DTween>();
            }

            existingTween.Init(tweenData, queued);
        }
    }

    /// <summary>
    /// Ends every enabled Light2DTween with its queue cleared, so each snaps to its final state and
    /// disables; recursive calls carry on through the subtree.
    /// </summary>
    public static void EndTween(GameObject gameObject, bool resetColor = false, bool recursive = false, int priority = 0)
    {
        Light2DTween[] tweens = gameObject.GetComponents<Light2DTween>();

        foreach (Light2DTween tween in tweens)
        {
            if (tween.enabled)
            {
                tween.EndTween(true);
            }
        }

        if (recursive)
        {
            foreach (Transform child in gameObject.transform)
            {
                EndTween(child.gameObject, resetColor, true);
            }
        }
    }
}
