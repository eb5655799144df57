// Stand-in for the Unity engine: textures as pixel data, render textures as sizes, and PNG encoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum RenderTextureFormat
    {
        ARGBFloat = 11
    }

    public class Texture : Object
    {
        protected int textureWidth;
        protected int textureHeight;
        private FilterMode textureFilterMode = FilterMode.Bilinear;
        private TextureWrapMode textureWrapMode = TextureWrapMode.Repeat;

        protected Texture()
        {
        }

        public int width
        {
            get { return textureWidth; }
        }

        public int height
        {
            get { return textureHeight; }
        }

        public FilterMode filterMode
        {
            get { return textureFilterMode; }
            set { textureFilterMode = value; }
        }

        public TextureWrapMode wrapMode
        {
            get { return textureWrapMode; }
            set { textureWrapMode = value; }
        }
    }

    /// <summary>
    /// Pixels are kept with 8 bits a channel, row by row from the bottom-left corner, as the
    /// formats used here store them. RGB24 has no alpha channel: it reads back as 1.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private TextureFormat format;
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored and no mip levels are kept, whereas in Unity a true
        /// value gives the texture a full mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture2D: width and height must not be negative.");
            }
            format = textureFormat;
            textureWidth = width;
            textureHeight = height;
            pixels = NewPixels(width * height);
        }

        /// <summary>Pixel changes are kept at once, so uploading has nothing left to do.</summary>
        public void Apply()
        {
        }

        /// <summary>Changes the size; the new contents are blank.</summary>
        public bool Resize(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                return false;
            }
            textureWidth = width;
            textureHeight = height;
            pixels = NewPixels(width * height);
            return true;
        }

        /// <summary>Coordinates outside the texture repeat or clamp as the wrap mode says.</summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0)
            {
                return new Color();
            }
            return pixels[Wrap(y, textureHeight) * textureWidth + Wrap(x, textureWidth)];
        }

        /// <summary>Coordinates outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= textureWidth || y >= textureHeight)
            {
                return;
            }
            pixels[y * textureWidth + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                result[i] = pixels[i];
            }
            return result;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            CheckLength(colors == null ? -1 : colors.Length, "SetPixels");
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Store(colors[i]);
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckLength(colors == null ? -1 : colors.Length, "SetPixels32");
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Store(colors[i]);
            }
        }

        /// <summary>Nothing is ever rendered, so there are no screen pixels: the texture keeps what it has.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Like the overload above, this copies nothing, and recalculateMipMaps is ignored.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        internal bool HasAlpha
        {
            get { return format != TextureFormat.RGB24; }
        }

        internal Color32[] RawPixels
        {
            get { return pixels; }
        }

        private Color32[] NewPixels(int count)
        {
            Color32[] result = new Color32[count];
            if (!HasAlpha)
            {
                for (int i = 0; i < count; i++)
                {
                    result[i] = new Color32(0, 0, 0, 255);
                }
            }
            return result;
        }

        private Color32 Store(Color32 color)
        {
            if (!HasAlpha)
            {
                color.a = 255;
            }
            return color;
        }

        private void CheckLength(int length, string method)
        {
            if (length < pixels.Length)
            {
                throw new ArgumentException("Texture2D." + method + ": the array needs at least width * height (" + pixels.Length + ") colours.");
            }
        }

        private int Wrap(int coordinate, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Max(0, Math.Min(size - 1, coordinate));
            }
            int r = coordinate % size;
            return r < 0 ? r + size : r;
        }
    }

    /// <summary>A render target that holds no pixels; temporaries are pooled by size and format.</summary>
    public class RenderTexture : Texture
    {
        /// <summary>
        /// Released temporaries stay in this list for good, whereas Unity frees temporary render
        /// textures that go unused for a few frames.
        /// </summary>
        private static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();
        private static RenderTexture activeTexture;

        private int depth;
        private RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth)
        {
            textureWidth = width;
            textureHeight = height;
            this.depth = depth;
        }

        public static RenderTexture active
        {
            get { return activeTexture; }
            set { activeTexture = value; }
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (freeTemporaries)
            {
                for (int i = 0; i < freeTemporaries.Count; i++)
                {
                    RenderTexture t = freeTemporaries[i];
                    if (t != null && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format)
                    {
                        freeTemporaries.RemoveAt(i);
                        return t;
                    }
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer);
            created.format = format;
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null)
            {
                return;
            }
            lock (freeTemporaries)
            {
                if (!freeTemporaries.Contains(temp))
                {
                    freeTemporaries.Add(temp);
                }
            }
        }

        /// <summary>Only a hint to the graphics driver; nothing to do.</summary>
        public void MarkRestoreExpected()
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// A real PNG file: 8-bit RGBA (RGB for textures without alpha), top row first, zlib
        /// compressed, with CRC-checked chunks.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width;
            int h = tex.height;
            bool alpha = tex.HasAlpha;
            int channels = alpha ? 4 : 3;
            Color32[] pixels = tex.RawPixels;

            byte[] raw = new byte[h * (1 + w * channels)];
            int o = 0;
            for (int row = h - 1; row >= 0; row--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[row * w + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    if (alpha)
                    {
                        raw[o++] = c.a;
                    }
                }
            }

            byte[] compressed;
            using (MemoryStream zipped = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = zipped.ToArray();
            }

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] typeAndData = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                typeAndData[i] = (byte)type[i];
            }
            Array.Copy(data, 0, typeAndData, 4, data.Length);

            byte[] number = new byte[4];
            WriteBigEndian(number, 0, (uint)data.Length);
            stream.Write(number, 0, 4);
            stream.Write(typeAndData, 0, typeAndData.Length);
            WriteBigEndian(number, 0, Crc32(typeAndData));
            stream.Write(number, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
