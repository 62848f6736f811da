// Stand-in for UnityEngine.Tilemaps.TilemapRenderer (Unity engine): keeps its renderer settings; draws nothing.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// No sortOrder or mode properties here, unlike Unity's TilemapRenderer.
    /// </summary>
    public class TilemapRenderer : Renderer
    {
    }
}
