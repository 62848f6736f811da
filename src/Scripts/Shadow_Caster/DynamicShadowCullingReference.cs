/*
 * Registers this transform once, in Start, as the shadow controller's culling point.
 */
using UnityEngine;

[AddComponentMenu("Shadows/Dynamic Shadow Culling (deprecated, don't use)")]
public class DynamicShadowCullingReference : MonoBehaviour
{
    private void Start()
    {
        DynamicShadowController.Instance?.SetCullingTransform(transform);
    }
}
