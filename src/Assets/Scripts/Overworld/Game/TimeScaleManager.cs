using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slows the game down for a while (death slow motion, VFX hit stops), with a constant scale or following a curve. While modifiers run, the time scale is the lowest of them;
/// when the last one ran out, the time scale from before is restored. Durations run in real time.
/// </summary>
public class TimeScaleManager : MonoBehaviour
{
    private class TimeModifier
    {
        public float TimeScale;
        public AnimationCurve TimeScaleCurve;
        public float Duration;
        public float RemainingTime;

        /// <summary>
        /// The constant time scale, or the curve's value at the elapsed part (0..1) of the duration.
        /// </summary>
        public float CurrentTimeScale => TimeScaleCurve != null && Duration > 0f ? TimeScaleCurve.Evaluate(1f - RemainingTime / Duration) : TimeScale;
    }

    public static TimeScaleManager Instance => GameController.Instance.TimeScaleManager;

    private readonly List<TimeModifier> modifiers = new List<TimeModifier>();
    private float timeScaleBeforeModifiers = 1f;

    public void AddTimeModifier(float timeScale, float duration)
    {
        AddModifier(new TimeModifier() { TimeScale = timeScale, Duration = duration, RemainingTime = duration });
    }

    /// <summary>
    /// The time scale follows the curve over the duration.
    /// </summary>
    public void AddTimeModifier(AnimationCurve timeScaleCurve, float duration)
    {
        AddModifier(new TimeModifier() { TimeScaleCurve = timeScaleCurve, Duration = duration, RemainingTime = duration });
    }

    private void AddModifier(TimeModifier modifier)
    {
        if (modifiers.Count == 0)
        {
            timeScaleBeforeModifiers = Time.timeScale;
        }

        modifiers.Add(modifier);
        ApplyModifiers();
    }

    private void Update()
    {
        if (modifiers.Count == 0)
            return;

        for (int i = modifiers.Count - 1; i >= 0; i--)
        {
            modifiers[i].RemainingTime -= Time.unscaledDeltaTime;
            if (modifiers[i].RemainingTime <= 0f)
            {
                modifiers.RemoveAt(i);
            }
        }

        if (modifiers.Count == 0)
        {
            Time.timeScale = timeScaleBeforeModifiers;
        }
        else
        {
            ApplyModifiers();
        }
    }

    private void ApplyModifiers()
    {
        float timeScale = float.MaxValue;
        foreach (TimeModifier modifier in modifiers)
        {
            timeScale = Mathf.Min(timeScale, modifier.CurrentTimeScale);
        }
        Time.timeScale = timeScale;
    }
}
