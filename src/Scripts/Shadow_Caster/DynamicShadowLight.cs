using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[AddComponentMenu("Shadows/Dynamic Shadow Light (deprecated, don't use)")]
public class DynamicShadowLight : MonoBehaviour
{
    /// <summary>
    /// Refers back to the source of the light for the shadow controller. Let's avoid cross or circular dependencies between classes to reduce maintenance hell-scape
    /// </summary>
    [field: Header("Dynamic Shadows are deprecated. Do not use them.")]
    public Light2D LightSource { get; private set; }
    /// <summary>
    /// Both read the Light2D on every call, so they follow movement and radius changes. They are
    /// valid only after Start has found it.
    /// </summary>
    public float3 Position => LightSource.transform.position;
    public float Range => LightSource.pointLightOuterRadius;
    
    private void Start()
    {
        // Without a Light2D this component removes itself. OnEnable runs before Start, so the
        // first registration happens here, and later enables rely on duplicates being ignored.
        LightSource = GetComponent<Light2D>();
        if (LightSource == null)
        {
            Destroy(this);
            return;
        }
        
        DynamicShadowController.Instance?.AddLightSource(this);
    }

    private void OnEnable()
    {
        if (LightSource == null) return;
        DynamicShadowController.Instance?.AddLightSource(this);
    }

    private void OnDisable()
    {
        DynamicShadowController.Instance?.RemoveLightSource(this);
    }
}
