/*
 * Stores a vignette color and two blend ranges as an asset and copies them to or from a material's
 * shader properties, so a look tuned on a material can be saved and applied again.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VignetteSettings_Name", menuName = "Custom/Vignette Settings")]
public class CustomVignetteSettings : ScriptableObject
{
    public Color VignetteColor = new Color(1, 1, 1, 0);
    public Vector2 VignetteBlendRange = new Vector2(1f, 1.4f);
    public Vector2 GradientBlendRange = new Vector2(0.75f, 1f);

    public void ApplyTo(Material material)
    {
        material.SetColor(CustomShaderReferences.CustomVignetteColor, VignetteColor);
        material.SetVector(CustomShaderReferences.CustomVignetteBlendRange, VignetteBlendRange);
        material.SetVector(CustomShaderReferences.CustomVignetteGradientRange, GradientBlendRange);
    }

    /// <summary>
    /// Returns a new in-memory instance, not a saved asset; the two range vectors come back from
    /// the material as Vector4 and keep only x and y.
    /// </summary>
    public static CustomVignetteSettings CreateFromMaterial(Material material)
    {
        CustomVignetteSettings settings = CreateInstance<CustomVignetteSettings>();

        settings.VignetteColor = material.GetColor(CustomShaderReferences.CustomVignetteColor);
        settings.VignetteBlendRange = material.GetVector(CustomShaderReferences.CustomVignetteBlendRange);
        settings.GradientBlendRange = material.GetVector(CustomShaderReferences.CustomVignetteGradientRange);

        return settings;
    }
}
