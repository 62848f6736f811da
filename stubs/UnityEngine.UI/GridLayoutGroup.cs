// Stand-in for UnityEngine.UI.LayoutGroup and GridLayoutGroup (Unity UI package): the game only names the type (`using static`); nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    /// <summary>
    /// No cellSize, spacing or constraint properties here, unlike Unity's.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
    }
}
