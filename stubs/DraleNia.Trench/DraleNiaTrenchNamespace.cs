// Stand-in for the DraleNia.Trench namespace of DraleNia.Trench (outside package): the game's files import it but use none of its types, so only the namespace exists.
namespace DraleNia.Trench
{
    internal static class DraleNiaTrenchNamespace
    {
    }
}
