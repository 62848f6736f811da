// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine): keeps the group's sorting layer and order; draws nothing.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        [field: SerializeField] public int sortingOrder { get; set; }
        [field: SerializeField] public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }
    }
}
