// Stands in for UnityEngine's rendering types: Renderer, MeshRenderer, MeshFilter, Canvas, Material,
// Shader, Texture, Texture2D (PNG/JPG decoding through StbImageSharp), TextureFormat, Sprite and
// RenderTextureFormat. Nothing is drawn; every value set is kept so it can be read back.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;

        /// <summary>The first read gives this renderer a material of its own.</summary>
        public Material material
        {
            get { return _material ?? (_material = new Material((Shader)null)); }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class Shader : Object
    {
        /// <summary>Any name finds a shader of that name (there are no shader files to miss).</summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    /// <summary>Keeps every property set on it, by name (texture offsets and scales under "name_ST.offset/scale").</summary>
    public class Material : Object
    {
        private const string MainTex = "_MainTex";
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Default-Material";
        }

        public Shader shader { get; set; }

        /// <summary>Geometry (2000) until set.</summary>
        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture
        {
            get { return GetTexture(MainTex); }
            set { SetTexture(MainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(MainTex); }
            set { SetTextureOffset(MainTex, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(MainTex); }
            set { SetTextureScale(MainTex, value); }
        }

        private T Get<T>(string key, T fallback) => _values.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public void SetTexture(string name, Texture value) => _values[name] = value;

        public Texture GetTexture(string name) => Get<Texture>(name, null);

        public void SetTextureOffset(string name, Vector2 value) => _values[name + "_ST.offset"] = value;

        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);

        public void SetTextureScale(string name, Vector2 value) => _values[name + "_ST.scale"] = value;

        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);

        public void SetFloat(string name, float value) => _values[name] = value;

        public float GetFloat(string name) => Get(name, 0f);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        /// <summary>The stand-in's own: a blank 2x2 placeholder (Resources.Load of an image file).</summary>
        public Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        private void Resize(int w, int h)
        {
            base.width = w;
            _pixels = new Color32[w * h];
        }

        /// <summary>
        /// Decodes a PNG or JPG; size and format become the image's (PNG: ARGB32, JPG: RGB24). An Alpha8
        /// texture stays Alpha8 and takes the image's alpha, or its grey level when it has no alpha.
        /// Rows are stored bottom-up, as Unity does. False for data that is no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            var isPng = data.Length > 3 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            var hasAlpha = img.SourceComp == ColorComponents.GreyAlpha || img.SourceComp == ColorComponents.RedGreenBlueAlpha;
            var alpha8 = format == TextureFormat.Alpha8;
            Resize(img.Width, img.Height);
            for (var y = 0; y < img.Height; y++)
            {
                for (var x = 0; x < img.Width; x++)
                {
                    var s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    var d = img.Data;
                    _pixels[y * img.Width + x] = alpha8
                        ? new Color32(255, 255, 255, hasAlpha ? d[s + 3] : d[s])
                        : new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
                }
            }
            if (!alpha8)
            {
                format = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            }
            return true;
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != _pixels.Length)
            {
                throw new ArgumentException("Array size must be width * height");
            }
            _pixels = (Color32[])colors.Clone();
        }

        /// <summary>Nothing to upload; kept for the callers.</summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        R8 = 16
    }
}
