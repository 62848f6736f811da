// The Cheat*Menu files import ExtensionMethods, but use none of its types (no file of the project does;
// the game's extension methods are in the global namespace); the namespace is declared so that the import resolves.
namespace ExtensionMethods
{
}
