// Stand-in for Unity's rendering types. There is no renderer: textures keep pixels, materials keep
// properties, renderers, lights and line renderers keep state, Gizmos record their calls, and
// Shader.Find looks for `Shader "Name"` in *.shader files under the data path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        internal Color[] pixels;
        internal Texture(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge here, whatever wrapMode
        /// holds; Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// format and mipChain are ignored, and pixels are kept as plain Colors with no mip levels,
        /// while Unity stores the texture in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Empty, because SetPixel writes straight into the pixels and there is nothing to upload;
        /// in Unity, changes reach the GPU copy only on Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Reads from RenderTexture.active, as the GPU read-back does.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture this throws on the null source, while Unity reads from
            // the screen instead.
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, src.GetPixel((int)source.x + x, (int)source.y + y));
        }
    }

    // What a camera would draw into is filled by the test with SetPixel, as the renderer would.
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
    }

    public static class Graphics
    {
        // Copies pixels (nearest sample when the sizes differ).
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.GetPixel(x * source.width / dest.width, y * source.height / dest.height);
        }
    }

    public class Shader : Object
    {
        // Only shaders found in a *.shader file exist here, and each of those counts as supported.
        public bool isSupported { get; private set; }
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
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get<float>(n);
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetTexture(string n, Texture v) => props[n] = v;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = Array.Empty<Vector3>();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public int cullingMask = -1;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Light sun { get; set; }
        internal static void Reset() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); sun = null; }
    }

    // Records what is drawn, so a scene's gizmos can be checked.
    public static class Gizmos
    {
        public static readonly List<string> calls = new List<string>();
        public static Color color { get; set; }
        internal static void Reset() { calls.Clear(); color = Color.white; }
        public static void DrawLine(Vector3 a, Vector3 b) => calls.Add($"Line {a} {b}");
        public static void DrawWireSphere(Vector3 c, float r) => calls.Add($"WireSphere {c} {r}");
        public static void DrawMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) => calls.Add($"Mesh {m.name} {p} {r.eulerAngles} {s} {color}");
        public static void DrawWireMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) => calls.Add($"WireMesh {m.name} {p} {r.eulerAngles} {s} {color}");
    }
}
