/*
 * Plays a sprite animation clip together with a gradient colour tween of matching duration on its
 * GameObject, and destroys that object after non-looping clips. Play runs either from Awake or on
 * demand with an optional duration.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CosmeticVfxAnimator : MonoBehaviour
{
    [FormerlySerializedAs("gradient")] public Gradient ColorOverLifetime;

    [FormerlySerializedAs("Vfx")] public AnimationClip Animation;
    public bool PlayOnAwake;

    public bool UseCustomLifetime;
    [DrawIf("UseCustomLifetime", true,
        DrawIfAttribute.DisablingType.DontDraw,
        DrawIfAttribute.ComparisonType.Equals)]
    public float CustomLifetime = 1f;

    public SpriteAnim SpriteAnim { get; private set; }
    public ColorTween ColorTween { get; private set; }
    public float Duration { get; private set; }

    private void Awake()
    {
        if (PlayOnAwake)
        {
            Play();
        }
    }

    public void Play(float duration = -1)
    {
        if (Animation == null)
        {
            return;
        }

        // Reuses an existing SpriteAnim or adds one, so repeated Play calls do not stack
        // components.
        SpriteAnim = GetComponent<SpriteAnim>();
        if (SpriteAnim == null)
        {
            SpriteAnim = gameObject.AddComponent<SpriteAnim>();
        }

        SpriteAnim.Play(Animation, 1f);

        // -1 means the clip length. For a 0.8 s clip, Play() gives 0.8 and Play(2) gives 2. Only
        // the colour tween and the default lifetime use this value.
        Duration = duration == -1 ? Animation.length : duration;

        var colorData = new ColorTweenData
        {
            startAtCurrentColor = true,
            type = ColorTweenType.Gradient,
            gradient = ColorOverLifetime,
            duration = Duration
        };
        ColorTween = ColorTween.StartTween(gameObject, colorData);

        if (!Animation.isLooping) //Auto-destroy for Non-Looping Animations (use only for VFX!)
        {
            // The destroy delay is CustomLifetime when enabled, otherwise Duration. The callback
            // checks Unity's null state because the object may already have been destroyed
            // elsewhere. Looping clips are never destroyed here.
            Timer.StartTimer(gameObject, (UseCustomLifetime ? CustomLifetime : Duration), () =>
            {
                if (this != null && gameObject != null)
                {
                    Destroy(gameObject);
                }
            });
        }
    }

    public float GetAnimationDuration()
    {
        // Reports 0 when no clip is assigned.
        if (Animation == null)
        {
            return 0;
        }

        return Animation.length;
    }
}
