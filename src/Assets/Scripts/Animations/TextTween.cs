/*
 * Tweens a numeric property of a TextMeshPro text over time; currently only character spacing is
 * applied. It follows the same delay, repeat, queue and easing pattern as the other tweens. It
 * differs in three ways: Init stores the caller's data object without copying it, a queued entry
 * is not started by Init, and the static helpers act only on objects that have a TextMeshPro
 * component. ApplyTweenValue and GetTweenValue route the tweened float to the text property chosen
 * by modifyType.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[Serializable]
public class TextTweenData
{
    /// <summary>
    /// Selects which text property the value drives. Kinds other than CharacterSpacing are neither
    /// applied nor read; reading one returns 0.
    /// </summary>
    public ETextModifyType modifyType;
    public bool startAtCurrentValue;

    [DrawIfAttribute("startAtCurrentValue", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float startValue;
    public float endValue;

    public float duration;
    public ETextTweenType type;

    [DrawIfAttribute("type", ColorTweenType.Custom, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public AnimationCurve customTween;
    public float delay;
    public bool repeat;
}

public class TextTween : MonoBehaviour
{
    public TextTweenData TweenData;
    public List<TextTweenData> QueuedTweens;
    public bool RestartOnActivate;
    public ETweenTrigger Trigger;

    public TextTweenData CurrentTween => currentTween;

    /// <summary>
    /// Seconds elapsed in the current pass. It is public, so callers can read or move the playback
    /// position.
    /// </summary>
    public float DTimeAcc { get; set; }

    public bool IgnoreTimeScale { get; set; }

    private TextTweenData currentTween;
    private TextMeshPro text;
    private float currentDelay;

    private int queuedTweenIndex;
    private bool finished;

    /// <summary>
    /// Queued entries are only appended. They begin when EndTween advances the queue, so with no
    /// active tween a queued entry stays waiting.
    /// </summary>
    public void Init(TextTweenData newTween, bool queued = false)
    {
        if (queued)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<TextTweenData>();
            }

            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
            QueuedTweens?.Clear();
            queuedTweenIndex = 0;
        }

        enabled = true;
    }

    public void RestartTween()
    {
        queuedTweenIndex = 0;

        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
        }
    }

    /// <summary>
    /// With no delay, the start value is resolved and applied immediately, so the text shows the
    /// start on the same frame.
    /// </summary>
    protected void SetCurrentTween(TextTweenData tween)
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

        if (tween.delay == 0f)
        {
            InitStartValue();
            ApplyTweenValue(CurrentTween.startValue);
        }
    }

    protected void InitStartValue()
    {
        if (currentTween.startAtCurrentValue)
        {
            currentTween.startValue = GetTweenValue();
        }
    }

    /// <summary>
    /// Pulse types restore the start value and the others apply the end value. When
    /// clearQueuedTweens is true, the queue is emptied before choosing what plays next, but a
    /// repeating tween still restarts, because repeat is checked first.
    /// </summary>
    public void EndTween(bool resetValue = false, bool clearQueuedTweens = false)
    {
        if (resetValue)
        {
            ApplyTweenValue(CurrentTween.startValue);
        }
        else
        {
            if (currentTween.type == ETextTweenType.PulseEndless || currentTween.type == ETextTweenType.PulseOnce)
            {
                ApplyTweenValue(CurrentTween.startValue);
            }
            else
            {
                ApplyTweenValue(CurrentTween.endValue);
            }

        }

        if(QueuedTweens != null & clearQueuedTweens)
        {
            QueuedTweens.Clear();
        }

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
            if (!RestartOnActivate) this.enabled = false;
        }
    }

    private void Awake()
    {
        if (!enabled)
        {
            return;
        }

        // Awake caches the text and replays TweenData regardless of Trigger. This requires
        // TweenData to be present for anything to play.
        text = this.gameObject.GetComponent<TextMeshPro>();

        RestartTween();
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
                InitStartValue();
                ApplyTweenValue(currentTween.startValue);
            }
            return;
        }

        // Start and end are read once per frame, after any delay has set startValue from the live
        // text.
        DTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        float tweenTime;
        float start = currentTween.startValue;
        float end = currentTween.endValue;

        switch (currentTween.type)
        {
            case ETextTweenType.Linear:
                ApplyTweenValue(Mathf.Lerp(start, end, DTimeAcc / currentTween.duration));
                CheckEndTween();
                break;

            case ETextTweenType.PulseOnce:
                tweenTime = DTimeAcc / currentTween.duration;

                if (tweenTime < 0.5f)
                {
                    ApplyTweenValue(Mathf.Lerp(start, end, tweenTime * 2f));
                }
                else
                {
                    ApplyTweenValue(Mathf.Lerp(end, start, (tweenTime - 0.5f) * 2f));
                }

                CheckEndTween();
                break;

            case ETextTweenType.PulseEndless:
                // Uses the same cosine wave as the scale pulse: the value reaches the end value at
                // half the duration and returns to the start value at a full duration. It never
                // ends by itself.
                tweenTime = 0.5f - 0.5f * Mathf.Cos((DTimeAcc / currentTween.duration) * Mathf.PI * 2);

                ApplyTweenValue(Mathf.Lerp(start, end, tweenTime));
                break;

            case ETextTweenType.Accelerate:
                float accValue = Mathf.Pow(DTimeAcc / currentTween.duration, 2);
                ApplyTweenValue(Mathf.Lerp(start, end, accValue));

                CheckEndTween();
                break;

            case ETextTweenType.Custom:
                tweenTime = DTimeAcc / currentTween.duration;

                ApplyTweenValue(Mathf.Lerp(start, end, currentTween.customTween.Evaluate(tweenTime)));

                CheckEndTween();
                break;
        }
    }

    private void CheckEndTween()
    {
        if (DTimeAcc >= currentTween.duration)
        {
            this.EndTween();
        }
    }

    /// <summary>
    /// Values for modify types it does not handle are ignored.
    /// </summary>
    private void ApplyTweenValue(float value)
    {
        switch(currentTween.modifyType)
        {
            case ETextModifyType.CharacterSpacing:
                text.characterSpacing = value;
                break;
            default:
                break;
        }
    }

    private float GetTweenValue()
    {
        switch (currentTween.modifyType)
        {
            case ETextModifyType.CharacterSpacing:
                return text.characterSpacing;
            default:
                break;
        }

        return 0.0f;
    }

    /// <summary>
    /// Queues up a new tween on the text
    /// </summary>
    public static void QueueTween(GameObject gameObject, TextTweenData tweenData, bool recursive = false)
    {
        StartTween(gameObject, tweenData, true);
    }

    /// <summary>
    /// Starts a tween on the text, replacing any active one.
    /// </summary>
    public static void StartTween(GameObject gameObject, TextTweenData tweenData, bool queued = false, bool excludeSelf = false)
    {
        // Does nothing when the object is null, when excludeSelf is true, or when the object has
        // no TextMeshPro component, so no TextTween is ever added to objects without one.
        if(gameObject == null)
        {
            return;
        }

        TextMeshPro text = gameObject.GetComponent<TextMeshPro>();

        if (excludeSelf)
        {
            return;
        }
        else
        {
            if (text != null)
            {
                TextTween tween = gameObject.GetComponent<TextTween>();
                if (tween == null)
                {
                    tween = gameObject.AddComponent<TextTween>();
                }

                tween.Init(tweenData, queued);
            }
        }
    }

    /// <summary>
    /// Ends all active text tweens on the object
    /// </summary>
    public static void EndTween(GameObject gameObject, bool resetColor = false, int priority = 0)
    {
        // Completes every enabled TextTween on the object, clearing their queues so no queued
        // tween follows.
        TextTween[] tweens = gameObject.GetComponents<TextTween>();
        for (int i = 0; i < tweens.Length; i++)
        {
            TextTween tween = tweens[i];
            if (tween.enabled)
            {
                tween.EndTween(resetColor, true);
            }
        }
    }
}
