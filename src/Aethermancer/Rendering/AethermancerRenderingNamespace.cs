// OverworldMonster.cs imports Aethermancer.Rendering, but uses none of its types (no file of the project does);
// the namespace is declared so that the import resolves.
namespace Aethermancer.Rendering
{
}
