using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Assembles UI objects the way their prefabs hold them: a component's unset references to its own parts
    /// (texts, sprite renderers, sub-displays, menu lists, containers) become child objects named after the field,
    /// with their own parts in turn. Missing art is a blank sprite. References to objects of other scenes or areas stay unset
    /// (the caller sets them), and a part that exists once in the game (a type with a static Instance) is shared.
    /// </summary>
    public static class UiPrefabBuilder
    {
        /// <summary>Types that live elsewhere (another scene or area); a field of these types is not filled here.</summary>
        public static readonly HashSet<string> ForeignTypes = new HashSet<string>
        {
            "PrototypeScript", "CosmeticVfxController", "Monster", "Camera", "MonsterShrineTrigger",
            "MerchantInteractable", "AetherSpringInteractable", "DialogueInteractable", "PlayerMovementController",
            "RectTransform", "Rigidbody2D", "Light2D",
            "CombatController", "Minimap", "LevelGenerator", "OverworldMonster",
        };

        /// <summary>Field names that hold a prefab (instantiated by the component) rather than a part of it; for a GameObject field, the prefab's components.</summary>
        public static readonly Dictionary<string, Type[]> PrefabFields = new Dictionary<string, Type[]>
        {
            { "MenuItemPrefab", null },
            { "ItemDisplayPrefab", null },
            { "PopUpButtonMenuItem", new Type[] { typeof(MenuListItemWithAnimator) } },
            { "MonsterMenuItem", new Type[] { typeof(MenuListItem) } },
            { "InteractableIcon", new Type[] { typeof(SpriteRenderer), typeof(MouseEventHandler) } },
            { "SummonToSpawn", new Type[0] },
            { "BuffPrefab", new Type[] { typeof(BuffViewMonsterHUD) } },
            { "KeywordTooltipPrefab", new Type[] { typeof(KeywordTooltip) } },
        };

        /// <summary>Number of elements of a list or array part, by "Type.Field" (lists not named here stay empty).</summary>
        public static readonly Dictionary<string, int> ListSizes = new Dictionary<string, int>();

        /// <summary>Components that sit on the same object as a part of the given type (e.g. the MenuListItem of a selectable display).</summary>
        public static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>();

        /// <summary>Components on the object built for a field, by "Type.Field" (e.g. the tween a display starts on its part).</summary>
        public static readonly Dictionary<string, Type[]> FieldParts = new Dictionary<string, Type[]>();

        /// <summary>Children (with this component each) of the object built for a Transform/GameObject field, by "Type.Field".</summary>
        public static readonly Dictionary<string, (Type type, int count)> FieldChildren = new Dictionary<string, (Type, int)>();

        /// <summary>Components of the elements of a GameObject list, by "Type.Field".</summary>
        public static readonly Dictionary<string, Type[]> GameObjectListParts = new Dictionary<string, Type[]>();

        /// <summary>Part types that sit on the object of the component that references them (e.g. the opening animation of a popup, which hides the popup itself).</summary>
        public static readonly HashSet<Type> SameObjectTypes = new HashSet<Type> { typeof(UIOpeningAnim) };

        /// <summary>GameObject fields that name the component's own object, by "Type.Field" (a buff container holds its icons as its own children).</summary>
        public static readonly HashSet<string> OwnObjectFields = new HashSet<string> { "BuffContainer.BuffRoot" };

        /// <summary>Fields naming the object that a menu or HUD shows and hides; its other parts are built under it.</summary>
        public static readonly HashSet<string> RootFieldNames = new HashSet<string>
        {
            "UiParent", "UIParent", "PauseMenuParent", "HUDRoot", "BannerRoot",
        };

        private static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
        private static readonly Dictionary<Type, Component> prefabs = new Dictionary<Type, Component>();
        private static Sprite blankSprite;
        private static Texture2D blankTexture;

        /// <summary>Forgets the shared parts of an earlier ControllerScene.</summary>
        public static void Reset()
        {
            shared.Clear();
            prefabs.Clear();
            prefabObjects.Clear();
            ListSizes.Clear();
            Companions.Clear();
            GameObjectListParts.Clear();
            FieldParts.Clear();
            FieldChildren.Clear();
            blankSprite = null;
            blankTexture = null;
            defaultMaterial = null;
        }

        public static Sprite BlankSprite
        {
            get
            {
                if (blankSprite == null)
                    blankSprite = Sprite.Create(BlankTexture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
                return blankSprite;
            }
        }

        public static Texture2D BlankTexture
        {
            get
            {
                if (blankTexture == null)
                    blankTexture = new Texture2D(16, 16);
                return blankTexture;
            }
        }

        /// <summary>A child object with the component, its parts filled.</summary>
        public static T Build<T>(GameObject parent, string name) where T : Component
        {
            return (T)Build(typeof(T), parent, name, 0);
        }

        /// <summary>A prefab asset with the component and its parts (one per type, reused).</summary>
        public static T Prefab<T>() where T : Component
        {
            return (T)Prefab(typeof(T));
        }

        public static Component Prefab(Type type)
        {
            if (prefabs.TryGetValue(type, out Component existing) && existing != null)
                return existing;

            using (EngineHost.BuildingPrefabs())
            {
                GameObject root = new GameObject(type.Name);
                Component component = root.AddComponent(type);
                AddCompanions(root, type);
                GiveDefaultMaterial(component);
                prefabs[type] = component;
                Fill(component, 1, true);
                return component;
            }
        }

        private static readonly Dictionary<string, GameObject> prefabObjects = new Dictionary<string, GameObject>();

        /// <summary>A prefab asset object with the given components and their parts (one per name, reused).</summary>
        public static GameObject PrefabObject(string name, Type[] parts)
        {
            if (prefabObjects.TryGetValue(name, out GameObject existing) && existing != null)
                return existing;
            using (EngineHost.BuildingPrefabs())
            {
                GameObject root = new GameObject(name);
                prefabObjects[name] = root;
                foreach (Type part in parts)
                {
                    Component component = root.GetComponent(part) ?? root.AddComponent(part);
                    GiveDefaultMaterial(component);
                    Fill(component, 1, true);
                }
                return root;
            }
        }

        /// <summary>Fills the unset part references of an existing component (after the caller set the ones it cares about).</summary>
        public static void Fill(Component component)
        {
            Fill(component, 0, false);
        }

        private static Component Build(Type type, GameObject parent, string name, int depth)
        {
            if (!IsPrefabBuild && HasStaticInstance(type) && shared.TryGetValue(type, out Component existing) && existing != null)
                return existing;

            GameObject go = parent == null ? new GameObject(name) : GameScenes.Child(parent, name);
            Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            AddCompanions(go, type);
            GiveDefaultMaterial(component);
            if (!IsPrefabBuild && HasStaticInstance(type))
                shared[type] = component;
            Fill(component, depth, IsPrefabBuild);
            return component;
        }

        private static bool IsPrefabBuild;

        private static void Fill(Component component, int depth, bool prefab)
        {
            bool wasPrefab = IsPrefabBuild;
            IsPrefabBuild = prefab;
            try
            {
                // A menu's parts sit under its root object (the one it shows and hides)
                GameObject owner = component.gameObject;
                foreach (FieldInfo field in SerializedFields(component.GetType()))
                {
                    if (field.FieldType == typeof(GameObject) && RootFieldNames.Contains(field.Name))
                    {
                        GameObject root = field.GetValue(component) as GameObject;
                        if (root == null)
                        {
                            root = GameScenes.Child(component.gameObject, field.Name);
                            field.SetValue(component, root);
                        }
                        owner = root;
                    }
                }

                foreach (FieldInfo field in SerializedFields(component.GetType()))
                {
                    object currentValue = field.GetValue(component);
                    if (currentValue is UnityEngine.Object current && current != null)
                        continue;
                    if (currentValue is System.Collections.ICollection collection && collection.Count > 0)
                        continue;
                    // A part that sits on the component's own object (a companion) is referenced, not built again
                    if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Assembly != typeof(MonoBehaviour).Assembly)
                    {
                        Component sibling = component.gameObject.GetComponent(field.FieldType);
                        if (sibling != null && sibling != component)
                        {
                            field.SetValue(component, sibling);
                            continue;
                        }
                    }
                    if (OwnObjectFields.Contains(field.DeclaringType.Name + "." + field.Name))
                    {
                        field.SetValue(component, component.gameObject);
                        continue;
                    }
                    if (SameObjectTypes.Contains(field.FieldType))
                    {
                        Component part = component.gameObject.AddComponent(field.FieldType);
                        Fill(part, depth + 1, IsPrefabBuild);
                        field.SetValue(component, part);
                        continue;
                    }
                    object value = CreateValue(field, owner, depth);
                    if (value != null)
                    {
                        field.SetValue(component, value);
                        AddFieldParts(field, value, depth);
                    }
                }
            }
            finally
            {
                IsPrefabBuild = wasPrefab;
            }
        }

        /// <summary>Unity deserializes a [Serializable] class even without a parameterless constructor: its fields get their empty values.</summary>
        private static object CreateSerializableWithoutConstructor(Type type)
        {
            object value;
            try
            {
                value = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (ArgumentException)
            {
                System.Console.WriteLine("[uibuild] cannot create " + type.FullName);
                return null;
            }
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Any()))
                    continue;
                if (f.FieldType == typeof(string))
                    f.SetValue(value, "");
                else if (f.FieldType.GetConstructor(Type.EmptyTypes) != null && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !f.FieldType.IsValueType
                    && (f.FieldType.IsSerializable || f.FieldType.IsGenericType))
                    f.SetValue(value, Activator.CreateInstance(f.FieldType));
            }
            return value;
        }

        private static object CreateValue(FieldInfo field, GameObject owner, int depth)
        {
            Type type = field.FieldType;
            if (type.IsClass && !type.IsArray && !type.IsAbstract && !type.IsGenericTypeDefinition && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) == null
                && type.Assembly != typeof(MonoBehaviour).Assembly && !typeof(Delegate).IsAssignableFrom(type) && type != typeof(string))
                return CreateSerializableWithoutConstructor(type);
            if (type == typeof(Sprite))
                return BlankSprite;
            if (type == typeof(Texture) || type == typeof(Texture2D))
                return BlankTexture;
            if (depth >= 8)
                return null;
            if ((type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()))
                || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(UnityEngine.Object).IsAssignableFrom(type.GetGenericArguments()[0])))
                return CreateList(field, owner, depth);

            // A field named "...Prefab" holds a prefab asset of its type
            if (!PrefabFields.ContainsKey(field.Name) && field.Name.EndsWith("Prefab") && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                return Prefab(type);

            if (PrefabFields.TryGetValue(field.Name, out Type[] prefabParts))
            {
                if (type == typeof(GameObject))
                    return prefabParts.Length == 0 ? null : PrefabObject(field.Name, prefabParts);
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    return Prefab(type);
                return null;
            }

            if (type == typeof(GameObject))
                return GameScenes.Child(owner, field.Name);
            if (type == typeof(Transform))
                return GameScenes.Child(owner, field.Name).transform;

            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericType && !ForeignTypes.Contains(type.Name))
            {
                // A part of the kind of one of its parents refers to that parent (e.g. a display's menu), it is not built again inside itself
                if (type.Assembly != typeof(MonoBehaviour).Assembly)
                {
                    for (Transform t = owner.transform; t != null; t = t.parent)
                    {
                        Component ancestor = t.GetComponent(type);
                        if (ancestor != null)
                            return ancestor;
                    }
                }
                return Build(type, owner, field.Name, depth + 1);
            }

            return null;
        }

        /// <summary>Unity gives every renderer its default material (Sprites-Default).</summary>
        private static void GiveDefaultMaterial(Component component)
        {
            if (component is Renderer renderer && renderer.sharedMaterial == null)
            {
                if (defaultMaterial == null)
                    defaultMaterial = new Material(Shader.Find("Sprites/Default"));
                renderer.sharedMaterial = defaultMaterial;
            }
        }

        private static Material defaultMaterial;

        private static void AddCompanions(GameObject go, Type type)
        {
            foreach (KeyValuePair<Type, Type[]> pair in Companions)
            {
                if (!pair.Key.IsAssignableFrom(type))
                    continue;
                foreach (Type companion in pair.Value)
                {
                    if (go.GetComponent(companion) == null)
                    {
                        Component part = go.AddComponent(companion);
                        GiveDefaultMaterial(part);
                        Fill(part, 1, IsPrefabBuild);
                    }
                }
            }
        }

        private static void AddFieldParts(FieldInfo field, object value, int depth)
        {
            GameObject go = value is GameObject g ? g : value is Component c ? c.gameObject : null;
            if (go == null)
                return;
            string key = field.DeclaringType.Name + "." + field.Name;
            if (FieldParts.TryGetValue(key, out Type[] parts))
            {
                foreach (Type part in parts)
                {
                    if (go.GetComponent(part) != null)
                        continue;
                    Component added = go.AddComponent(part);
                    GiveDefaultMaterial(added);
                    Fill(added, depth + 1, IsPrefabBuild);
                }
            }
            if (FieldChildren.TryGetValue(key, out (Type type, int count) children))
            {
                for (int i = 0; i < children.count; i++)
                    Build(children.type, go, children.type.Name + i, depth + 1);
            }
        }

        private static object CreateList(FieldInfo field, GameObject owner, int depth)
        {
            Type type = field.FieldType;
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            if (!ListSizes.TryGetValue(field.DeclaringType.Name + "." + field.Name, out int count))
                return null;

            System.Collections.IList list = type.IsArray
                ? (System.Collections.IList)Array.CreateInstance(element, count)
                : (System.Collections.IList)Activator.CreateInstance(type);
            GameObject container = GameScenes.Child(owner, field.Name);
            for (int i = 0; i < count; i++)
            {
                object value;
                if (element == typeof(GameObject))
                {
                    GameObject go = GameScenes.Child(container, field.Name + i);
                    if (GameObjectListParts.TryGetValue(field.DeclaringType.Name + "." + field.Name, out Type[] parts))
                        foreach (Type part in parts)
                            Fill(go.AddComponent(part), depth + 1, IsPrefabBuild);
                    value = go;
                }
                else if (element == typeof(Transform))
                    value = GameScenes.Child(container, field.Name + i).transform;
                else
                    value = Build(element, container, field.Name + i, depth + 1);

                if (type.IsArray) list[i] = value; else list.Add(value);
            }
            return list;
        }

        private static bool HasStaticInstance(Type type)
        {
            return type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static) != null
                || type.GetField("Instance", BindingFlags.Public | BindingFlags.Static) != null;
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            Assembly stubs = typeof(MonoBehaviour).Assembly;
            for (Type t = type; t != null && t.Assembly != stubs; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized)
                        continue;
                    if (f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Any())
                        yield return f;
                }
            }
        }
    }
}
