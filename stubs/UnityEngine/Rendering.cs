// Stand-in for Unity's rendering types. There is no renderer: textures keep pixels, materials keep
// properties, renderers, lights and line renderers keep state, Gizmos record their calls, and
// Shader.Find looks for `Shader "Name"` in *.shader files under the data path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public class Volume : MonoBehaviour { }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum LightType { Spot, Directional, Point, Area }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        internal Color[] pixels = Array.Empty<Color>();
        internal void Allocate(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.format = format; Allocate(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

        public Color GetPixel(int x, int y) =>
            pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Reads from RenderTexture.active, as the GPU read-back does.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            if (src == null) throw new InvalidOperationException("ReadPixels needs RenderTexture.active");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < 0 || sy < 0 || sx >= src.width || sy >= src.height) continue;
                    SetPixel(destX + x, destY + y, src.pixels[sy * src.width + sx]);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth;
        public RenderTextureFormat format;
        public RenderTexture(int width, int height, int depth) { this.depth = depth; Allocate(width, height); }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public static RenderTexture GetTemporary(int width, int height, int depth = 0) => new RenderTexture(width, height, depth);
        public static void ReleaseTemporary(RenderTexture rt) { }
        // The stand-in's way to fill what a camera would have drawn (used by tests as the renderer).
        public void Fill(Color c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }

    public static class Graphics
    {
        // Copies pixels (nearest sample when sizes differ) into dest, or into nothing when dest is null.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = source.width == dest.width ? x : x * source.width / Math.Max(1, dest.width);
                    int sy = source.height == dest.height ? y : y * source.height / Math.Max(1, dest.height);
                    dest.pixels[y * dest.width + x] = source.pixels.Length > 0 ? source.pixels[sy * source.width + sx] : default;
                }
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            var dir = StandIn.Host.DataPath;
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.EnumerateFiles(dir, "*.shader", SearchOption.AllDirectories))
            {
                var m = Regex.Match(File.ReadAllText(file), "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
                if (m.Success && m.Groups[1].Value == name) return new Shader { name = name, isSupported = true };
            }
            return null;
        }
        // Only shaders found in a *.shader file exist here, and each of those counts as supported.
        public bool isSupported { get; private set; }
    }

    public class Material : Object
    {
        public Shader shader;
        internal readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get<float>(n);
        public void SetInt(string n, int v) => props[n] = (float)v;
        public int GetInt(string n) => (int)Get<float>(n);
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get<Color>(n);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n);
        public void EnableKeyword(string k) => props["keyword:" + k] = true;
        public void DisableKeyword(string k) => props.Remove("keyword:" + k);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = Array.Empty<Vector3>();
        public int[] triangles = Array.Empty<int>();
        public Bounds bounds;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial;
        public Material[] sharedMaterials { get => sharedMaterial != null ? new[] { sharedMaterial } : Array.Empty<Material>(); set => sharedMaterial = value?.FirstOrDefault(); }
        public Material material
        {
            get { if (sharedMaterial != null && !instanced) { sharedMaterial = new Material(sharedMaterial); instanced = true; } return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        bool instanced;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        // Plain bounds: a unit box around the transform, scaled.
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
        public Transform rootBone;
        public Mesh sharedMesh;
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] ps) { positionCount = ps.Length; Array.Copy(ps, points, ps.Length); }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightType type = LightType.Directional;
        public int cullingMask = -1;
    }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Light sun { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        internal static void Reset() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); sun = null; ambientIntensity = 1f; }
    }

    // Records what is drawn, so a scene's gizmos can be checked.
    public static class Gizmos
    {
        public static readonly List<string> calls = new List<string>();
        public static Color color { get; set; } = Color.white;
        internal static void Reset() { calls.Clear(); color = Color.white; }
        public static void DrawLine(Vector3 a, Vector3 b) => calls.Add($"Line {a} {b}");
        public static void DrawRay(Vector3 from, Vector3 dir) => calls.Add($"Ray {from} {dir}");
        public static void DrawWireSphere(Vector3 c, float r) => calls.Add($"WireSphere {c} {r}");
        public static void DrawSphere(Vector3 c, float r) => calls.Add($"Sphere {c} {r}");
        public static void DrawWireCube(Vector3 c, Vector3 s) => calls.Add($"WireCube {c} {s}");
        public static void DrawCube(Vector3 c, Vector3 s) => calls.Add($"Cube {c} {s}");
        public static void DrawMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) => calls.Add($"Mesh {m?.name} {p}");
        public static void DrawWireMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) => calls.Add($"WireMesh {m?.name} {p}");
    }
}
