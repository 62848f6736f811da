/*
 * While the player is inside this object's trigger, it adds its transform to the camera target
 * group and raises its weight each frame as the player gets closer. Leaving the trigger removes
 * it. The weight fraction is (BlendDistance − distance) / BlendDistance, clamped to 0–1 and then
 * shaped by BlendCurve. For example, with BlendDistance 10 and the player 4 away, the fraction is
 * 0.6, so the weight is BlendCurve(0.6) × Weight.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    [Header("Settings")]
    public float Weight;
    public float Radius;
    public float BlendDistance;
    public AnimationCurve BlendCurve;

    private float effectiveWeight;
    private bool shouldUpdate;

    private void Update()
    {
        UpdateWeights();
    }
    
    private void UpdateWeights()
    {
        // Between exit and the next enter, the group is not updated.
        if (!shouldUpdate) return;

        var playerDistance = (PlayerMovementController.Instance.transform.position - transform.position).magnitude;
        var weightPercent = Mathf.Clamp01((BlendDistance - playerDistance) / BlendDistance);

        effectiveWeight = BlendCurve.Evaluate(weightPercent) * Weight;

        CameraController.Instance.AddOrUpdateFollowTarget(effectiveWeight, Radius, transform);
    }

    public void Activate()
    {
        shouldUpdate = true;
        // The target joins the group with weight 0, and the next Update sets its real weight.
        effectiveWeight = 0;
        CameraController.Instance.AddOrUpdateFollowTarget(effectiveWeight, Radius, transform);
    }

    public void Deactivate()
    {
        shouldUpdate = false;
        CameraController.Instance.RemoveFollowTarget(transform);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only colliders tagged Player activate or deactivate the target.
        if (!collision.CompareTag("Player")) return;

        Activate();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;

        Deactivate();
    }
}
