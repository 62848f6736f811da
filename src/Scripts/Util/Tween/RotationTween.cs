/*
 * Serializable settings for one rotation tween: start and end angles, easing type, duration,
 * looping, delay, repeat, and the axis to rotate around, which defaults to forward.
 */
using System;
using UnityEngine;

[Serializable]
public class RotationTweenData
{
    public float startRotation;
    public float endRotation;
    public RotationTweenType type;
    public float duration;
    public bool shouldLoop;
    [DrawIf("shouldLoop", true)]
    [Tooltip("Set to -1 for endless looping")]
    public int loopCount;
    public float delay;
    public bool repeat;
    public Vector3 rotationAxis = Vector3.forward;
}
