// Stand-in for UnityEngine's rendering types (Shader, Material, Renderer, SpriteRenderer,
// MeshRenderer, SkinnedMeshRenderer, MeshFilter, Gizmos): nothing is drawn; materials keep the
// values set on them, and a renderer's `material` is its own copy of the shared one, as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        /// <summary>Any shader name is found: the same Shader object for the same name.</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
        public static float GetGlobalFloat(string name) { return globalFloats.TryGetValue(name, out float v) ? v : 0f; }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        internal Renderer owner;   // the renderer this copy was made for by `material`
        public Shader shader;

        /// <summary>A blank material of the shader; `_Color` starts white, as the shaders' default.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            colors["_Color"] = Color.white;
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }
        Material() : this((Shader)null) { }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color v) ? v : new Color(0, 0, 0, 0); }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture v) ? v : null; }
    }

    public class Renderer : Component
    {
        bool isEnabled = true;
        Material[] shared = new Material[0];
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>This renderer's own copy of its shared material, made on first access (a blank one when it has
        /// none). As in Unity, a material assigned here is shared: the next read makes this renderer's copy of it.</summary>
        public Material material
        {
            get { return Own(0); }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get
            {
                if (shared.Length == 0) Own(0);
                for (int i = 0; i < shared.Length; i++) Own(i);
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Own(int index)
        {
            if (shared.Length <= index) System.Array.Resize(ref shared, index + 1);
            Material m = shared[index];
            if (m != null && m.owner == this) return m;
            m = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Default-Material")) { name = "Default-Material (Instance)" };
            m.owner = this;
            return shared[index] = m;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) { blendShapeWeights[index] = value; }
        public float GetBlendShapeWeight(int index) { return blendShapeWeights.TryGetValue(index, out float v) ? v : 0f; }
    }

    public class MeshFilter : Component
    {
        Mesh meshShared;
        int ownedBy;   // instance id of the filter whose own copy meshShared is (an id, so a clone makes its own)

        public Mesh sharedMesh { get { return meshShared; } set { meshShared = value; ownedBy = 0; } }

        /// <summary>This filter's own copy of the shared mesh, made on first access (a new empty one when it has none).</summary>
        public Mesh mesh
        {
            get
            {
                if (meshShared != null && ownedBy == GetInstanceID()) return meshShared;
                Mesh copy = meshShared != null ? Instantiate(meshShared) : new Mesh();
                copy.name = (meshShared != null ? meshShared.name : "") + " Instance";
                ownedBy = GetInstanceID();
                return meshShared = copy;
            }
            set { meshShared = value; ownedBy = GetInstanceID(); }
        }
    }

    /// <summary>Editor drawing aids: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
