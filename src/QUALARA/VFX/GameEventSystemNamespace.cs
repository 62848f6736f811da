// ThreeWishesVFX.cs imports Game.EventSystem, but uses none of its types (no file of the project does);
// the namespace is declared so that the import resolves.
namespace Game.EventSystem
{
}
