/*
 * Stores three identical layers of god ray parameters as an asset and moves them between this
 * asset and a material. The material's shader properties are named by the parameter plus the layer
 * letter. ApplyTo writes each layer through ApplyLayer, and CreateFromMaterial reads the same
 * property names back into a new instance, so the two must use matching names.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GodRays_Name", menuName = "Custom/God Ray Settings")]
public class GodRaySettings : ScriptableObject
{
    /// <summary>
    /// Nine parameters for one ray layer, serialized inline inside the asset.
    /// </summary>
    [System.Serializable]
    public class GodRayLayer
    {
        public Color Color;
        public float Rotation;
        public float UpperBounds;
        public float LowerBounds;
        public float Speed;
        public float Scale;
        public float Variance;
        public float VarianceSpeed;
        public float VarianceScale;
    }

    /// <summary>
    /// The three layers are fixed fields, each tied to one letter suffix; ApplyTo dereferences each
    /// one, so all three must be set.
    /// </summary>
    public GodRayLayer LayerA;
    public GodRayLayer LayerB;
    public GodRayLayer LayerC;

    public void ApplyTo(Material material)
    {
        ApplyLayer(LayerA, "A", material);
        ApplyLayer(LayerB, "B", material);
        ApplyLayer(LayerC, "C", material);
    }

    /// <summary>
    /// Builds each property name by appending the suffix, so the field Rotation with suffix B
    /// writes the shader property _RotationB. A new field needs both a line here and a matching
    /// read in CreateFromMaterial.
    /// </summary>
    private void ApplyLayer(GodRayLayer layer, string suffix, Material material)
    {
        material.SetColor("_Color" + suffix, layer.Color);
        material.SetFloat("_Rotation" + suffix, layer.Rotation);
        material.SetFloat("_Speed" + suffix, layer.Speed);
        material.SetFloat("_Scale" + suffix, layer.Scale);
        material.SetFloat("_UpperBounds" + suffix, layer.UpperBounds);
        material.SetFloat("_LowerBounds" + suffix, layer.LowerBounds);
        material.SetFloat("_Variance" + suffix, layer.Variance);
        material.SetFloat("_VarianceSpeed" + suffix, layer.VarianceSpeed);
        material.SetFloat("_VarianceScale" + suffix, layer.VarianceScale);
    }

    /// <summary>
    /// Creates an unsaved instance and fills each layer from the A, B and C properties. Adding a
    /// layer letter means adding a block here as well as a call in ApplyTo.
    /// </summary>
    public static GodRaySettings CreateFromMaterial(Material material)
    {
        GodRaySettings settings = CreateInstance<GodRaySettings>();

        settings.LayerA = new GodRayLayer
        {
            Color = material.GetColor("_ColorA"),
            Rotation = material.GetFloat("_RotationA"),
            Speed = material.GetFloat("_SpeedA"),
            Scale = material.GetFloat("_ScaleA"),
            UpperBounds = material.GetFloat("_UpperBoundsA"),
            LowerBounds = material.GetFloat("_LowerBoundsA"),
            Variance = material.GetFloat("_VarianceA"),
            VarianceSpeed = material.GetFloat("_VarianceSpeedA"),
            VarianceScale = material.GetFloat("_VarianceScaleA")
        };

        settings.LayerB = new GodRayLayer
        {
            Color = material.GetColor("_ColorB"),
            Rotation = material.GetFloat("_RotationB"),
            Speed = material.GetFloat("_SpeedB"),
            Scale = material.GetFloat("_ScaleB"),
            UpperBounds = material.GetFloat("_UpperBoundsB"),
            LowerBounds = material.GetFloat("_LowerBoundsB"),
            Variance = material.GetFloat("_VarianceB"),
            VarianceSpeed = material.GetFloat("_VarianceSpeedB"),
            VarianceScale = material.GetFloat("_VarianceScaleB")
        };

        settings.LayerC = new GodRayLayer
        {
            Color = material.GetColor("_ColorC"),
            Rotation = material.GetFloat("_RotationC"),
            Speed = material.GetFloat("_SpeedC"),
            Scale = material.GetFloat("_ScaleC"),
            UpperBounds = material.GetFloat("_UpperBoundsC"),
            LowerBounds = material.GetFloat("_LowerBoundsC"),
            Variance = material.GetFloat("_VarianceC"),
            VarianceSpeed = material.GetFloat("_VarianceSpeedC"),
            VarianceScale = material.GetFloat("_VarianceScaleC")
        };

        return settings;
    }
}
