// Stand-in for the Unity engine's textures (Texture, Texture2D, RenderTexture and their formats). Nothing is
// rendered: a render texture holds its settings only; a Texture2D holds its pixels (clear at first), writes
// them as a PNG file's bytes and loads them back from 8-bit RGBA PNG bytes.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public void Release() { }
    }

    public class Texture2D : Texture
    {
        // RGBA bytes, bottom row first, as Unity keeps them.
        byte[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and the mip chain flag are ignored: pixels are always kept as RGBA bytes.
        /// Unity stores the given format and builds mip levels when asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new byte[width * height * 4];
        }

        // Nothing is ever rendered, so there is no frame to read: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            int w = width, h = height, stride = w * 4;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int row = h - 1; row >= 0; row--)
                {
                    z.WriteByte(0);
                    z.Write(m_Pixels, row * stride, stride);
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, w);
            WriteBigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads a non-interlaced 8-bit RGBA PNG and takes its size; other images are refused.
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also reads JPG files and PNGs of other color types and bit depths.
            // Here those give false, and so do interlaced images. On any false result, the texture
            // keeps its old size and pixels, since these fields are assigned only at the end.
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
                return false;
            int w = 0, h = 0;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length)
                    return false;
                if (type == "IHDR")
                {
                    w = ReadBigEndian(data, start);
                    h = ReadBigEndian(data, start + 4);
                    // Byte 8 is the bit depth, byte 9 the color type, and byte 12 the interlace
                    // method. Only depth 8, type 6 (RGBA) and method 0 (no interlacing) pass.
                    if (data[start + 8] != 8 || data[start + 9] != 6 || data[start + 12] != 0)
                        return false;
                }
                else if (type == "IDAT")
                    idat.Write(data, start, length);
                else if (type == "IEND")
                    break;
                pos = start + length + 4;
            }
            if (w <= 0 || h <= 0)
                return false;

            int stride = w * 4;
            var rows = new byte[(stride + 1) * h];
            try
            {
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < rows.Length && (n = z.Read(rows, read, rows.Length - read)) > 0)
                        read += n;
                    if (read < rows.Length)
                        return false;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }

            var pixels = new byte[stride * h];
            var prior = new byte[stride];
            for (int row = 0; row < h; row++)
            {
                int filter = rows[row * (stride + 1)];
                var line = new byte[stride];
                Array.Copy(rows, row * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= 4 ? line[i - 4] : 0, up = prior[i], upLeft = i >= 4 ? prior[i - 4] : 0;
                    switch (filter)
                    {
                        case 0: break;
                        case 1: line[i] += (byte)left; break;
                        case 2: line[i] += (byte)up; break;
                        case 3: line[i] += (byte)((left + up) / 2); break;
                        case 4: line[i] += (byte)Paeth(left, up, upLeft); break;
                        default: return false;
                    }
                }
                Array.Copy(line, 0, pixels, (h - 1 - row) * stride, stride);
                prior = line;
            }
            width = w;
            height = h;
            m_Pixels = pixels;
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            // Chunk CRCs are written here, but LoadImage never checks them when reading.
            uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static void WriteBigEndian(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }

        static int ReadBigEndian(byte[] b, int offset) => (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
    }
}
