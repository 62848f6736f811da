// Stand-in for UnityEngine.Renderer, MeshRenderer and SortingLayer (Unity engine): keeps materials, sorting and visibility settings; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool rendererEnabled = true;
        [SerializeField] private Material[] sharedMaterialList = new Material[0];
        [System.NonSerialized] private bool materialsInstanced;

        public bool enabled
        {
            get { return rendererEnabled; }
            set { rendererEnabled = value; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        [field: SerializeField] public int sortingLayerID { get; set; }
        [field: SerializeField] public int sortingOrder { get; set; }

        /// <summary>Nothing is drawn, so a renderer counts as visible while it and its object are on.</summary>
        public bool isVisible => rendererEnabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return sharedMaterialList.Length > 0 ? sharedMaterialList[0] : null; }
            set
            {
                if (sharedMaterialList.Length == 0) sharedMaterialList = new Material[1];
                sharedMaterialList[0] = value;
                materialsInstanced = false;
            }
        }

        /// <summary>As in Unity: the first access gives this renderer its own copies of the shared materials.</summary>
        public Material material
        {
            get
            {
                InstanceMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                materialsInstanced = true;
            }
        }

        private void InstanceMaterials()
        {
            if (materialsInstanced) return;
            for (int i = 0; i < sharedMaterialList.Length; i++)
            {
                Material source = sharedMaterialList[i];
                if (source == null) continue;
                Material copy = new Material(source);
                copy.name = source.name + " (Instance)";
                sharedMaterialList[i] = copy;
            }
            materialsInstanced = true;
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

    }

    /// <summary>The renderer of meshes (used by world-space text); draws nothing. Its bounds come from the component that builds its mesh.</summary>
    public class MeshRenderer : Renderer
    {
        /// <summary>Set by the component that owns the mesh (e.g. a world-space text) to give the mesh's world bounds.</summary>
        [System.NonSerialized] internal System.Func<Bounds> BoundsSource;

        public override Bounds bounds => BoundsSource != null ? BoundsSource() : base.bounds;
    }

    /// <summary>
    /// The project's sorting layers (a project setting; the real names are not known here, so a usual set is given).
    /// A name first used gets the next id; "Default" is 0. Ids equal the layer's index.
    /// </summary>
    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default", "Background", "Ground", "Objects", "Foreground", "UI" };

        public int id { get; private set; }
        public string name => IDToName(id);
        public int value => id;

        public static SortingLayer[] layers
        {
            get
            {
                SortingLayer[] result = new SortingLayer[names.Count];
                for (int i = 0; i < names.Count; i++) result[i] = new SortingLayer { id = i };
                return result;
            }
        }

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int index = names.IndexOf(name);
            if (index < 0)
            {
                names.Add(name);
                index = names.Count - 1;
            }
            return index;
        }

        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : string.Empty;
    }
}
