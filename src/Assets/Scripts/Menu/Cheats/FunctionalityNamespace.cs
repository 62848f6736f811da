// CheatAetherMenu.cs imports Functionality, but uses none of its types (no file of the project does);
// the namespace is declared so that the import resolves.
namespace Functionality
{
}
