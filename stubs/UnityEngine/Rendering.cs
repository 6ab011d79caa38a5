// Stand-in for the Unity engine (not Unity's code): meshes, materials, textures, renderers and
// cameras as data. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum LightProbeUsage { Off }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Mesh : Object
    {
        Vector3[] Vertices = new Vector3[0];
        Vector2[] Uv = new Vector2[0];
        int[] Triangles = new int[0];
        Vector3[] Normals = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])Vertices.Clone(); set => Vertices = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])Uv.Clone(); set => Uv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])Triangles.Clone(); set => Triangles = (int[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])Normals.Clone(); set => Normals = (Vector3[])value.Clone(); }
        public int vertexCount => Vertices.Length;

        /// <summary>Each vertex gets the normalised sum of its triangles' normals, from their
        /// winding: clockwise in the xy plane faces -z.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[Vertices.Length];
            for (int i = 0; i + 2 < Triangles.Length; i += 3)
            {
                Vector3 a = Vertices[Triangles[i]], b = Vertices[Triangles[i + 1]], c = Vertices[Triangles[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a).normalized;
                n[Triangles[i]] += face; n[Triangles[i + 1]] += face; n[Triangles[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            Normals = n;
        }

        /// <summary>Bounds are only used for drawing, which the stand-in does not do.</summary>
        public void RecalculateBounds() { }

        internal override Object CopyAsset()
        {
            var copy = (Mesh)base.CopyAsset();
            copy.Vertices = vertices; copy.Uv = uv; copy.Triangles = triangles; copy.Normals = normals;
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        Mesh Shared;
        [NonSerialized] Mesh Own;
        /// <summary>This filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get { if (Own == null && Shared != null) Own = Shared = (Mesh)Shared.CopyAsset(); return Own; }
            set { Own = Shared = value; }
        }
        public Mesh sharedMesh { get => Shared; set { Shared = value; Own = null; } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, a fresh one on each call; Unity returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Dictionary<string, float> Floats = new Dictionary<string, float>();
        Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            Floats = new Dictionary<string, float>(source.Floats);
            Colors = new Dictionary<string, Color>(source.Colors);
            Textures = new Dictionary<string, Texture>(source.Textures);
            name = source.name;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetFloat(string name, float value) => Floats[name] = value;
        public float GetFloat(string name) => Floats.TryGetValue(name, out var v) ? v : 0;
        public void SetColor(string name, Color value) => Colors[name] = value;
        public Color GetColor(string name) => Colors.TryGetValue(name, out var v) ? v : Color.white;
        public void SetTexture(string name, Texture value) => Textures[name] = value;
        public Texture GetTexture(string name) => Textures.TryGetValue(name, out var v) ? v : null;

        internal override Object CopyAsset() => new Material(this);
    }

    public enum TextureFormat { RGB24, RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { Default }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] Pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// Format and mipChain are ignored, so every texture holds plain colours with no mipmaps;
        /// Unity allocates the texture by its format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            Pixels = new Color[width * height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            return y * width + x;
        }
        public void SetPixel(int x, int y, Color color) => Pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];
        /// <summary>
        /// Empty here because nothing is drawn; in Unity, Apply uploads the pixels changed by
        /// SetPixel to the GPU, and they are not drawn until it is called.
        /// </summary>
        public void Apply() { }

        internal override Object CopyAsset() { var copy = (Texture2D)base.CopyAsset(); copy.Pixels = (Color[])Pixels.Clone(); return copy; }
    }

    public class RenderTexture : Texture
    {
        internal static readonly RenderTexture Screen = new RenderTexture(1, 1, 0, RenderTextureFormat.Default);
        /// <summary>
        /// Depth and format are ignored and no GPU surface is made, unlike Unity.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }

    public static class Graphics
    {
        /// <summary>Copies nothing: no image is drawn.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector2[] vertices { get; private set; }
        public Vector2[] uv { get; private set; }

        /// <summary>A quad over rect, in units of pixelsPerUnit, around the pivot (0..1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            float x0 = -pivot.x * rect.width / pixelsPerUnit, y0 = -pivot.y * rect.height / pixelsPerUnit;
            float x1 = x0 + rect.width / pixelsPerUnit, y1 = y0 + rect.height / pixelsPerUnit;
            float u0 = rect.x / texture.width, v0 = rect.y / texture.height;
            float u1 = (rect.x + rect.width) / texture.width, v1 = (rect.y + rect.height) / texture.height;
            return new Sprite
            {
                texture = texture,
                name = texture.name,
                vertices = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) },
                uv = new[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) },
            };
        }
    }

    public class Renderer : Component
    {
        Material Mat;
        [NonSerialized] bool OwnsMaterial;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }

        /// <summary>This renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source material's name, while Unity adds " (Instance)" to the
                // name of such a copy.
                if (!OwnsMaterial) { Mat = Mat == null ? new Material((Shader)null) : new Material(Mat); OwnsMaterial = true; }
                return Mat;
            }
            set { Mat = value; OwnsMaterial = false; }
        }
        public Material sharedMaterial { get => Mat; set { Mat = value; OwnsMaterial = false; } }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public float time = 5; }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] Positions = new Vector3[0];
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public int positionCount
        {
            get => Positions.Length;
            set { var p = Positions; Array.Resize(ref p, Math.Max(0, value)); Positions = p; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < Positions.Length) Positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds");
        }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < Positions.Length; i++) Positions[i] = positions[i];
        }
    }

    public class TextMesh : Component { public string text { get; set; } = ""; }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless engine code sets it; Unity reports the size of the actual
        /// window or screen.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public class Camera : Behaviour
    {
        float Aspect = -1;
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public Color backgroundColor { get; set; }
        public float aspect { get => Aspect > 0 ? Aspect : Screen.width / (float)Screen.height; set => Aspect = value; }

        /// <summary>The first enabled camera of an active object.</summary>
        public static Camera main { get { foreach (var c in Runtime.Cameras.Values) return c; return null; } }

        /// <summary>Orthographic: screen pixels to world units around the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Always uses the orthographic mapping, even when orthographic is false; Unity
            // projects through the perspective frustum in that case.
            var offset = new Vector3((position.x / Screen.width * 2 - 1) * orthographicSize * aspect,
                (position.y / Screen.height * 2 - 1) * orthographicSize, position.z);
            return transform.position + transform.rotation * offset;
        }
    }
}
