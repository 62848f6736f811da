/*
 * On Start, sets the Light2D's order from the exploration sun intensity, optionally forces
 * alpha-blend overlap, then destroys this component so the setup runs once.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Light2D))]
public class StaticLightSorter : MonoBehaviour
{
    [Header("Settings")]
    public bool EnforceAlphaBlend = true;
    
    void Start()
    {
        Light2D light2D = GetComponent<Light2D>();
        float sunIntensity = GameController.Instance.ExplorationLighting.SunIntensity;
        light2D.lightOrder = LightingUtility.GetLightOrder(light2D, sunIntensity);

        if (EnforceAlphaBlend)
        {
            light2D.overlapOperation = Light2D.OverlapOperation.AlphaBlend;
        }
        
        Destroy(this);
    }
}
