// Stand-in for the UnityEngine.U2D namespace (Unity 2D packages): the game's files import it but use none of its types, so only the namespace exists.
namespace UnityEngine.U2D
{
    internal static class U2DNamespace
    {
    }
}
