// Stand-in for the Michsky.MUIP namespace of Michsky Modern UI Pack (asset-store package): the game's files import it but use none of its types, so only the namespace exists.
namespace Michsky.MUIP
{
    internal static class MichskyMuipNamespace
    {
    }
}
