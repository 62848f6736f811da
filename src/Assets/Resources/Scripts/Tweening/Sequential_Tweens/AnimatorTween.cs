/*
 * Plays AnimationClips on a SpriteAnim one after another, each after its own delay.
 * SetCurrentTween makes a record current, zeroing Timer and clearing StartedCurrentClip. Update
 * advances Timer, and UpdateAnimation starts the clip once Timer reaches the delay. When the
 * animator is no longer playing, the clip counts as finished, and EndCurrentTween stops the
 * animator and either takes the next queued record or disables the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorTween : MonoBehaviour
{
    [Serializable]
    public class AnimatorTweenData
    {
        public AnimationClip Clip;
        public float Delay;
    }

    public AnimatorTweenData StartingTween;
    public List<AnimatorTweenData> QueuedTweens;

    private AnimatorTweenData currentTween;
    public AnimatorTweenData CurrentTween { get => currentTween; }
    public float Timer { get; set; }
    public bool StartedCurrentClip { get; set; }

    private SpriteAnim targetAnimator;

    private void Awake()
    {
        // A SpriteAnim is added when missing so that the later Play and Stop calls always have a
        // target.
        targetAnimator = GetComponent<SpriteAnim>();

        if (targetAnimator == null)
        {
            targetAnimator = gameObject.AddComponent<SpriteAnim>();
        }

        if (StartingTween != null)
        {
            SetCurrentTween(StartingTween);
        }
    }

    private void Update()
    {
        Timer += Time.deltaTime;

        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        // With nothing current, for example after Initialize queued a clip on a fresh component,
        // this pulls in the first queued record, or disables the component if the queue is empty.
        if (CurrentTween == null)
        {
            EndCurrentTween();
            return;
        }

        // Timer is zeroed whenever a record becomes current, so the delay counts from that moment.
        if (Timer < CurrentTween.Delay) { return; }

        // StartedCurrentClip separates "not yet started" from "finished": the first time the
        // animator is idle the clip is played, and the next time it is idle the tween is over.
        if (!targetAnimator.Playing)
        {
            if (!StartedCurrentClip)
            {
                targetAnimator.Play(CurrentTween.Clip, 1);

                StartedCurrentClip = true;
            }
            else
            {
                EndCurrentTween();
            }
        }
    }

    private void SetCurrentTween(AnimatorTweenData tweenData)
    {
        currentTween = tweenData;

        Timer = 0f;
        StartedCurrentClip = false;
    }

    private void EndCurrentTween()
    {
        targetAnimator.Stop();

        if (QueuedTweens != null && QueuedTweens.Count > 0)
        {
            SetCurrentTween(QueuedTweens[0]);
            QueuedTweens.RemoveAt(0);

            // Running the check again at once lets the next record be evaluated in this frame
            // instead of waiting for the next Update.
            UpdateAnimation();
        }
        else
        {
            enabled = false;
        }
    }

    private void StopTweening()
    {
        if (QueuedTweens != null)
        {
            QueuedTweens.Clear();
        }

        targetAnimator.Stop();

        enabled = false;
    }

    /// <summary>
    /// A non-queued call replaces the current record but keeps the queue; enabled is set so Update
    /// resumes after the component had turned itself off.
    /// </summary>
    public void Initialize(AnimationClip clip, float delay, bool queue)
    {
        AnimatorTweenData newTween = new AnimatorTweenData
        {
            Delay = delay,
            Clip = clip,
        };
        enabled = true;

        if (queue)
        {
            if (QueuedTweens == null)
            {
                QueuedTweens = new List<AnimatorTweenData>();
            }

            QueuedTweens.Add(newTween);
        }
        else
        {
            SetCurrentTween(newTween);
        }
    }

    public static void StartTween(GameObject gameObject, AnimationClip clip, float delay, bool queue = false)
    {
        if (gameObject == null) { return; }

        AnimatorTween tween = gameObject.GetComponent<AnimatorTween>();

        if (tween == null)
        {
            tween = gameObject.AddComponent<AnimatorTween>();
        }

        tween.Initialize(clip, delay, queue);
    }

    public static void QueueTween(GameObject gameObject, AnimationClip clip, float delay)
    {
        StartTween(gameObject, clip, delay, true);
    }

    /// <summary>
    /// Stops every enabled AnimatorTween on the object and discards its queue, whereas the normal
    /// end of a tween moves on to the next clip.
    /// </summary>
    public static void EndTween(GameObject gameObject)
    {
        AnimatorTween[] tweens = gameObject.GetComponents<AnimatorTween>();

        foreach (AnimatorTween tween in tweens)
        {
            if (tween.enabled)
            {
                tween.StopTweening();
            }
        }
    }
}
