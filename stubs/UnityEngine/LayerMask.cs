// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers with Unity's built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // Layer names of the project (index = layer). Unity's built-in ones; the host may add the game's own via EngineHost.SetLayerName.
        internal static readonly string[] s_LayerNames = CreateDefaultNames();
        static string[] CreateDefaultNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (s_LayerNames[i] == layerName) return i;
            return -1;
        }
    }
}
