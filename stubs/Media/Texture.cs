// Stand-in for Unity's textures: Texture, Texture2D with real RGBA pixels, RenderTexture, Graphics.Blit, ImageConversion.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    /// <summary>A picture of width x height pixels, stored row by row from the bottom row up, as Unity addresses them.</summary>
    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] pixels = new Color32[0];

        public virtual int width => w;
        public virtual int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Resize(int width, int height)
        {
            w = Math.Max(0, width); h = Math.Max(0, height);
            pixels = new Color32[w * h];
        }

        /// <summary>The pixel at integer coordinates, out-of-range ones resolved by the wrap mode.</summary>
        internal Color32 At(int x, int y)
        {
            if (w == 0 || h == 0) return default;
            x = Wrap(x, w); y = Wrap(y, h);
            return pixels[y * w + x];
        }

        int Wrap(int v, int n) => wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, n - 1) : ((v % n) + n) % n;

        /// <summary>Samples at normalised (u, v): nearest pixel for Point filtering, else bilinear.</summary>
        internal Color Sample(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            if (filterMode == FilterMode.Point) return At(Mathf.FloorToInt(u * w), Mathf.FloorToInt(v * h));
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.LerpUnclamped(At(x0, y0), At(x0 + 1, y0), tx);
            Color b = Color.LerpUnclamped(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(a, b, ty);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>Pixels are always RGBA32 here; mip levels and colour space do not apply.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) => Resize(width, height);

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        public Color[] GetPixels()
        {
            var result = new Color[pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = pixels[i];
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            CheckCount(colors?.Length ?? 0, pixels.Length);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckCount(colors?.Length ?? 0, pixels.Length);
            Array.Copy(colors, pixels, pixels.Length);
        }

        static void CheckCount(int given, int needed)
        {
            if (given < needed) throw new ArgumentException($"SetPixels called with invalid number of pixels in the array ({given}, needs {needed})");
        }

        /// <summary>Pixels are live here, so there is nothing to upload.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies a rectangle of the active RenderTexture (origin bottom-left) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int sw = Mathf.RoundToInt(source.width), sh = Mathf.RoundToInt(source.height);
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int dx = destX + i, dy = destY + j, x = sx + i, y = sy + j;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    // Without an active target Unity reads the screen; there is no framebuffer here, so it reads clear.
                    bool inside = from != null && x >= 0 && y >= 0 && x < from.w && y < from.h;
                    pixels[dy * w + dx] = inside ? from.pixels[y * from.w + x] : default;
                }
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPG into the texture, resizing it; Unity's rows run bottom-up, the file's top-down.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null || data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Data == null) return false;
            tex.Resize(image.Width, image.Height);
            byte[] d = image.Data;
            for (int y = 0; y < image.Height; y++)
            {
                int row = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int k = row + x * 4;
                    tex.pixels[y * image.Width + x] = new Color32(d[k], d[k + 1], d[k + 2], d[k + 3]);
                }
            }
            return true;
        }
    }

    /// <summary>A render target: it holds pixels that Graphics.Blit writes and Texture2D.ReadPixels reads.</summary>
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        static RenderTexture current;

        readonly RenderTextureFormat format;
        readonly int depth;

        RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.format = format;
            this.depth = depth;
            Resize(width, height);
        }

        /// <summary>The target that ReadPixels reads from; null means the screen.</summary>
        public static RenderTexture active { get => current; set => current = value; }

        /// <summary>A target from the pool when one of that size and format is free, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture rt = pool.Find(p => p.IsAlive && p.w == width && p.h == height && p.format == format && p.depth == depthBuffer);
            if (rt != null) { pool.Remove(rt); Array.Clear(rt.pixels, 0, rt.pixels.Length); return rt; }
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || pool.Contains(temp)) return;
            pool.Add(temp);
        }

        internal static void ResetAll() { pool.Clear(); current = null; }
    }

    public static class Graphics
    {
        /// <summary>Draws the source over the whole target, scaled by its filter mode, and makes the target active (as Unity does).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (dest == null || source == null || source.w == 0 || source.h == 0) return;
            if (source.w == dest.w && source.h == dest.h) { Array.Copy(source.pixels, dest.pixels, dest.pixels.Length); return; }
            for (int y = 0; y < dest.h; y++)
                for (int x = 0; x < dest.w; x++)
                    dest.pixels[y * dest.w + x] = source.Sample((x + 0.5f) / dest.w, (y + 0.5f) / dest.h);
        }
    }
}
