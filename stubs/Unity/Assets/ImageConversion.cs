// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// PNG in and out: LoadImage reads 8-bit RGB and RGBA PNG (the game's placeholder art, the server's pictures,
    /// its own QR images); anything else is refused. EncodeToPNG writes 8-bit RGBA.
    /// </summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Unity's LoadImage also decodes JPG and other PNG kinds and takes an optional
        /// markNonReadable argument. This stub has no such argument and returns true only for
        /// non-interlaced PNGs with bit depth 8 and colour type 2 or 6.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 33 || ReadInt(data, 0) != ReadInt(Signature, 0) || ReadInt(data, 4) != ReadInt(Signature, 4))
                return false;
            // IHDR comes first: width, height, bit depth, colour type (2 RGB, 6 RGBA), ..., interlace.
            int width = ReadInt(data, 16);
            int height = ReadInt(data, 20);
            int channels = data[24] != 8 || data[28] != 0 ? 0 : data[25] == 2 ? 3 : data[25] == 6 ? 4 : 0;
            if (width <= 0 || height <= 0 || channels == 0)
                return false;
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int len = ReadInt(data, pos);
                if (len < 0 || pos + 8 + len > data.Length)
                    break;
                if (data[pos + 4] == 'I' && data[pos + 5] == 'D' && data[pos + 6] == 'A' && data[pos + 7] == 'T')
                    idat.Write(data, pos + 8, len);
                pos += 12 + len;
            }
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                    z.ReadExactly(raw, 0, raw.Length);
            }
            catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
            {
                return false;
            }
            tex.Resize(width, height);
            // Each row: a filter byte, then the bytes, each told relative to the one on its left (a), above (b), above left (c).
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int row = y * (stride + 1);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? cur[x - channels] : 0;
                    int b = prev[x];
                    int c = x >= channels ? prev[x - channels] : 0;
                    int filter = raw[row];
                    int guess = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[x] = (byte)(raw[row + 1 + x] + guess);
                }
                for (int x = 0; x < width; x++)
                {
                    int i = x * channels;
                    tex.pixels[(height - 1 - y) * width + x] = new Color32(cur[i], cur[i + 1], cur[i + 2], channels == 4 ? cur[i + 3] : (byte)255);
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }

        /// <summary>
        /// This stub always writes 8-bit RGBA, colour type 6, with an alpha channel, whereas Unity
        /// writes no alpha channel for RGB24 textures.
        /// </summary>
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            int w = tex.width;
            int h = tex.height;
            byte[] raw = new byte[(w * 4 + 1) * h];
            for (int y = 0; y < h; y++)
            {
                int row = y * (w * 4 + 1);
                int sy = h - 1 - y;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.pixels[sy * w + x];
                    int i = row + 1 + x * 4;
                    raw[i] = c.r;
                    raw[i + 1] = c.g;
                    raw[i + 2] = c.b;
                    raw[i + 3] = c.a;
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(Signature, 0, 8);
                byte[] ihdr = new byte[13];
                WriteInt(ihdr, 0, w);
                WriteInt(ihdr, 4, h);
                ihdr[8] = 8;
                ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteInt(byte[] d, int i, int v)
        {
            d[i] = (byte)(v >> 24);
            d[i + 1] = (byte)(v >> 16);
            d[i + 2] = (byte)(v >> 8);
            d[i + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, body.Length);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            Array.Copy(t, 0, head, 4, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(t, 0xFFFFFFFFu);
            crc = Crc(body, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static uint[] crcTable;

        private static uint Crc(byte[] data, uint crc)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    crcTable[n] = c;
                }
            }
            foreach (byte b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
