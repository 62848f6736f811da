// Stand-in for UnityEngine.ScriptableObject (Unity engine): data asset object; CreateInstance runs its Awake/OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_SOEnabled;

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try
                {
                    foreach (Type candidate in asm.GetTypes())
                        if ((candidate.Name == className || candidate.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(candidate)) { t = candidate; break; }
                }
                catch (System.Reflection.ReflectionTypeLoadException) { }
                if (t != null) return CreateInstance(t);
            }
            Debug.LogWarning("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogWarning("Instance of " + type.Name + " couldn't be created because it is abstract or not a ScriptableObject.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Cloner.CreateInstance(type);
            Cloner.InitSerializedDefaults(so);
            Registry.RegisterScriptableObject(so);
            Lifecycle.ActivateScriptableObject(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
