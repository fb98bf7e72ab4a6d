// Stand-in for Unity's rendering types (UnityEngine.dll) as plain data, written from what the
// plug-in calls: renderers, meshes, materials, shaders, textures, PNG loading and the UI's RawImage.
// Nothing is drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
        public Material material { get; set; }
        public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
}

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Cube = 3 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public int lightmapIndex { get; set; } = -1;
        public int realtimeLightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat { get; set; }
        /// <summary>
        /// This returns the stored array itself, so writing into it changes the mesh, while Unity's
        /// getter returns a copy.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public Bounds bounds { get; private set; }

        public void RecalculateBounds() => bounds = vertices.Length == 0 ? default : Bounds.Enclosing(vertices);
    }

    public sealed class Shader : Object
    {
        // The built-in pipeline's Standard shader is the only one this stand-in has.
        private static readonly Shader standard = new() { name = "Standard", properties = new[] { "_Color", "_MainTex", "_EmissionColor" } };
        private string[] properties;

        /// <summary>
        /// Every name but Standard gives null here, while Unity finds any shader included in the
        /// build.
        /// </summary>
        public static Shader Find(string name) => name == standard.name ? standard : null;
        internal bool Has(string property) => properties.Contains(property);
    }

    public sealed class Material : Object
    {
        private readonly Shader shader;
        private readonly Dictionary<string, object> values = new();
        private readonly HashSet<string> keywords = new();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public bool HasProperty(string name) => shader.Has(name);
        /// <summary>
        /// Unlike in Unity, setting _MainTex or _Color here leaves mainTexture and color unchanged.
        /// </summary>
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public int width { get; private protected set; }
        public int height { get; private protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;

        /// <summary>
        /// The format and the mip flag are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
        }

        /// <summary>
        /// Coordinates are not checked here, while Unity clamps or repeats out-of-range ones
        /// according to the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        // There is no GPU to upload the pixels to.
        public void Apply() { }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Takes the size from a PNG's header; the pixels are not decoded. False for bytes that are no PNG.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(PngSignature))
                return false;
            tex.Resize(BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)));
            return true;
        }
    }
}
