// Stand-in for the DigitalRuby.Tween namespace of DigitalRuby Tween (asset-store package): the game's files import it but use none of its types, so only the namespace exists.
namespace DigitalRuby.Tween
{
    internal static class DigitalRubyTweenNamespace
    {
    }
}
