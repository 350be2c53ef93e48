// Stand-in for Unity's textures: Texture2D keeps its pixels (bottom row first, as in Unity);
// LoadImage, EncodeToJPG and EncodeToPNG hand on to SkiaSharp.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public float mipMapBias { get; set; }

        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Log(Math.Max(1, Math.Max(width, height)), 2) : 1;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        public int mipmapCount { get; }

        public int requestedMipmapLevel { get; set; }

        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            using (var bitmap = data == null ? null : SKBitmap.Decode(data))
            {
                if (bitmap == null)
                {
                    return false;
                }

                width = bitmap.Width;
                height = bitmap.Height;
                _pixels = new Color[width * height];
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var c = bitmap.GetPixel(x, height - 1 - y);
                        _pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                    }
                }

                return true;
            }
        }

        public byte[] EncodeToJPG()
        {
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            return Encode(SKEncodedImageFormat.Jpeg, quality);
        }

        public byte[] EncodeToPNG()
        {
            return Encode(SKEncodedImageFormat.Png, 100);
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        /// <summary>
        /// Clamps coordinates whatever wrapMode is; Unity wraps them when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return _pixels[y * width + x];
        }

        /// <summary>
        /// Takes the nearest pixel with no blending; Unity interpolates between the pixels around
        /// (u, v).
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)(u * width), (int)(v * height));
        }

        /// <summary>
        /// Copies as many colors as fit and keeps the rest; Unity rejects an array whose length is
        /// not width times height.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        public void LoadRawTextureData(byte[] data)
        {
            var size = format == TextureFormat.RGB24 ? 3 : 4;
            for (var i = 0; i < _pixels.Length && (i + 1) * size <= data.Length; i++)
            {
                var p = i * size;
                _pixels[i] = format switch
                {
                    TextureFormat.ARGB32 => new Color32(data[p + 1], data[p + 2], data[p + 3], data[p]),
                    TextureFormat.RGB24 => new Color32(data[p], data[p + 1], data[p + 2], 255),
                    _ => new Color32(data[p], data[p + 1], data[p + 2], data[p + 3]),
                };
            }
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
            return true;
        }

        /// <summary>
        /// Copies nothing; Unity reads the pixels from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public void Compress(bool highQuality)
        {
        }

        private byte[] Encode(SKEncodedImageFormat imageFormat, int quality)
        {
            using (var bitmap = new SKBitmap(Math.Max(1, width), Math.Max(1, height), SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        Color32 c = _pixels[y * width + x];
                        bitmap.SetPixel(x, height - 1 - y, new SKColor(c.r, c.g, c.b, c.a));
                    }
                }

                using (var data = bitmap.Encode(imageFormat, quality))
                {
                    return data.ToArray();
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height, 0);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void Release()
        {
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Leaves dest unchanged; Unity renders source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// pixelsPerUnit is ignored here; Unity uses it to size the sprite in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }
}
