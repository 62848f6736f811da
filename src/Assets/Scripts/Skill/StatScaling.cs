/*
 * Pairs a stat with the factor by which a value scales with it.
 */
using UnityEngine.Serialization;

[System.Serializable]
public struct StatScaling
{
    public EStat Stat;
    public float Scaling;

    public StatScaling(EStat stat, float scaling)
    {
        Stat = stat;
        Scaling = scaling;
    }
}
