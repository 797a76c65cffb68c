// Stand-in for the Unity engine's Material and MaterialPropertyBlock: they keep the property values they are
// given, by property id, and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, Color> m_Colors;
        readonly Dictionary<int, float> m_Floats;
        readonly Dictionary<int, Vector4> m_Vectors;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_Colors = new Dictionary<int, Color>();
            m_Floats = new Dictionary<int, float>();
            m_Vectors = new Dictionary<int, Vector4>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            renderQueue = source.renderQueue;
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Vectors = new Dictionary<int, Vector4>(source.m_Vectors);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        // -1: the shader's own queue.
        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// This is true only for properties already set on this material. Unity asks the shader
        /// instead, so a shader property never set still gives true there but false here.
        /// </summary>
        public bool HasProperty(string name)
        {
            int id = Shader.PropertyToID(name);
            return m_Colors.ContainsKey(id) || m_Floats.ContainsKey(id) || m_Vectors.ContainsKey(id);
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public void SetVector(string name, Vector4 value) => m_Vectors[Shader.PropertyToID(name)] = value;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            colors.Clear();
            floats.Clear();
            if (other == null)
                return;
            foreach (var pair in other.colors) colors[pair.Key] = pair.Value;
            foreach (var pair in other.floats) floats[pair.Key] = pair.Value;
        }
    }
}
