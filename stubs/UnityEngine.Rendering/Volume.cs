// Stand-in for UnityEngine.Rendering Volume, VolumeProfile and VolumeComponent (Unity SRP core package): a volume holds a profile and a weight; a profile holds its override components; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Serializable]
    public class VolumeComponent : ScriptableObject
    {
        [SerializeField] private bool m_Active = true;

        public bool active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds a new component of type T (one per type, as in SRP).</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            T component = ScriptableObject.CreateInstance<T>();
            component.name = typeof(T).Name;
            components.Add(component);
            return component;
        }

        public bool Has<T>() where T : VolumeComponent
        {
            foreach (VolumeComponent component in components)
            {
                if (component != null && component.GetType() == typeof(T)) return true;
            }
            return false;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == typeof(T))
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        [SerializeField] private VolumeProfile sharedProfileField;
        [NonSerialized] private VolumeProfile instanceProfile;

        [Range(0f, 1f)] public float weight = 1f;

        /// <summary>As in SRP: reading gives this volume its own copy of the shared profile; setting replaces it.</summary>
        public VolumeProfile profile
        {
            get
            {
                if (instanceProfile == null)
                {
                    instanceProfile = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfileField != null)
                    {
                        instanceProfile.name = sharedProfileField.name;
                        foreach (VolumeComponent component in sharedProfileField.components)
                        {
                            instanceProfile.components.Add(component != null ? Object.Instantiate(component) : null);
                        }
                    }
                }
                return instanceProfile;
            }
            set { instanceProfile = value; }
        }
    }
}
