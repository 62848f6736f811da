// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of an object's serialized fields (public or [SerializeField]), handed on to Newtonsoft.Json.
#pragma warning disable SYSLIB0050
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Members as Unity's serializer sees them: fields only, public or [SerializeField], not [NonSerialized], of serializable types.
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                List<Type> chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && !Cloner.IsSystemTypeInternal(t) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                        if (!Cloner.IsSerializableFieldType(f.FieldType) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                        members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Converter = new ObjectReferenceConverter();
                return p;
            }

            // The game's own [Serializable] classes are written by their fields even when they are collections (e.g. a dictionary with key/value lists), as Unity does.
            protected override JsonContract CreateContract(Type objectType)
            {
                if (!objectType.IsPrimitive && objectType != typeof(string) && !objectType.IsArray && Cloner.IsGameSerializable(objectType)
                    && (typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType)))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => Cloner.CreateInstance(objectType);
                return c;
            }
        }

        // Engine object references are written as {"instanceID": n}, as Unity does.
        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Object o = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue((object)o == null || o == null ? 0 : o.GetInstanceID());
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type != JTokenType.Object) return null;
                JToken idToken = token["instanceID"];
                if (idToken == null) return null;
                int id = idToken.Value<int>();
                if (id == 0) return null;
                foreach (Object o in Registry.FindObjects(typeof(Object), true))
                    if (o.GetInstanceID() == id && objectType.IsInstanceOfType(o)) return o;
                return existingValue;
            }
        }

        /// <summary>
        /// NullValueHandling.Include writes a null field as JSON null; Unity's serializer instead
        /// writes a null string as an empty string and a null plain serializable class as an object
        /// holding default field values.
        /// </summary>
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is System.Collections.IList) return "{}";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException("type");
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }
    }
}
