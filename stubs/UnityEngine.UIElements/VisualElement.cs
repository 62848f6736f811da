// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): the game only imports the namespace, so it holds just its base element type.
namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}
