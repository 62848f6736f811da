/*
 * Tweens the color of a sprite or TextMeshPro object, either through a SpriteColor component or
 * through an overlay material color set by Utils.SetOverlayColor. It supports linear, pulse,
 * accelerating, curve-driven and gradient shapes. Static StartTween finds or adds a component,
 * optionally walking child objects, and Init makes a ColorTweenData current or appends it to
 * QueuedTweens. SetCurrentTween resets timing, applies the start color and forwards the same data
 * to ApplyToSubelements. Update counts down the delay and then sets the color each frame until
 * CheckEndTween calls EndTween, which repeats the tween, advances to the next queued entry, or
 * marks the component finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class ColorTweenData
{
    /// <summary>
    /// When true, InitStartColor replaces startColor with the color the object shows at that
    /// moment, writing it into this data object.
    /// </summary>
    public bool startAtCurrentColor;

    [DrawIf("type", ColorTweenType.Gradient)]
    public Gradient gradient;
    [DrawIf("startAtCurrentColor", false)]
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float duration;
    public ColorTweenType type;
    [DrawIf("type", ColorTweenType.Custom)]
    public AnimationCurve customTween;
    public float delay;
    public bool repeat;
    /// <summary>
    /// Set by RestartTween so the start color is captured and applied at once even when the tween
    /// has a delay.
    /// </summary>
    public bool UpdateStartColor { get; set; }
}
public class ColorTween : MonoBehaviour
{
    [Header("Settings")]
    public ETweenTrigger Trigger;
    public ColorTweenData TweenData;
    public List<ColorTweenData> QueuedTweens;
    public List<GameObject> ApplyToSubelements;
    public bool RestartOnActivate;
    public bool IgnoreTimeScale;
    public bool IsOverlayColor;

    private ColorTweenData currentTween;
    public ColorTweenData CurrentTween { get => currentTween; }
    private SpriteRenderer sprite;
    private TextMeshPro text;
    public float DTimeAcc { get; set; }
    private float currentDelay;
    private SpriteColor spriteColor;
    private int queuedTweenIndex;
    private bool finished;
    public bool IsFinished { get => finished; }

    /// <summary>
    /// A queued entry added after the component has finished starts immediately, since nothing else
    /// would advance the index. A non-queued entry replaces the current tween, discards the queue
    /// and resets the index to 0.
    /// </summary>
    public void Init(ColorTweenData newTween, bool queued = false)
    {
        if (queued)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<ColorTweenData>();
            }

            QueuedTweens.Add(newTween);

            if (finished && queuedTweenIndex < QueuedTweens.Count)
            {
                SetCurrentTween(QueuedTweens[queuedTweenIndex]);
                queuedTweenIndex++;
            }
        }
        else
        {
            SetCurrentTween(newTween);

            if (QueuedTweens != null)
            {
                QueuedTweens.Clear();
            }

            queuedTweenIndex = 0;
        }

        enabled = true;
    }
    /// <summary>
    /// Starts TweenData again from queue position 0, so after it ends the queued entries play once
    /// more in their original order.
    /// </summary>
    public void RestartTween()
    {
        queuedTweenIndex = 0;

        if (TweenData != null)
        {
            TweenData.UpdateStartColor = true;
            SetCurrentTween(TweenData);
        }
    }

    public void SetCurrentDelay(float newCurrentDelay)
    {
        currentDelay = newCurrentDelay;
    }
    protected void SetCurrentTween(ColorTweenData tween)
    {
        currentTween = tween;
        DTimeAcc = 0f;
        enabled = true;
        finished = false;

        if (tween.delay == 0f)
        {
            currentDelay = 0f;
        }
        else
        {
            currentDelay = tween.delay;
        }

        // Without a delay the start color is shown now; with a delay it is normally shown when the
        // countdown in Update ends, unless UpdateStartColor asks for it now as well.
        if (tween.delay == 0f || tween.UpdateStartColor)
        {
            InitStartColor();
        }

        if (ApplyToSubelements != null)
        {
            foreach (GameObject subelement in ApplyToSubelements)
            {
                // Passing excludeSelf when the list contains this object keeps StartTween from
                // restarting this object's own tween from inside SetCurrentTween; its children are
                // still reached through the recursive flag.
                StartTween(subelement, tween, true, false, subelement == this.gameObject, IgnoreTimeScale, IsOverlayColor);
            }
        }
    }

    private void InitStartColor()
    {
        if (currentTween.startAtCurrentColor)
        {
            if (spriteColor == null)
            {
                spriteColor = GetComponent<SpriteColor>();
            }

            // Overlay tweens read _OverlayColor from the renderer's material and fall back to
            // white with no SpriteRenderer; other tweens ask SpriteColor.GetColorForSource with
            // this object, or use white when there is no SpriteColor.
            if (IsOverlayColor)
            {
                var spriteRend = GetComponent<SpriteRenderer>();
                if (spriteRend == null)
                {
                    CurrentTween.startColor = Color.white;
                }
                else
                {
                    var mat = spriteRend.material;
                    CurrentTween.startColor = mat.GetColor("_OverlayColor");
                }
            }
            else if (spriteColor != null)
            {
                CurrentTween.startColor = spriteColor.GetColorForSource(this.gameObject);
            }
            else
            {
                CurrentTween.startColor = Color.white;
            }
        }

        // Gradient tweens start on the gradient's first color and ignore startColor.
        if (CurrentTween.type == ColorTweenType.Gradient)
        {
            SetColor(CurrentTween.gradient.Evaluate(0));
        }
        else
        {
            SetColor(CurrentTween.startColor);
        }
    }

    public void StopTween(bool resetColor = false)
    {
        if (resetColor)
        {
            SetColor(Color.white);
        }

        currentTween = null;
        DTimeAcc = 0f;
        enabled = false;
        finished = true;
    }

    /// <summary>
    /// Ends the current tween and starts the next queued one, if any.
    /// </summary>
    public void EndTween(bool resetColor = false, bool clearQueuedTweens = false)
    {
        // After StopTween, currentTween is null and there is nothing to finish.
        if (currentTween == null) { return; }

        if (resetColor)
        {
            SetColor(Color.white);
        }
        else if (currentTween.type == ColorTweenType.PulseEndless || currentTween.type == ColorTweenType.PulseOnce)
        {
            SetColor(currentTween.startColor);
        }
        else if (currentTween.type != ColorTweenType.Gradient)
        {
            SetColor(currentTween.endColor);
        }

        if (QueuedTweens != null && clearQueuedTweens)
        {
            QueuedTweens.Clear();
        }

        // repeat is checked before the queue, so a repeating tween keeps restarting and later
        // queued entries are not reached by this path.
        if (currentTween != null && currentTween.repeat)
        {
            SetCurrentTween(currentTween);
        }
        else if(QueuedTweens != null && queuedTweenIndex < QueuedTweens.Count)
        {
            SetCurrentTween(QueuedTweens[queuedTweenIndex]);
            queuedTweenIndex++;
        }
        else
        {
            finished = true;

            // With RestartOnActivate the component stays enabled but idle, because Update returns
            // early once finished; OnEnable restarts it after reactivation.
            if (!RestartOnActivate)
            {
                enabled = false;
            }
        }
    }

    private void Awake()
    {
        if (!enabled) { return; }

        sprite = GetComponent<SpriteRenderer>();
        text = gameObject.GetComponent<TextMeshPro>();

        // Only components whose Trigger is Awake start TweenData on their own here.
        if (Trigger != ETweenTrigger.Awake) { return; }

        RestartTween();
    }

    private void OnEnable()
    {
        if (RestartOnActivate)
        {
            RestartTween();
        }
    }

    private float GetColorBrightness(Color color)
    {
        return (color.r + color.g + color.b) / 3f;
    }

    private void Update()
    {
        if (finished || currentTween == null) { return; }

        if (currentDelay > 0f)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            if (currentDelay <= 0)
            {
                InitStartColor();
            }
        }
        else
        {
            DTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            Color startColor = currentTween.startColor;
            Color endColor = currentTween.endColor;
            // Progress is elapsed time over duration: 0.5 s into a 2 s tween gives 0.25. A zero
            // duration gives 1, so the end state is applied at once. Color.Lerp clamps, so
            // overshoot on the last frame still lands on endColor.
            float t = currentTween.duration > 0f ? DTimeAcc / currentTween.duration : 1.0f;

            switch (currentTween.type)
            {
                case ColorTweenType.Linear:

                    SetColor(Color.Lerp(startColor, endColor, t));
                    CheckEndTween();

                    break;

                case ColorTweenType.PulseOnce:

                    // Goes out in the first half and back in the second: t = 0.25 is halfway to
                    // endColor, and t = 0.75 is halfway back to startColor.
                    if (t < 0.5f)
                    {
                        SetColor(Color.Lerp(startColor, endColor, t * 2));
                    }
                    else
                    {
                        SetColor(Color.Lerp(endColor, startColor, (t - 0.5f) * 2));
                    }

                    CheckEndTween();

                    break;

                case ColorTweenType.PulseEndless:

                    // A cosine wave that is 0 at the start, 1 at half the duration and 0 again at
                    // the full duration; this case never calls CheckEndTween, so it loops until
                    // ended from outside.
                    t = 0.5f - 0.5f * Mathf.Cos(DTimeAcc / currentTween.duration * Mathf.PI * 2);
                    SetColor(Color.Lerp(startColor, endColor, t));

                    break;

                case ColorTweenType.Accelerate:

                    // Squaring makes the change start slowly: t = 0.5 gives a quarter of the color
                    // change.
                    t = Mathf.Pow(t, 2);

                    SetColor(Color.Lerp(startColor, endColor, t));
                    CheckEndTween();
                    break;
                case ColorTweenType.Custom:
                    // The curve maps progress to the blend factor, which Color.Lerp clamps to
                    // 0..1.
                    SetColor(Color.Lerp(currentTween.startColor, currentTween.endColor, currentTween.customTween.Evaluate(t)));
                    CheckEndTween();
                    break;
                case ColorTweenType.Gradient:
                    SetColor(currentTween.gradient.Evaluate(t));
                    CheckEndTween();
                    break;
            }
        }
    }

    private void CheckEndTween()
    {
        if (DTimeAcc >= currentTween.duration)
        {
            EndTween();
        }
    }

    private void SetColor(Color color)
    {
        if (IsOverlayColor)
        {
            // Overlay colors go through Utils. Otherwise a SpriteColor is fetched, or added once,
            // and receives the color with this object as the source argument.
            Utils.SetOverlayColor(this.gameObject, color);
        }
        else
        {
            if (spriteColor == null)
            {
                spriteColor = GetComponent<SpriteColor>();
                if (spriteColor == null)
                {
                    spriteColor = gameObject.AddComponent<SpriteColor>();
                }
            }

            spriteColor.SetColor(color, gameObject);
        }
    }

    public static void QueueTween(GameObject gameObject, ColorTweenData tweenData, bool recursive = false)
    {
        StartTween(gameObject, tweenData, recursive, true);
    }

    /// <summary>
    /// Children are visited first, each with excludeSelf false, and excludeSelf then stops before
    /// this object. Only objects with a SpriteRenderer or TextMeshPro get a tween: the first
    /// ColorTween with Trigger Awake and the same overlay flag is reused, otherwise a new one is
    /// added.
    /// </summary>
    public static ColorTween StartTween(GameObject gameObject, ColorTweenData tweenData, bool recursive = false, bool queued = false, bool excludeSelf = false, bool ignoreTimeScale = false, bool isOverlayColor = false)
    {
        if (gameObject == null) { return null; }

        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
        TextMeshPro textComponent = gameObject.GetComponent<TextMeshPro>();

        if (recursive)
        {
            foreach (Transform child in gameObject.transform)
            {
                StartTween(child.gameObject, tweenData, recursive, queued, false, ignoreTimeScale, isOverlayColor);
            }
        }

        if (excludeSelf) { return null; }

        if (renderer != null || textComponent != null)
        {
            ColorTween existingTween = null;

            var tweenArr = gameObject.GetComponents<ColorTween>();
            
            foreach (var tween in tweenArr)
            {
                if (tween.Trigger == ETweenTrigger.Awake && tween.IsOverlayColor == isOverlayColor)
                {
                    existingTween = tween;
                    break;
                }
            }

            if (existingTween == null)
            {
                existingTween = gameObject.AddComponent<ColorTween>();
            }
            // The overlay flag is set before Init because Init runs SetCurrentTween, which reads
            // it when capturing and applying the start color.
            existingTween.IsOverlayColor = isOverlayColor;

            existingTween.Init(tweenData, queued);

            // Assigning this after Init is enough because only Update reads it.
            existingTween.IgnoreTimeScale = ignoreTimeScale;

            return existingTween;
        }

        return null;
    }

    /// <summary>
    /// Ends every enabled ColorTween on the object and clears its queue; a recursive call passes
    /// recursion on, so the whole subtree is ended.
    /// </summary>
    public static void EndTween(GameObject gameObject, bool resetColor = false, bool recursive = false)
    {
        ColorTween[] tweens = gameObject.GetComponents<ColorTween>();

        foreach (ColorTween tween in tweens)
        {
            if (tween.enabled)
            {
                tween.EndTween(resetColor, true);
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

    /// <summary>
    /// Fades from transparent white to opaque white on this object only, while FadeOut does the
    /// reverse, both as linear tweens.
    /// </summary>
    public static void FadeIn(GameObject gameObject, float duration, float delay = 0f, bool queued = false)
    {
        ColorTweenData newTween = new ColorTweenData()
        {
            startColor = new Color(1, 1, 1, 0),
            endColor = Color.white,
            duration = duration,
            type = ColorTweenType.Linear,
            delay = delay
        };

        ColorTween.StartTween(gameObject, newTween, false, queued);
    }

    public static void FadeOut(GameObject gameObject, float duration, float delay = 0f, bool queued = false)
    {
        ColorTweenData newTween = new ColorTweenData()
        {
            startColor = new Color(1, 1, 1, 1),
            endColor = new Color(1, 1, 1, 0),
            duration = duration,
            type = ColorTweenType.Linear,
            delay = delay
        };

        ColorTween.StartTween(gameObject, newTween, false, queued);
    }
}
