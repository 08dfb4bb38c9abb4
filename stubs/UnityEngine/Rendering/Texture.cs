// Stand-in for the Unity engine's textures (Texture, Texture2D, RenderTexture) and Sprite: sizes, formats and a pixel buffer as set. Nothing draws, so a render texture holds only what was cleared into it.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }

    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];
        internal int w, h;

        public int width => w;
        public int height => h;
        public virtual int mipmapCount => 1;

        internal virtual int BytesPerPixel => 4;
        // Memory the texture's pixels take, as Profiler reports it.
        internal long ByteSize => (long)w * h * BytesPerPixel * (mipmapCount > 1 ? 4 : 3) / 3;

        internal void Allocate(int width, int height)
        {
            w = width; h = height;
            pixels = new Color[Math.Max(0, w * h)];
        }
    }

    public class Texture2D : Texture
    {
        readonly bool mipChain;

        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            name = "";
            format = textureFormat;
            this.mipChain = mipChain;
            Allocate(width, height);
        }

        public override int mipmapCount
        {
            get
            {
                if (!mipChain) return 1;
                int n = 1, s = Math.Max(w, h);
                while (s > 1) { s >>= 1; n++; }
                return n;
            }
        }

        internal override int BytesPerPixel => format switch
        {
            TextureFormat.Alpha8 => 1,
            TextureFormat.RGB24 => 3,
            TextureFormat.ARGB4444 or TextureFormat.RGBA4444 or TextureFormat.RGB565 or TextureFormat.R16 => 2,
            TextureFormat.RGBAHalf => 8,
            TextureFormat.RGBAFloat => 16,
            TextureFormat.DXT1 or TextureFormat.DXT5 => 1,
            _ => 4
        };

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        // Copies the given rectangle of RenderTexture.active into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            // With no active render texture this stub copies nothing, where Unity reads from the
            // screen instead.
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= src.w || sy >= src.h || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = src.pixels[sy * src.w + sx];
                }
        }

        // Pixels are kept as set; there is no GPU copy to upload.
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        readonly int depth;
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            name = "";
            this.depth = depth;
            this.format = format;
            Allocate(width, height);
        }

        internal override int BytesPerPixel => format switch
        {
            RenderTextureFormat.ARGBHalf or RenderTextureFormat.DefaultHDR => 8,
            RenderTextureFormat.ARGBFloat => 16,
            RenderTextureFormat.RGB565 or RenderTextureFormat.ARGB4444 or RenderTextureFormat.ARGB1555 or RenderTextureFormat.RHalf => 2,
            RenderTextureFormat.R8 => 1,
            _ => 4
        } + depth / 8;

        // Release frees the pixel buffer; Create makes a fresh (cleared) one.
        public bool Create() { if (pixels.Length != w * h) pixels = new Color[w * h]; return true; }
        public void Release() => pixels = new Color[0];

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => active = null;
    }

    /// <summary>
    /// Unity's Sprite carries a texture, rect and pivot; this stub carries none of them.
    /// </summary>
    public sealed class Sprite : Object
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        /// <summary>
        /// Only the tint is kept: this stub has no sprite property, unlike Unity's SpriteRenderer.
        /// </summary>
        public Color color { get; set; } = Color.white;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; name = ""; }
        public string text { get; }
    }
}
