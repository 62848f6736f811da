// Stand-in for the MEC namespace of MEC (More Effective Coroutines, asset-store package): the game's files import it but use none of its types, so only the namespace exists.
namespace MEC
{
    internal static class MecNamespace
    {
    }
}
