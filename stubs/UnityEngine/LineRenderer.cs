// Stand-in for UnityEngine.LineRenderer (Unity engine): keeps its width multiplier; draws nothing.
namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
    }
}
