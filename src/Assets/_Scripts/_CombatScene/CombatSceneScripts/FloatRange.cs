/*
 * A serializable min/max pair; Random draws a float between Min and Max through
 * UnityEngine.Random.Range.
 */
using System;
using UnityEngine;

[Serializable]
public class FloatRange
{
    public float Min;
    public float Max;

    public FloatRange(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Random()
    {
        return UnityEngine.Random.Range(Min, Max);
    }
}
