/*
 * Asset holding the settings a ShakeEvent reads: peak amplitude, noise speed, lifetime in seconds,
 * and a curve that maps the elapsed fraction of that lifetime to a weight.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/VFX/(deprecated) Shake Event Data", fileName = "ShakeEventData")]
public class ShakeEventData : ScriptableObject
{
    public float Amplitude = 1.0f;
    public float Frequency = 1.0f;
    public float Duration = 1.0f;
    /// <summary>
    /// By default the weight rises from 0 to full at 20% of the lifetime and falls back to 0 at the
    /// end.
    /// </summary>
    public AnimationCurve BlendOverLifetime = new AnimationCurve(new Keyframe(0, 0, 0, 12.566371f),
                                                                 new Keyframe(0.2f, 1),
                                                                 new Keyframe(1, 0));

    public void Initialize(float amplitude, float frequency, float duration, AnimationCurve blendOverLifetime)
    {
        Amplitude = amplitude;
        Frequency = frequency;
        Duration = duration;
        BlendOverLifetime = blendOverLifetime;
    }
}
