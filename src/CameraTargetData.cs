/*
 * A follow target with its weight and radius, used to queue target-group changes.
 */
using UnityEngine;

public struct CameraTargetData
{
    public Transform Target;
    public float Weight;
    public float Radius;

    public CameraTargetData(Transform target, float weight, float radius)
    {
        Target = target;
        Weight = weight;
        Radius = radius;
    }
}
