/*
 * Holds sun shadow parameters and exposes the attached Light2D's color and intensity through one
 * static instance.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[AddComponentMenu("Shadows/Dynamic Shadow Sun Light (deprecated, don't use)")]
[RequireComponent(typeof(Light2D))]
public class DynamicShadowSunLight : MonoBehaviour
{
    [Header("Dynamic Shadows are deprecated. Do not use them.")]
    public float ShadowAngle;
    public float NormalizedShadowScale;
    public bool CastShadow;
    private Light2D lightSource;
    public static DynamicShadowSunLight Instance;
    public Color SunLightColor => lightSource.color;
    public float SunIntensity => lightSource.intensity;

    /// <summary>
    /// A later duplicate destroys its GameObject and leaves Instance on the first. The color and
    /// intensity properties read the light fetched here, so they need Awake to have run.
    /// </summary>
    private void Awake()
    {
        // allow for only 1 instance at a time + destroy older versions on replacement
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        lightSource = GetComponent<Light2D>();
    }
}
