// Stand-in for the Unity engine's textures and Sprite.Create (this machine has no Unity, and no GPU): a
// Texture2D keeps its pixels in memory (row 0 at the bottom, as Unity stores them), ReadPixels copies them
// from the active RenderTexture, and EncodeToPNG writes a real PNG of them (8-bit RGBA, top row first).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public partial class Texture
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        /// <summary>Uploads the pixels to the GPU; there is none, so the pixels stay as they are.</summary>
        public void Apply()
        {
        }

        /// <summary>Copies the source rect of the active RenderTexture to (destX, destY) of this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null)
            {
                Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame.");
                return;
            }

            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            if (sx < 0 || sy < 0 || sx + w > rt.width || sy + h > rt.height)
            {
                Debug.LogError("Trying to read pixel out of bounds");
                return;
            }

            for (var y = 0; y < h && destY + y < height; y++)
            {
                for (var x = 0; x < w && destX + x < width; x++)
                {
                    m_Pixels[(destY + y) * width + destX + x] = rt.m_Pixels[(sy + y) * rt.width + sx + x];
                }
            }
        }

        /// <summary>The texture as a PNG file: 8-bit RGBA, the top row (the last in memory) first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (var y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0); // filter: none
                for (var x = 0; x < width; x++)
                {
                    var c = m_Pixels[y * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }

            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth
            header[9] = 6; // colour type: RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            var crc = 0xFFFFFFFFu;
            crc = Crc(crc, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length);
            var tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            png.Write(head);
            png.Write(data);
            png.Write(tail);
        }

        private static uint Crc(uint crc, byte[] bytes, int offset, int count)
        {
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }

            return crc;
        }
    }

    public sealed partial class Sprite
    {
        public Texture2D texture { get; private set; }

        /// <summary>The part of the texture the sprite shows, in pixels.</summary>
        public Rect rect { get; private set; }

        /// <summary>A sprite showing the rect of the texture; pivot is normalized (0..1) within the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
