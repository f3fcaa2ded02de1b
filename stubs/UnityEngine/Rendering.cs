// Stand-in for the Unity engine's rendering types: Renderer, Material, Texture, Texture2D (PNG encoding), Camera. Nothing is drawn.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }

        public Material(Material source)
        {
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        private Material m_instance;

        public Material sharedMaterial { get; set; }

        // The first read makes a per-object copy of the shared material.
        public Material material
        {
            get
            {
                if (m_instance == null && sharedMaterial != null)
                {
                    // The copy keeps the shared material's name, unlike Unity, whose per-renderer
                    // instance is named with " (Instance)" appended.
                    m_instance = new Material(sharedMaterial);
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set
            {
                m_instance = value;
                sharedMaterial = value;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // A blank (transparent) RGBA image of the texture's size.
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8 bits, RGBA, deflate, no filter, no interlace
            WriteChunk(png, "IHDR", header.ToArray());
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4]; // filter byte 0, then zero pixels
                for (int y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteInt(Stream a_stream, int a_value)
        {
            a_stream.Write(new[] { (byte)(a_value >> 24), (byte)(a_value >> 16), (byte)(a_value >> 8), (byte)a_value }, 0, 4);
        }

        private static void WriteChunk(Stream a_stream, string a_type, byte[] a_data)
        {
            byte[] typeAndData = new byte[4 + a_data.Length];
            Encoding.ASCII.GetBytes(a_type).CopyTo(typeAndData, 0);
            a_data.CopyTo(typeAndData, 4);
            WriteInt(a_stream, a_data.Length);
            a_stream.Write(typeAndData, 0, typeAndData.Length);
            WriteInt(a_stream, (int)Crc32(typeAndData));
        }

        private static uint[] s_crcTable;

        private static uint Crc32(byte[] a_bytes)
        {
            if (s_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in a_bytes)
                crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public sealed class Camera : Behaviour
    {
    }
}
