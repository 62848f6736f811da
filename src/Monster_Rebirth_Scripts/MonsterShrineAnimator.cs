/*
 * Wraps a SpriteAnim with five named clips and tracks which state is playing. Play switches clips
 * only when the requested clip differs from the running one. Each frame, Update checks whether a
 * non-looping clip has reached normalised time 1. If so, it raises OnAnimationFinished with the
 * finished state, clears every listener, and chains TransitionToActive into ActiveLoop and
 * TransitionToIdle into Idle. Because listeners are wiped after each finish, a listener added
 * after Play fires once, for that animation only.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(SpriteAnim))]
public class MonsterShrineAnimator : MonoBehaviour
{
    public enum EAnim
    {
        Idle,
        ActiveLoop,
        TransitionToActive,
        TransitionToIdle,
        Disperse
    }

    public Sprite StoppedSprite;

    [Space]
    public AnimationClip Idle;
    public AnimationClip ActiveLoop;
    public AnimationClip TransitionToActive;
    public AnimationClip TransitionToIdle;
    public AnimationClip Disperse;

    [Space]
    public EAnim StartingAnimation = EAnim.Idle;

    [Space]
    public UnityEvent<EAnim> OnAnimationFinished;

    public SpriteRenderer Renderer { get; private set; }
    public SpriteAnim SpriteAnim { get; private set; }
    public EAnim CurrentAnimation { get; private set; }

    private void Awake()
    {
        Renderer = GetComponent<SpriteRenderer>();
        SpriteAnim = GetComponent<SpriteAnim>();
    }

    private void Start()
    {
        Play(StartingAnimation);
    }

    private void Update()
    {
        // A looping clip never raises the finished event, however long it runs.
        if(SpriteAnim.GetNormalisedTime() >= 1)
        {
            if(!SpriteAnim.GetCurrentAnimation().isLooping)
            {
                OnAnimationFinished?.Invoke(CurrentAnimation);
                // Listeners are removed right after the invoke, so a handler added for one
                // animation does not fire again for the next.
                OnAnimationFinished?.RemoveAllListeners();

                if(CurrentAnimation == EAnim.TransitionToActive)
                {
                    // The state is read after the listeners ran, so a listener that calls Play or
                    // Stop changes which follow-up, if any, happens here.
                    Play(EAnim.ActiveLoop);
                }else if(CurrentAnimation == EAnim.TransitionToIdle)
                {
                    Play(EAnim.Idle);
                }
            }
        }
    }

    public void Play(EAnim anim)
    {
        AnimationClip clip = GetAnimationClip(anim);

        // When no clip is assigned for the state, the call is ignored and CurrentAnimation keeps
        // its old value.
        if(clip == null) return;

        // Clips are compared rather than states, so requesting the clip already running does not
        // restart it.
        if(SpriteAnim.GetCurrentAnimation() != clip)
        {
            CurrentAnimation = anim;
            SpriteAnim.Play(clip, 1);
        }
    }

    public void Stop()
    {
        CurrentAnimation = EAnim.Idle;
        SpriteAnim.Stop();

        // StoppedSprite replaces the last animation frame. CurrentAnimation reports Idle even
        // though no clip is playing.
        Renderer.sprite = StoppedSprite;
    }

    private AnimationClip GetAnimationClip(EAnim anim)
    {
        switch(anim)
        {
            case EAnim.Idle:                return Idle;
            case EAnim.TransitionToActive:  return TransitionToActive;
            case EAnim.ActiveLoop:          return ActiveLoop;
            case EAnim.TransitionToIdle:    return TransitionToIdle;
            case EAnim.Disperse:            return Disperse;
        }

        return null;
    }
}
