// Stand-in for the UnityEngine.Audio namespace (Unity's built-in mixer): the game's files import it but use none of its types (sound goes through Wwise), so only the namespace exists.
namespace UnityEngine.Audio
{
    internal static class AudioNamespace
    {
    }
}
