using UnityEngine;
using UnityEngine.Rendering.Universal;

// Sets up the lights and sprites of a whole hierarchy (e.g. all placed props) for the custom light order and depth
public static class CustomRenderingUtils
{
    public static void SetLightOrder(GameObject root)
    {
        float sunIntensity = GameController.Instance.ExplorationLighting.SunIntensity;
        foreach (Light2D light in root.GetComponentsInChildren<Light2D>(true))
        {
            light.lightOrder = LightingUtility.GetLightOrder(light, sunIntensity);
        }
    }

    public static void SetupForCustomDepth(GameObject root)
    {
        foreach (SpriteRenderer renderer in root.GetComponentsInChildren<SpriteRenderer>(true))
        {
            LightingUtility.SetupRendererForCustomDepth(renderer, true);
        }
    }
}
