/*
 * Keeps soundSource on a spline at the point nearest the Wwise listener, re-evaluated every
 * updateInterval seconds by a coroutine started in OnEnable. It needs WwiseAudioListener.Instance
 * to be set.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

public class WwiseSplineFollower : MonoBehaviour
{
    [SerializeField]
    private float updateInterval;
    public GameObject soundSource;
    public SplineContainer SplineToFollow;
    float3 ListenerPoint;
    float3 PointOnSpline;
    float Interpolation;
    private void OnEnable()
    {
        StartCoroutine(UpdatePosition());
    }
    private System.Collections.IEnumerator UpdatePosition()
    {
        while (true)
        {
            // The listener's world position is offset by this object's local position before the
            // search, and the nearest point found becomes soundSource's local position.
            SplineUtility.GetNearestPoint(SplineToFollow.Spline, ((float3)(WwiseAudioListener.Instance.transform.position - transform.localPosition)), out PointOnSpline, out Interpolation);
            soundSource.transform.localPosition = PointOnSpline;
            yield return new WaitForSeconds(updateInterval);
        }
    }
}
