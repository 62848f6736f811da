/*
 * Gives the object a one-time random shift in local position, an extra turn about local Z and a
 * per-axis multiplier on local scale, each only when its toggle is set. All three happen once in
 * Start, so changing the ranges later does not affect an object that has already started. Each
 * axis draws its own factor between 0 and 1 and interpolates between its min and max.
 */
using UnityEngine;

public class RandomizeTransform : MonoBehaviour
{
    //=========================================================================
    [Tooltip("Offset the object from its original position")]
    public bool RandomizePosition;
    [DrawIf("RandomizePosition", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 MinPosition;
    [DrawIf("RandomizePosition", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 MaxPosition;

    //=========================================================================
    [Space(5)]
    [Tooltip("Rotate the object around the Z-axis")]
    public bool RandomizeRotation;
    [DrawIf("RandomizeRotation", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float MinRotation;
    [DrawIf("RandomizeRotation", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public float MaxRotation;

    //=========================================================================
    [Space(5)]
    [Tooltip("Multiply the original scale of the object by a random factor")]
    public bool RandomizeScale;
    [DrawIf("RandomizeScale", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 MinScale;
    [DrawIf("RandomizeScale", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
    public Vector3 MaxScale;

    //=========================================================================
    void Start()
    {
        if (RandomizePosition)
        {
            // Each axis has its own factor, so the offset can land anywhere in the box between
            // MinPosition and MaxPosition. For example, Min x -1, Max x 1 and factor 0.75 give x =
            // 0.5.
            float x = Mathf.Lerp(MinPosition.x, MaxPosition.x, Random.Range(0.0f, 1.0f));
            float y = Mathf.Lerp(MinPosition.y, MaxPosition.y, Random.Range(0.0f, 1.0f));
            float z = Mathf.Lerp(MinPosition.z, MaxPosition.z, Random.Range(0.0f, 1.0f));

            // The offset is added to the placed position rather than replacing it.
            transform.localPosition += new Vector3(x, y, z);
        }

        if (RandomizeRotation)
        {
            // Only Z is offset, in degrees from the current local rotation, while X and Y are
            // written back as read.
            Vector3 rot = transform.localRotation.eulerAngles;
            rot.z += Mathf.Lerp(MinRotation, MaxRotation, Random.Range(0.0f, 1.0f));
            transform.localRotation = Quaternion.Euler(rot);
        }

        if (RandomizeScale)
        {
            // The factor multiplies the current scale, e.g. Min 0.5, Max 1.5, factor 0.5 and
            // original x 2 give 1 * 2 = 2.
            float x = Mathf.Lerp(MinScale.x, MaxScale.x, Random.Range(0.0f, 1.0f)) * transform.localScale.x;
            float y = Mathf.Lerp(MinScale.y, MaxScale.y, Random.Range(0.0f, 1.0f)) * transform.localScale.y;
            float z = Mathf.Lerp(MinScale.z, MaxScale.z, Random.Range(0.0f, 1.0f)) * transform.localScale.z;

            transform.localScale = new Vector3(x, y, z);
        }
    }
}
