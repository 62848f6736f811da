/*
 * Holds water shader parameters as an asset made from the Custom create menu. ApplyTo copies each
 * field onto the matching shader property, so one asset can configure several materials.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WaterSettings_Name", menuName = "Custom/Water Shader Settings")]
public class WaterShaderSettings : ScriptableObject
{
    public Color WaterColor = new Color(0.25f, 0.5f, 0.75f, 1f);
    public Color DeepWaterColor = new Color(0.1f, 0.25f, 0.5f, 1f);
    public Color FoamColor = Color.white;
    public float FoamWidth = 2f;
    public Vector2 WaveSpeed = new Vector2(4f, 2f);
    public float WaveScale = 0.02f;
    public float DistortionStrength = 1f;

    /// <summary>
    /// Copies the values at call time; later changes to the asset reach a material only when this
    /// is called again.
    /// </summary>
    public void ApplyTo(Material material)
    {
        material.SetColor("_WaterColor", WaterColor);
        material.SetColor("_DeepWaterColor", DeepWaterColor);
        material.SetColor("_FoamColor", FoamColor);
        material.SetFloat("_FoamWidth", FoamWidth);
        // SetVector takes a Vector4, so the wave speed fills x and y and leaves z and w at zero.
        material.SetVector("_WaveSpeed", new Vector4(WaveSpeed.x, WaveSpeed.y, 0f, 0f));
        material.SetFloat("_WaveScale", WaveScale);
        material.SetFloat("_DistortionStrength", DistortionStrength);
    }
}
