// Part of the Unity engine stand-in: Instantiate with Unity's copy semantics (new instances, serialized fields copied deep, references inside the copy remapped).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        sealed class Context
        {
            public readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            public readonly Dictionary<object, object> References = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            public Object Remap(Object o)
            {
                Object mapped;
                if ((object)o != null && Map.TryGetValue(o, out mapped)) return mapped;
                return o;
            }
        }

        // New instance running constructors/field initializers (as Unity does); falls back to an uninitialized object when no parameterless constructor exists.
        internal static object CreateInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                try
                {
                    return ctor.Invoke(null);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
            }
            object o = RuntimeHelpers.GetUninitializedObject(type);
            Object uo = o as Object;
            if ((object)uo != null) uo.InitObject();
            return o;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool setPosRot, Vector3 pos, Quaternion rot)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if ((object)parent != null && parent.m_Destroyed) parent = null;

            Lifecycle.BeginDefer();
            try
            {
                GameObject go = original as GameObject;
                Component comp = original as Component;
                if ((object)comp != null) go = comp.m_GameObject;
                if ((object)go != null)
                {
                    Context ctx = new Context();
                    GameObject clone = CloneGameObjectHierarchy(go, ctx, parent, worldPositionStays, setPosRot, pos, rot);
                    clone.name = go.name + "(Clone)";
                    if ((object)comp != null) return ctx.Remap(comp);
                    return clone;
                }
                return CloneAsset(original);
            }
            finally
            {
                Lifecycle.EndDefer();
            }
        }

        static Object CloneAsset(Object original)
        {
            Context ctx = new Context();
            Object clone = (Object)CreateInstance(original.GetType());
            ctx.Map[original] = clone;
            CopyFields(original, clone, original.GetType(), ctx, 0);
            clone.name = original.name + "(Clone)";
            clone.hideFlags = original.hideFlags;
            ScriptableObject so = clone as ScriptableObject;
            if ((object)so != null)
            {
                Registry.RegisterScriptableObject(so);
                Lifecycle.ActivateScriptableObject(so);
            }
            return clone;
        }

        static GameObject CloneGameObjectHierarchy(GameObject src, Context ctx, Transform parent, bool worldPositionStays, bool setPosRot, Vector3 pos, Quaternion rot)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            // Build the copy inactive at its root, so nothing activates before it is complete.
            bool rootActive = src.m_ActiveSelf;
            GameObject root = CloneObjectTree(src, null, ctx, pairs);
            root.m_ActiveSelf = false;
            // Instantiated while prefabs are being built (and not under a parent): the copy is a prefab asset too.
            root.m_IsPrefabAsset = (object)parent == null && Registry.BuildingPrefabs;
            root.m_Scene = root.m_IsPrefabAsset ? null : (object)parent != null ? parent.m_GameObject.SceneData : Scenes.SceneForNewObject();

            foreach (KeyValuePair<Component, Component> p in pairs)
                CopyComponent(p.Key, p.Value, ctx);

            Transform t = root.m_Transform;
            if (setPosRot)
            {
                if ((object)parent != null) t.SetParent(parent, false);
                t.position = pos;
                t.rotation = rot;
            }
            else if ((object)parent == null)
            {
                // Unity places a copy without parent at the original's world position and rotation.
                Transform st = src.m_Transform;
                if ((object)st.m_Parent != null)
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            else
            {
                if (worldPositionStays)
                {
                    Transform st = src.m_Transform;
                    Vector3 wp = st.position;
                    Quaternion wr = st.rotation;
                    Vector3 ws = st.lossyScale;
                    t.m_LocalPosition = wp; t.m_LocalRotation = wr; t.m_LocalScale = ws;
                    t.SetParent(parent, true);
                }
                else
                {
                    t.SetParent(parent, false);
                }
            }
            root.SetActive(rootActive);
            return root;
        }

        static GameObject CloneObjectTree(GameObject src, Transform parentClone, Context ctx, List<KeyValuePair<Component, Component>> pairs)
        {
            // Made as an asset (no scene); the root's scene is set by the caller once the copy is complete.
            Registry.s_BuildingPrefabs++;
            GameObject go;
            try { go = new GameObject(src.name, true); }
            finally { Registry.s_BuildingPrefabs--; }
            go.m_IsPrefabAsset = false;
            go.m_Scene = null;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            ctx.Map[src] = go;

            Transform st = src.m_Transform;
            if (st is RectTransform) Transform.ReplaceWithRectTransform(go, st.GetType());
            Transform dt = go.m_Transform;
            CopyTransform(st, dt);
            ctx.Map[st] = dt;
            if ((object)parentClone != null)
            {
                dt.m_Parent = parentClone;
                parentClone.m_Children.Add(dt);
            }

            foreach (Component c in src.m_Components.ToArray())
            {
                if (c.m_Destroyed || c is Transform) continue;
                Component copy = (Component)CreateInstance(c.GetType());
                Behaviour sb = c as Behaviour;
                if ((object)sb != null) ((Behaviour)copy).m_Enabled = sb.m_Enabled;
                copy.hideFlags = c.hideFlags;
                ctx.Map[c] = copy;
                go.AttachComponent(copy);
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                CloneObjectTree(child.m_GameObject, dt, ctx, pairs);
            }
            return go;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            d.m_LocalPosition = s.m_LocalPosition;
            d.m_LocalRotation = s.m_LocalRotation;
            d.m_LocalScale = s.m_LocalScale;
            RectTransform rs = s as RectTransform;
            RectTransform rd = d as RectTransform;
            if ((object)rs != null && (object)rd != null)
            {
                rd.m_AnchorMin = rs.m_AnchorMin;
                rd.m_AnchorMax = rs.m_AnchorMax;
                rd.m_AnchoredPosition = rs.m_AnchoredPosition;
                rd.m_SizeDelta = rs.m_SizeDelta;
                rd.m_Pivot = rs.m_Pivot;
                rd.m_LocalZ = rs.m_LocalZ;
            }
        }

        static void CopyComponent(Component src, Component dst, Context ctx)
        {
            CopyFields(src, dst, src.GetType(), ctx, 0);
        }

        // Unity never leaves a serialized field null: strings become "", lists/arrays empty, [Serializable] classes and UnityEvents new instances
        // (recursively, with a depth guard); engine Object references stay null. Run on new components and ScriptableObjects, before Awake.
        internal static void InitSerializedDefaults(object obj) { InitSerializedDefaults(obj, obj.GetType(), 0); }

        static void InitSerializedDefaults(object obj, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            for (Type t = type; t != null && !IsEngineBase(t) && !IsSystemType(t); t = t.BaseType)
            {
                if (IsEngineType(t)) continue;
                foreach (FieldInfo f in GetCopiedFields(t))
                {
                    if (f.IsDefined(typeof(SerializeReference), false)) continue;
                    Type ft = f.FieldType;
                    object value = f.GetValue(obj);
                    if (value == null)
                    {
                        object made = DefaultFor(ft, depth);
                        if (made != null) f.SetValue(obj, made);
                    }
                    else if (!ft.IsPrimitive && !ft.IsEnum && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft)
                        && !typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsArray && !IsGenericList(ft))
                    {
                        Type vt = value.GetType();
                        if (IsSerializableClassOrStruct(vt))
                        {
                            InitSerializedDefaults(value, vt, depth + 1);
                            if (vt.IsValueType) f.SetValue(obj, value);
                        }
                    }
                }
            }
        }

        static object DefaultFor(Type ft, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (IsGenericList(ft)) return Activator.CreateInstance(ft);
            if (typeof(Object).IsAssignableFrom(ft)) return null;
            if (typeof(UnityEventBase).IsAssignableFrom(ft)) return ft.IsAbstract ? null : CreateInstance(ft);
            if (ft.IsValueType || !IsSerializableClassOrStruct(ft) || depth >= MaxDepth) return null;
            if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            object made = CreateInstance(ft);
            InitSerializedDefaults(made, ft, depth + 1);
            return made;
        }

        // Types whose own fields are the engine's bookkeeping, never copied.
        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(object);
        }

        static bool IsEngineType(Type t) { return t.Assembly == s_EngineAssembly; }

        static FieldInfo[] GetCopiedFields(Type t)
        {
            FieldInfo[] fields;
            if (s_FieldCache.TryGetValue(t, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            bool engine = IsEngineType(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsLiteral || f.IsNotSerialized) continue;
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                if (engine)
                {
                    // Engine stand-in types: all their state is copied (their runtime-only fields are [NonSerialized]).
                    list.Add(f);
                    continue;
                }
                if (f.IsInitOnly) continue;
                if (f.IsDefined(typeof(SerializeReference), false)) { list.Add(f); continue; }
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                if (serialized && IsSerializableFieldType(f.FieldType)) list.Add(f);
            }
            fields = list.ToArray();
            s_FieldCache[t] = fields;
            return fields;
        }

        // Copies an object's serialized fields, with ISerializationCallbackReceiver called around it as Unity's serializer does.
        static void CopyFields(object src, object dst, Type type, Context ctx, int depth)
        {
            ISerializationCallbackReceiver before = src as ISerializationCallbackReceiver;
            if (before != null) CallSafe(before.OnBeforeSerialize);
            CopyFieldsRaw(src, dst, type, ctx, depth);
            ISerializationCallbackReceiver after = dst as ISerializationCallbackReceiver;
            if (after != null) CallSafe(after.OnAfterDeserialize);
        }

        static void CallSafe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void CopyFieldsRaw(object src, object dst, Type type, Context ctx, int depth)
        {
            for (Type t = type; t != null && !IsEngineBase(t) && !IsSystemType(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in GetCopiedFields(t))
                {
                    object value = f.GetValue(src);
                    object copy;
                    bool serializeRef = !engine && f.IsDefined(typeof(SerializeReference), false);
                    if (TryCopyValue(value, f.FieldType, ctx, depth, engine, serializeRef, out copy))
                        f.SetValue(dst, copy);
                }
            }
        }

        static bool IsGenericList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static readonly Dictionary<Type, bool> s_HasRefFields = new Dictionary<Type, bool>();
        static bool HasReferenceFields(Type t)
        {
            bool r;
            if (s_HasRefFields.TryGetValue(t, out r)) return r;
            r = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsValueType || (f.FieldType.Assembly == s_EngineAssembly && f.FieldType != t && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HasReferenceFields(f.FieldType))) { r = true; break; }
            s_HasRefFields[t] = r;
            return r;
        }

        internal static bool IsSystemTypeInternal(Type t) { return IsSystemType(t); }
        internal static bool IsGameSerializable(Type t) { return IsSerializableClassOrStruct(t) && !IsEngineType(t); }

        static bool IsSystemType(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return t.Assembly == typeof(object).Assembly || asm.StartsWith("System") || asm == "netstandard" || asm.StartsWith("Microsoft") || asm.StartsWith("Newtonsoft");
        }

        // [Serializable] classes and structs of the game or the engine (not the .NET library's own collections).
        static bool IsSerializableClassOrStruct(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(t) && !t.IsAbstract && !t.IsInterface;
        }

        // What Unity's serializer keeps for a field of this declared type.
        internal static bool IsSerializableFieldType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElementType(t.GetElementType());
            if (IsGenericList(t)) return IsSerializableElementType(t.GetGenericArguments()[0]);
            return IsSerializableElementType(t);
        }

        static bool IsSerializableElementType(Type t)
        {
            if (t.IsArray || IsGenericList(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (IsEngineType(t)) return t.IsValueType || (t.Attributes & TypeAttributes.Serializable) != 0;
            return IsSerializableClassOrStruct(t);
        }

        // Copies one field value following Unity's serialization rules; false means "keep the new instance's own value".
        static bool TryCopyValue(object value, Type type, Context ctx, int depth, bool lenient, bool serializeRef, out object result)
        {
            result = null;
            if (depth > MaxDepth) return false;

            if (type == typeof(string) && value == null && !lenient)
            {
                result = "";
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
            {
                result = value;
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                result = ctx.Remap((Object)value);
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type)) return false;

            if (type.IsArray)
            {
                Array srcArr = value as Array;
                if (srcArr == null)
                {
                    result = lenient || type.GetArrayRank() != 1 ? null : Array.CreateInstance(type.GetElementType(), 0);
                    return true;
                }
                if (type.GetArrayRank() != 1) { result = srcArr.Clone(); return true; }
                Type et = type.GetElementType();
                Array arr = Array.CreateInstance(et, srcArr.Length);
                for (int i = 0; i < srcArr.Length; i++)
                {
                    object ev = srcArr.GetValue(i);
                    object ec;
                    if (!TryCopyValue(ev, et, ctx, depth + 1, lenient, serializeRef, out ec)) ec = lenient ? ev : null;
                    arr.SetValue(ec, i);
                }
                result = arr;
                return true;
            }
            if (IsGenericList(type))
            {
                Type et = type.GetGenericArguments()[0];
                IList srcList = value as IList;
                if (srcList == null)
                {
                    result = lenient ? null : CreateInstance(type);
                    return true;
                }
                IList list = (IList)Activator.CreateInstance(type, srcList.Count);
                foreach (object ev in srcList)
                {
                    object ec;
                    if (!TryCopyValue(ev, et, ctx, depth + 1, lenient, serializeRef, out ec)) ec = lenient ? ev : null;
                    list.Add(ec);
                }
                result = list;
                return true;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                if (value == null)
                {
                    if (type.IsAbstract) return false;
                    result = CreateInstance(type);
                    return true;
                }
                UnityEventBase ev = (UnityEventBase)CreateInstance(value.GetType());
                ev.CopyPersistentFrom((UnityEventBase)value, ctx.Remap);
                result = ev;
                return true;
            }
            if (type.IsValueType)
            {
                if (value == null) return false;
                Type vt = value.GetType();
                if (IsSystemType(vt) || IsEngineType(vt) && !HasReferenceFields(vt)) { result = value; return true; }
                if (IsEngineType(vt))
                {
                    object engineBoxed = RuntimeHelpers.GetUninitializedObject(vt);
                    CopyFieldsRaw(value, engineBoxed, vt, ctx, depth + 1);
                    result = engineBoxed;
                    return true;
                }
                if (!IsSerializableClassOrStruct(vt)) { result = value; return lenient; }
                object boxed = RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(value, boxed, vt, ctx, depth + 1);
                result = boxed;
                return true;
            }

            // Reference types: classes, interfaces, object.
            if (serializeRef)
            {
                if (value == null) { result = null; return true; }
                object existing;
                if (ctx.References.TryGetValue(value, out existing)) { result = existing; return true; }
                object copy = CreateInstance(value.GetType());
                // References is one map for the whole Instantiate call, so an object that two
                // components of the copied hierarchy both hold through [SerializeReference]
                // becomes a single shared copy. Unity does not share [SerializeReference] values
                // between UnityEngine.Objects, so there each component would get its own copy.
                ctx.References[value] = copy;
                CopyFields(value, copy, value.GetType(), ctx, depth + 1);
                result = copy;
                return true;
            }
            if (value == null)
            {
                if (lenient) { result = null; return true; }
                // A [Serializable] class field: Unity always holds an instance (null comes back as a new default one).
                if (IsSerializableClassOrStruct(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    result = CreateInstance(type);
                    return true;
                }
                result = null;
                return true;
            }
            Type rt = value.GetType();
            if (lenient)
            {
                IDictionary sd = value as IDictionary;
                if (sd != null && rt.IsGenericType)
                {
                    IDictionary dd = (IDictionary)CreateInstance(rt);
                    foreach (DictionaryEntry e in sd)
                    {
                        object k = e.Key is Object ? ctx.Remap((Object)e.Key) : e.Key;
                        object v = e.Value;
                        object vc;
                        if (v != null && TryCopyValue(v, v.GetType(), ctx, depth + 1, true, false, out vc)) v = vc;
                        dd[k] = v;
                    }
                    result = dd;
                    return true;
                }
                if (rt.IsGenericType && rt.GetGenericTypeDefinition() == typeof(HashSet<>))
                {
                    object set = CreateInstance(rt);
                    MethodInfo add = rt.GetMethod("Add");
                    foreach (object e in (IEnumerable)value) add.Invoke(set, new object[] { e is Object ? ctx.Remap((Object)e) : e });
                    result = set;
                    return true;
                }
                if (IsEngineType(rt) && (rt.Attributes & TypeAttributes.Serializable) != 0 && !rt.IsAbstract)
                {
                    object copy = CreateInstance(rt);
                    CopyFields(value, copy, rt, ctx, depth + 1);
                    result = copy;
                    return true;
                }
                if (IsSerializableClassOrStruct(rt))
                {
                    object copy = CreateInstance(rt);
                    CopyFields(value, copy, rt, ctx, depth + 1);
                    result = copy;
                    return true;
                }
                result = value;
                return true;
            }
            // The copy is built from the value's runtime type, so a derived instance in a field
            // declared as its [Serializable] base keeps its derived type and derived fields. A
            // derived type without [Serializable] returns false, which leaves the new instance's
            // own value. Unity serializes such a field by its declared type, so its copy holds a
            // base-type instance with only the base fields copied.
            if (!IsSerializableClassOrStruct(rt) && !(IsEngineType(rt) && (rt.Attributes & TypeAttributes.Serializable) != 0)) return false;
            {
                object copy = CreateInstance(rt);
                CopyFields(value, copy, rt, ctx, depth + 1);
                result = copy;
                return true;
            }
        }
    }
}
