/*
 * Drives the playback speed of a SpriteAnim on the same object from a start speed to an end speed,
 * with an optional delay and a queue of follow-up tweens. Init and the static StartTween and
 * QueueTween helpers build a data record and either make it current or append it. SetCurrentTween
 * resets the clock, and Update counts down the delay and then interpolates the speed each frame.
 * When the time is up, CheckEnd calls EndTween, which applies the end speed and either takes the
 * next queued record or disables the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationSpeedTween : MonoBehaviour
{
    [Serializable]
    public class AnimationSpeedTweenData
    {
        public float startSpeed;
        public float endSpeed;
        public float duration;
        public Type type;
        public float delay;
    }

    public enum Type
    {
        Linear
    }

    public AnimationSpeedTweenData TweenData;
    public List<AnimationSpeedTweenData> QueuedTweens;
    public bool IgnoreTimeScale;

    private AnimationSpeedTweenData currentTween;
    private float dTimeAcc;
    private float currentDelay;

    public AnimationSpeedTweenData CurrentTween { get => currentTween; }

    public float percent;
    public AnimationCurve animCurve;

    /// <summary>
    /// A record is appended only when queued is true and a tween is already current; otherwise it
    /// replaces the current one at once. After the last tween has ended, currentTween stays set, so
    /// a later queued call appends and re-enables the component. The next Update then finds the
    /// elapsed time already past the old duration, reapplies that old end speed and moves on to the
    /// queued record.
    /// </summary>
    public void Init(float beginningSpeed, float endSpeed, float duration, Type type = Type.Linear, float delay = 0, bool queued = false)
    {
        AnimationSpeedTweenData newTween = new AnimationSpeedTweenData();

        newTween.endSpeed = endSpeed;
        newTween.startSpeed = beginningSpeed;
        newTween.duration = duration;
        newTween.type = type;
        newTween.delay = delay;

        if (queued && currentTween != null)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<AnimationSpeedTweenData>();
            }
            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
        }

        enabled = true;
    }

    protected void SetCurrentTween(AnimationSpeedTweenData tween)
    {
        currentTween = tween;

        dTimeAcc = 0;

        // With no delay the start speed is applied now; otherwise Update applies it when the
        // countdown reaches zero.
        if (tween.delay == 0f)
        {
            GetComponent<SpriteAnim>().SetSpeed(currentTween.startSpeed);
            currentDelay = 0f;
        }
        else
        {
            currentDelay = tween.delay;
        }
    }

    public void EndTween()
    {
        GetComponent<SpriteAnim>().SetSpeed(currentTween.endSpeed);

        // Queued records are taken from the front and removed, so the list only holds tweens that
        // have not started.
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
        if (TweenData != null)
        {
            SetCurrentTween(TweenData);
            GetComponent<SpriteAnim>().SetSpeed(currentTween.startSpeed);
        }
    }

    void OnDisable()
    {
        if (currentTween != null)
            EndTween(this.gameObject);
    }

    private void Update()
    {
        if (currentDelay > 0f)
        {
            currentDelay -= IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            if (currentDelay <= 0)
            {
                GetComponent<SpriteAnim>().SetSpeed(currentTween.startSpeed);
            }
        }
        else
        {
            dTimeAcc += IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            if (currentTween.type == Type.Linear)
            {
                // Elapsed time over duration: 0.5 s into a 2 s tween gives 0.25, a speed a quarter
                // of the way from start to end. Mathf.Lerp clamps values above 1, so the last
                // frame lands on endSpeed.
                percent = dTimeAcc / currentTween.duration;
                GetComponent<SpriteAnim>().SetSpeed(Mathf.Lerp(currentTween.startSpeed, currentTween.endSpeed, percent));
                CheckEnd();
            }
        }
    }
    void CheckEnd()
    {
        if (dTimeAcc >= currentTween.duration)
        {
            EndTween();
        }
    }
    /// <summary>
    /// Reuses the object's AnimationSpeedTween or adds one, then replaces any current tween and
    /// leaves existing queued entries in place; QueueTween does the same but appends.
    /// </summary>
    public static AnimationSpeedTween StartTween(GameObject gameObject, float beginningSpeed, float endSpeed, float duration, Type type = Type.Linear, float delay = 0.0f)
    {
        AnimationSpeedTween tween = gameObject.GetComponent<AnimationSpeedTween>();

        if (tween == null)
        {
            tween = gameObject.AddComponent<AnimationSpeedTween>();
        }

        tween.Init(beginningSpeed, endSpeed, duration, type, delay, false);

        return tween;
    }

    public static AnimationSpeedTween QueueTween(GameObject gameObject, float startPosition, float endPosition, float duration, Type type = Type.Linear, float delay = 0f)
    {
        AnimationSpeedTween tween = gameObject.GetComponent<AnimationSpeedTween>();

        if (tween == null)
        {
            tween = gameObject.AddComponent<AnimationSpeedTween>();
        }

        tween.Init(startPosition, endPosition, duration, type, delay, true);

        return tween;
    }

    /// <summary>
    /// Acts only on an enabled component: it snaps to the current tween's end speed and advances
    /// the queue rather than clearing it.
    /// </summary>
    public static void EndTween(GameObject gameObject)
    {
        AnimationSpeedTween tween = gameObject.GetComponent<AnimationSpeedTween>();

        if (tween != null && tween.enabled)
        {
            tween.EndTween();
        }
    }
}
