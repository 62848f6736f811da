/*
 * Extends WwiseSFX so that the first start posts an intro-plus-loop event and every later start
 * posts the loop-only event, with didPlayIntro tracking which one is due.
 */
using UnityEngine;

public class WwiseSFXIntroToLoop : WwiseSFX
{
    [Header("Intro to loop settings")]
	[SerializeField]
	internal AK.Wwise.Event startEventWithIntro;
    [SerializeField]
    internal AK.Wwise.Event startEventWithoutIntro;

    internal bool didPlayIntro;

    protected override void Start()
    {
        if (playOnStart)
        {
            Play(GetStartEvent());
            didPlayIntro = true;
        }
    }

    /// <summary>
    /// This skips the base class's bank check and retries, and sets didPlayIntro even when the base
    /// Play returned early.
    /// </summary>
    public override void Play()
    {
        Play(GetStartEvent());
        didPlayIntro = true;
    }

    internal AK.Wwise.Event GetStartEvent()
    {
        if (!didPlayIntro)
        {
            return startEventWithIntro;
        }
        else
        {
            return startEventWithoutIntro;
        }
    }
}
