// Stand-in for Unity's Material and Shader: a material holds the colours, floats, vectors and textures set on it
// (HasProperty is true for those); Shader.PropertyToID numbers property names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public Shader() { }

        public static int PropertyToID(string name)
        {
            if (name == null) name = "";
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count + 1;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Ids) return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : null;
        }

        /// <summary>A shader object of that name (one per name).</summary>
        public static Shader Find(string name)
        {
            // Any non-empty name gets a shader here, made on the first request and reused after
            // that. Unity's Shader.Find returns null for a name with no such shader.
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    s_Shaders[name] = s;
                }
                return s;
            }
        }
    }

    public class Material : Object
    {
        const string ColorProperty = "_Color";
        const string MainTexProperty = "_MainTex";

        [NonSerialized] Dictionary<int, object> m_Props;
        [NonSerialized] Shader m_Shader;

        public Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            if (source == null) return;
            m_Shader = source.m_Shader;
            if (source.m_Props != null) m_Props = new Dictionary<int, object>(source.m_Props);
            name = source.name;
        }

        Dictionary<int, object> Props => m_Props ?? (m_Props = new Dictionary<int, object>());

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// True only for properties that have been set on this material or copied into it. In Unity
        /// the answer comes from the properties the shader declares, whether they were set or not.
        /// </summary>
        public bool HasProperty(string name) => Props.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => Props.ContainsKey(nameID);

        T Get<T>(int id, T fallback)
        {
            object v;
            return Props.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public void SetFloat(string name, float value) => Props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => Props[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => Props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => Props[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID)
        {
            object v;
            if (!Props.TryGetValue(nameID, out v)) return new Color(0f, 0f, 0f, 0f);
            if (v is Color c) return c;
            if (v is Vector4 w) return w;
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value) => Props[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => Props[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID)
        {
            object v;
            if (!Props.TryGetValue(nameID, out v)) return Vector4.zero;
            if (v is Vector4 w) return w;
            if (v is Color c) return c;
            return Vector4.zero;
        }

        public void SetTexture(string name, Texture value) => Props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Props[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

        /// <summary>The "_Color" property; white until set.</summary>
        public Color color
        {
            // An unset "_Color" gives white here whatever the shader is. In Unity the value comes
            // from the material's shader, which declares the property and its default.
            get { return HasProperty(ColorProperty) ? GetColor(ColorProperty) : Color.white; }
            set { SetColor(ColorProperty, value); }
        }

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get { return GetTexture(MainTexProperty); }
            set { SetTexture(MainTexProperty, value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.Props) Props[kv.Key] = kv.Value;
        }
    }
}
