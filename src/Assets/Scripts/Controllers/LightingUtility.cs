using UnityEngine;
using UnityEngine.Rendering.Universal;

// Lights are drawn in the order of their y position, like the sprites: lower on screen is drawn later.
// Lights darker than the sun act as shadows and are drawn before every brighter light.
public static class LightingUtility
{
    private const int ShadowLightOrderOffset = -100000;
    private const int PlayerLightOrderOffset = 1;

    public static int GetLightOrder(Light2D light, float sunIntensity)
    {
        int order = GetDepthOrder(light.transform.position);
        if (light.intensity < sunIntensity)
        {
            order += ShadowLightOrderOffset;
        }
        return order;
    }

    public static int GetPlayerLightOrder(Light2D light)
    {
        return GetDepthOrder(light.transform.position) + PlayerLightOrderOffset;
    }

    public static void SetupRendererForCustomDepth(SpriteRenderer renderer, bool writeCustomDepth)
    {
        Material material = renderer.material;
        material.SetInt(CustomShaderReferences.IgnoreCustomDepth, 0);
        material.SetInt(CustomShaderReferences.IgnoreForCustomDepth, writeCustomDepth ? 0 : 1);
    }

    private static int GetDepthOrder(Vector3 position)
    {
        return -Mathf.RoundToInt(position.y);
    }
}
