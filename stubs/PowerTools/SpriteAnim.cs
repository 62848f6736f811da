// Stand-in for PowerTools' SpriteAnim (PowerSprite asset-store package, used here in the global namespace): plays an AnimationClip by its length, speed and loop setting, fires the clip's animation events; swaps no sprites.
using UnityEngine;

public class SpriteAnim : MonoBehaviour
{
    private AnimationClip currentClip;
    private float time;
    private float speed = 1f;
    private bool playing;
    private bool paused;
    private bool startPending;
    private int playCount;

    public AnimationClip Clip => currentClip;

    public bool Playing => playing;

    public float Speed
    {
        get { return speed; }
        set { speed = value; }
    }

    public bool IsPlaying(AnimationClip clip = null)
    {
        return playing && (clip == null || clip == currentClip);
    }

    public AnimationClip GetCurrentAnimation() => currentClip;

    /// <summary>Starts the clip from its beginning.</summary>
    public void Play(AnimationClip clip, float speed = 1f)
    {
        if (clip == null) return;
        currentClip = clip;
        this.speed = speed;
        time = 0f;
        playing = true;
        paused = false;
        startPending = true;
        playCount++;
    }

    public void Stop()
    {
        playing = false;
    }

    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public float GetTime() => time;

    public void SetTime(float time)
    {
        this.time = time;
    }

    public float GetNormalisedTime()
    {
        if (currentClip == null) return 0f;
        if (currentClip.length <= 0f) return 1f;
        return time / currentClip.length;
    }

    public void SetNormalizedTime(float ratio)
    {
        if (currentClip == null) return;
        time = ratio * currentClip.length;
    }

    /// <summary>
    /// This stub advances the clip itself, by Time.deltaTime times speed, rather than through a
    /// Unity Animator. The clip's events reach the object only through AnimationEventDispatcher,
    /// for the span between the old and new time.
    /// </summary>
    private void Update()
    {
        if (!playing || paused || currentClip == null) return;

        int playAtStart = playCount;
        float from = time;
        time += Time.deltaTime * speed;
        bool includeStart = startPending;
        startPending = false;
        if (!currentClip.isLooping && time >= currentClip.length) time = currentClip.length;
        AnimationEventDispatcher.FireBetween(gameObject, currentClip, from, time, includeStart);

        // An event may have started another clip.
        if (playCount != playAtStart) return;
        if (!currentClip.isLooping && time >= currentClip.length) playing = false;
    }
}
