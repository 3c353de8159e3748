// Stand-in for UnityEngine rendering (Renderer and its kinds, Material, Shader, Texture, Sprite, TextAsset, Light):
// nothing is drawn; renderers hold their materials and materials hold their properties.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object { }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public byte[] bytes { get { return m_Bytes; } }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) throw new ArgumentNullException("source");
            name = source.name;
            m_Shader = source.m_Shader;
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        /// <summary>
        /// Only read here, while Unity's Material also lets color and mainTexture be set.
        /// </summary>
        public Color color { get { return Get("_Color", default(Color)); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        T Get<T>(string name, T fallback)
        {
            object v;
            return m_Values.TryGetValue(name, out v) && v is T ? (T)v : fallback;
        }

        /// <summary>
        /// True only for names that have been set on this material; Unity's HasProperty instead
        /// asks whether the material's shader declares the property, set or not.
        /// </summary>
        public bool HasProperty(string name) { return m_Values.ContainsKey(name) || m_Offsets.ContainsKey(name) || m_Scales.ContainsKey(name); }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero;
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        readonly HashSet<Material> m_Instances = new HashSet<Material>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Reading material(s) gives this renderer its own copies of its shared materials, as Unity does.
        public Material material { get { return m_Materials.Length > 0 ? Instance(0) : null; } }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
        }

        Material Instance(int index)
        {
            Material shared = m_Materials[index];
            if (shared == null || m_Instances.Contains(shared)) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_Instances.Add(copy);
            return m_Materials[index] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                value = Math.Max(0, value);
                while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }
    }

    public class Light : Behaviour
    {
        float m_Intensity = 1f;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    }
}
