// Stand-in for UnityEngine's rendering types (renderers, materials, meshes, textures, GL, gizmos, particles, canvases): data holders, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's bounds enclose the rendered geometry in world space; here the box always has zero
    /// size at the transform's position.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] materialSlots;
        private bool materialsInstanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Material sharedMaterial
        {
            get { return Slots()[0]; }
            set
            {
                Slots()[0] = value;
                materialsInstanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Slots().Clone(); }
            set
            {
                materialSlots = (Material[])value.Clone();
                materialsInstanced = false;
            }
        }

        public Material material
        {
            get { return InstancedSlots()[0]; }
            set
            {
                Slots()[0] = value;
                materialsInstanced = true;
            }
        }

        public Material[] materials
        {
            get { return (Material[])InstancedSlots().Clone(); }
            set
            {
                materialSlots = (Material[])value.Clone();
                materialsInstanced = true;
            }
        }

        /// <summary>
        /// The block is ignored, so its values never reach this renderer; Unity overrides the
        /// renderer's material values with them.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }

        private Material[] Slots()
        {
            // With no materials set, a new Material is created and kept in slot 0, where Unity's
            // renderer gives null.
            if (materialSlots == null || materialSlots.Length == 0)
            {
                materialSlots = new Material[] { new Material() };
            }
            return materialSlots;
        }

        private Material[] InstancedSlots()
        {
            Material[] slots = Slots();
            if (!materialsInstanced)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    slots[i] = slots[i] != null ? new Material(slots[i]) : new Material();
                }
                materialsInstanced = true;
            }
            return slots;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        public void SetPosition(int index, Vector3 position)
        {
        }

        public void SetVertexCount(int count)
        {
        }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        internal Material()
        {
            colors[ColorId] = Color.white;
            renderQueue = 2000;
        }

        public Material(Shader shader) : this()
        {
        }

        public Material(Material source) : this()
        {
            if (source == null)
            {
                return;
            }
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<int, float> pair in source.floats)
            {
                floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Color> pair in source.colors)
            {
                colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<int, Vector4> pair in source.vectors)
            {
                vectors[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get { return GetColor(ColorId); }
            set { SetColor(ColorId, value); }
        }

        public int renderQueue { get; set; }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            float value;
            return floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public Color GetColor(int nameID)
        {
            Color value;
            return colors.TryGetValue(nameID, out value) ? value : default(Color);
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[Shader.PropertyToID(name)] = value;
        }

        public void SetColorArray(int nameID, Color[] values)
        {
        }

        public void SetVectorArray(int nameID, Vector4[] values)
        {
        }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    /// <summary>
    /// Values set on this block are dropped; Unity's block keeps them.
    /// </summary>
    public class MaterialPropertyBlock
    {
        public void SetFloat(int nameID, float value)
        {
        }

        public void SetColor(int nameID, Color value)
        {
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id))
            {
                // Ids are counted from 1 in the order names are first asked for, so they agree
                // with Unity's only in staying the same for a name while the process runs.
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
        }

        public static Shader Find(string name)
        {
            // Any name gives a new Shader; Unity's Shader.Find gives null for a shader it can't
            // find.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public enum MeshTopology
    {
        Triangles
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public Mesh()
        {
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Color(Color c)
        {
        }

        public static void InvalidateState()
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly int height;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public Color32[] GetPixels32()
        {
            // Always a zeroed array of width*height pixels, since ReadPixels stores nothing here;
            // Unity returns the texture's real pixels.
            return new Color32[width * height];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
        }

        public bool Create()
        {
            return true;
        }
    }

    public class Sprite : Object
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public float duration { get; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Play(bool withChildren)
        {
            // Child systems are never played here; Unity also plays them when withChildren is
            // true.
            Play();
        }

        public void Pause()
        {
            if (isPlaying)
            {
                isPlaying = false;
                isPaused = true;
            }
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
        }

        public void Stop(bool withChildren)
        {
            Stop();
        }

        public void Clear()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
