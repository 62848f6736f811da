// Stand-in for UnityEngine.Rendering.Universal.Light2D (Unity URP 2D): keeps the light's settings (colour, intensity, radii, order, blending); lights nothing.
namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : MonoBehaviour
    {
        public enum OverlapOperation
        {
            Additive = 0,
            AlphaBlend = 1
        }

        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float pointLightInnerRadius { get; set; }
        [field: SerializeField] public float pointLightOuterRadius { get; set; } = 1f;
        [field: SerializeField] public float falloffIntensity { get; set; } = 0.5f;
        [field: SerializeField] public int lightOrder { get; set; }
        [field: SerializeField] public OverlapOperation overlapOperation { get; set; }
    }
}
