// Stand-in for the MonsterLove.StateMachine namespace of MonsterLove StateMachine (asset-store package; the game uses its own StateMachine<T>): the game's files import it but use none of its types, so only the namespace exists.
namespace MonsterLove.StateMachine
{
    internal static class MonsterLoveStateMachineNamespace
    {
    }
}
