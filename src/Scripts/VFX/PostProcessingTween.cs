/*
 * Runtime state of one layer, which the controller advances each frame and resets on adjustment.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class PostProcessingTween
{
    public float Timer;
    public float Duration;
    public AnimationCurve TweenCurve;
    public bool DestroyAfterTween;
    public Volume Volume;
}
