// Stand-in for the Unity engine: rendering data only (shaders, materials, renderers, meshes,
// line and trail renderers, particle systems, textures). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A shader by name with the properties it declares and their defaults.
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        [NonSerialized] internal Dictionary<string, Color> ColorDefaults = new Dictionary<string, Color>();
        [NonSerialized] internal HashSet<string> TextureNames = new HashSet<string>();

        private Shader()
        {
        }

        // The same Shader object for a name each time; null for a shader the stand-in does not know.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader found;
            if (s_Found.TryGetValue(name, out found) && found != null) return found;
            found = Build(name);
            if (found != null) s_Found[name] = found;
            return found;
        }

        /// <summary>
        /// Only "Standard" and "Sprites/Default" are built here, each with just a few colour and
        /// texture properties, whereas Unity's Shader.Find can return any shader available to the
        /// build.
        /// </summary>
        private static Shader Build(string name)
        {
            Color white = new Color(1f, 1f, 1f, 1f);
            Shader s;
            switch (name)
            {
                case "Standard":
                    s = new Shader();
                    s.ColorDefaults["_Color"] = white;
                    s.TextureNames.Add("_MainTex");
                    s.ColorDefaults["_EmissionColor"] = new Color(0f, 0f, 0f, 1f);
                    s.TextureNames.Add("_EmissionMap");
                    break;
                case "Sprites/Default":
                    s = new Shader();
                    s.ColorDefaults["_Color"] = white;
                    s.TextureNames.Add("_MainTex");
                    break;
                default:
                    return null;
            }
            s.name = name;
            return s;
        }

        internal bool Declares(string property)
        {
            return property != null && (ColorDefaults.ContainsKey(property) || TextureNames.Contains(property));
        }
    }

    // Property values by name; HasProperty answers from the shader.
    public class Material : Object
    {
        private Shader m_Shader;
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException("shader");
            this.shader = shader;
        }

        // A copy of the source's shader, name and every property value and keyword.
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            name = source.name;
            m_Shader = source.m_Shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        // Values already held are kept; the new shader's other properties get its defaults.
        public Shader shader
        {
            get { return m_Shader; }
            set
            {
                m_Shader = value;
                if (value == null) return;
                foreach (KeyValuePair<string, Color> c in value.ColorDefaults)
                {
                    if (!m_Colors.ContainsKey(c.Key)) m_Colors[c.Key] = c.Value;
                }
                foreach (string t in value.TextureNames)
                {
                    if (!m_Textures.ContainsKey(t)) m_Textures[t] = null;
                }
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name)
        {
            return m_Shader != null && m_Shader.Declares(name);
        }

        public Color GetColor(string name)
        {
            Color c;
            return name != null && m_Colors.TryGetValue(name, out c) ? c : default(Color);
        }

        public void SetColor(string name, Color value)
        {
            if (name != null) m_Colors[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture t;
            return name != null && m_Textures.TryGetValue(name, out t) ? t : null;
        }

        public void SetTexture(string name, Texture value)
        {
            if (name != null) m_Textures[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            if (keyword != null) m_Keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keyword != null && m_Keywords.Contains(keyword);
        }

        internal override Object CloneSelf()
        {
            return new Material(this);
        }
    }

    // Per-renderer overrides of material values.
    public sealed class MaterialPropertyBlock
    {
        /// <summary>
        /// This stub's block holds only colours; Unity's MaterialPropertyBlock also takes floats,
        /// vectors, matrices and textures.
        /// </summary>
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public void Clear()
        {
            m_Colors.Clear();
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : default(Color);
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            if (other == null) return;
            foreach (KeyValuePair<string, Color> c in other.m_Colors) m_Colors[c.Key] = c.Value;
        }
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }
    }

    // Geometry is not kept; a mesh is its name and bounds.
    public sealed class Mesh : Object
    {
        public Mesh()
        {
        }

        public Bounds bounds { get; set; }

        internal override Object CloneSelf()
        {
            Mesh m = new Mesh();
            m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // ---------------------------------------------------------------- renderers

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        // Materials this renderer made for itself through .material; clones make their own.
        [NonSerialized] private List<Material> m_Own = new List<Material>();
        [NonSerialized] private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;

        // The first material slot.
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        // A copy of the slots; setting copies the array in.
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The first read makes this renderer's own copy ("<name> (Instance)") and returns it after.
        public Material material
        {
            // Unity's Renderer.material can also be assigned, and Unity has a materials array that
            // copies every slot; this stub gives only a getter, and only for the first slot.
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                return OwnAt(0);
            }
        }

        private Material OwnAt(int i)
        {
            Material m = m_Materials[i];
            if (m_Own.Contains(m)) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            m_Own.Add(copy);
            m_Materials[i] = copy;
            return copy;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_Block = null;
                return;
            }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            dest.CopyFrom(m_Block);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        /// <summary>
        /// Unity's SpriteRenderer also holds the sprite to draw and flip settings; this stub keeps
        /// only the tint colour.
        /// </summary>
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    // The points follow positionCount (new ones are zero, extra ones dropped).
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        /// <summary>
        /// Unity's LineRenderer also offers SetPositions and GetPositions for whole arrays; this
        /// stub has only the single-point calls.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool autodestruct { get; set; }
    }

    /// <summary>
    /// Unity's ParticleSystemScalingMode also has Shape; this stub's enum has only Hierarchy and
    /// Local.
    /// </summary>
    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
    }

    // No particles; the system holds its settings. main is a view that writes through.
    public sealed class ParticleSystem : Component
    {
        private ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            /// <summary>
            /// This stub's MainModule has only scalingMode; Unity's also exposes duration, looping,
            /// start speed, start size, start colour, simulation space and many other settings.
            /// </summary>
            public ParticleSystemScalingMode scalingMode
            {
                get { return m_System.m_ScalingMode; }
                set { m_System.m_ScalingMode = value; }
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
