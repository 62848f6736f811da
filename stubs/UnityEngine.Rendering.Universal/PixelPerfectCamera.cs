// Stand-in for UnityEngine.Rendering.Universal.PixelPerfectCamera (Unity URP 2D): keeps the pixel-perfect settings of a camera; changes no rendering.
namespace UnityEngine.Rendering.Universal
{
    public sealed class PixelPerfectCamera : MonoBehaviour
    {
        [field: SerializeField] public int assetsPPU { get; set; } = 100;
    }
}
