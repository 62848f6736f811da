// Stand-in for UnityEngine.Material and Shader (Unity engine): materials keep their property values (by name id); Shader keeps global values; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        static Shader()
        {
            // Global values are dropped whenever this reset runs, while in Unity they stay until
            // they are overwritten.
            StandInFrameTicker.RegisterReset(() => globals.Clear());
        }

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>Every property name gets one stable id, as in Unity.</summary>
        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out int id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }

        /// <summary>The project's shaders are identified by name; one instance per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name gets a shader here, made on the first call and reused after that,
            // while Unity's Shader.Find returns null for a shader that is not in the project or
            // build.
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader(name);
                shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => globals[nameID] = value;

    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>A copy with the same shader and property values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<int, object> pair in source.values) values[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default(Color);

        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default(Vector4);

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;

    }
}
