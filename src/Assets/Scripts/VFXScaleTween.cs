/*
 * Drives the local scale of an effect's caster or targets through a sequence of curve-based
 * tweens. An optional StartTween plays first, then entries are taken from the front of
 * QueuedTweens one at a time, and a single timer, reset on each switch, measures each tween's
 * Delay and Duration. Every frame the current tween's progress becomes a 0..1 value that is
 * applied to the caster or to each Monster targeted by the sibling VFX component.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VFX))]
public class VFXScaleTween : MonoBehaviour
{
    public ScaleTweenData StartTween;

    /// <summary>
    /// Consumed from the front at run time, so the list shrinks as tweens finish.
    /// </summary>
    public List<ScaleTweenData> QueuedTweens;

    private VFX parentVfx;

    public ScaleTweenData CurrentTween { get { return currentTween; } }
    private ScaleTweenData currentTween;

    public enum TargetType
    {
        Target = 0,
        Caster
    }

    [System.Serializable]
    public class ScaleTweenData
    {
        [SerializeField]
        public bool UseSeparateAxis = false;

        [SerializeField]
        [DrawIf("UseSeparateAxis", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public AnimationCurve Tween = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        [DrawIf("UseSeparateAxis", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public Vector3 StartScale;

        [SerializeField]
        [DrawIf("UseSeparateAxis", false, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public Vector3 EndScale;

        [SerializeField]
        [DrawIf("UseSeparateAxis", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public AnimationCurve xTween = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        [DrawIf("UseSeparateAxis", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public AnimationCurve yTween = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        [DrawIf("UseSeparateAxis", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public AnimationCurve zTween = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        public float Duration;

        [SerializeField]
        public float Delay;

        [SerializeField]
        public TargetType Type;
    }

    void Start()
    {
        parentVfx = GetComponent<VFX>();
        if (StartTween != null)
        {
            currentTween = StartTween;
        }
        UpdateScale();
    }

    /// <summary>
    /// Seconds since the current tween became current; Update advances it and NextTween resets it.
    /// </summary>
    float timer;
    void Update()
    {
        timer += Time.deltaTime;
        UpdateScale();
    }

    void UpdateScale()
    {
        if (CurrentTween == null)
        {
            NextTween();
            if (CurrentTween == null)
                return;
        }

        if (timer < CurrentTween.Delay)
            return;

        // Once Delay plus Duration has passed, the next queued tween takes over with timer back at
        // 0; if none remains, nothing is scaled while the queue stays empty.
        if (timer >= CurrentTween.Delay + CurrentTween.Duration)
        {
            NextTween();
            if (CurrentTween == null)
                return;
        }

        // For example, Delay 0.5, Duration 2 and timer 1.5 give (1.5 - 0.5) / 2 = 0.5.
        float tweenPercent = (timer - CurrentTween.Delay) / CurrentTween.Duration;
        tweenPercent = Mathf.Clamp01(tweenPercent);

        if (CurrentTween.Type == TargetType.Caster)
        {
            Scale(parentVfx.Caster.transform, tweenPercent);
        }
        else
        {
            // Targets other than a Monster or MonsterList are not scaled.
            if (parentVfx.Target is Monster)
                Scale(((Monster)parentVfx.Target).transform, tweenPercent);
            else if (parentVfx.Target is MonsterList)
                foreach (Monster monster in ((MonsterList)parentVfx.Target).Monsters)
                    Scale(monster.transform, tweenPercent);
        }
    }

    void Scale(Transform target, float tweenPercent)
    {
        Vector3 newScale = target.localScale;
        // Per-axis curves give absolute scale values, while the single curve is a blend factor
        // between StartScale and EndScale.
        if (CurrentTween.UseSeparateAxis)
        {
            newScale.x = CurrentTween.xTween.Evaluate(tweenPercent);
            newScale.y = CurrentTween.yTween.Evaluate(tweenPercent);
            newScale.z = CurrentTween.zTween.Evaluate(tweenPercent);
        }
        else
        {
            // Vector3.Lerp clamps its factor to 0..1, so curve overshoot stays within the two
            // scales; a factor of 0.5 from (1,1,1) to (3,3,3) gives (2,2,2).
            newScale = Vector3.Lerp(CurrentTween.StartScale, CurrentTween.EndScale, CurrentTween.Tween.Evaluate(tweenPercent));
        }
        target.localScale = newScale;
    }

    void NextTween()
    {
        timer = 0;
        if (QueuedTweens.Count <= 0)
        {
            currentTween = null;
            return;
        }

        currentTween = QueuedTweens[0];
        QueuedTweens.RemoveAt(0);
    }
}
