// Stand-in for the Plugin.Media package (not served here): only the members LandeTec calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>The camera in use. A host or test may put another camera here.</summary>
        public static IMedia Current { get; set; } = new StandInCamera();
    }

    /// <summary>The device's camera can't be had: this camera "takes" a picture by writing a real PNG
    /// (a colour gradient) of the requested size to the requested file.</summary>
    public class StandInCamera : IMedia
    {
        /// <summary>Size of a full-size photo.</summary>
        public int FullWidth { get; set; } = 320;

        public int FullHeight { get; set; } = 240;

        /// <summary>
        /// True unless a host sets it otherwise; the Plugin.Media camera reports whether the device
        /// has a camera, and that value can't be set.
        /// </summary>
        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported { get; set; } = true;

        /// <summary>
        /// Unlike the Plugin.Media camera, which opens the device's camera and gives null when the
        /// user cancels, this returns at once and never gives null. It writes a generated gradient
        /// PNG instead of a captured photo, and it does not read AllowCropping.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                options.Directory ?? "", options.Name ?? "photo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            int width = FullWidth, height = FullHeight;
            switch (options.PhotoSize)
            {
                case PhotoSize.Small: width /= 4; height /= 4; break;
                case PhotoSize.Medium: width /= 2; height /= 2; break;
                case PhotoSize.Large: width = width * 3 / 4; height = height * 3 / 4; break;
                case PhotoSize.MaxWidthHeight:
                    int longer = Math.Max(width, height);
                    if (options.MaxWidthHeight.HasValue && options.MaxWidthHeight.Value > 0 && options.MaxWidthHeight.Value < longer)
                    {
                        width = Math.Max(1, width * options.MaxWidthHeight.Value / longer);
                        height = Math.Max(1, height * options.MaxWidthHeight.Value / longer);
                    }
                    break;
            }

            File.WriteAllBytes(path, Png.Encode(width, height));
            return Task.FromResult(new MediaFile(path));
        }
    }

    /// <summary>Writes an 8-bit RGB PNG of a gradient.</summary>
    internal static class Png
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        public static byte[] Encode(int width, int height)
        {
            // Each scanline: filter byte 0 then RGB pixels.
            var raw = new byte[height * (1 + width * 3)];
            int i = 0;
            for (int y = 0; y < height; y++)
            {
                raw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    raw[i++] = (byte)(x * 255 / Math.Max(1, width - 1));
                    raw[i++] = (byte)(y * 255 / Math.Max(1, height - 1));
                    raw[i++] = 160;
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            var header = new byte[13];
            PutUInt32(header, 0, (uint)width);
            PutUInt32(header, 4, (uint)height);
            header[8] = 8;  // bit depth
            header[9] = 2;  // colour type: RGB
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", ZLib(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] ZLib(byte[] data)
        {
            var z = new MemoryStream();
            z.WriteByte(0x78);
            z.WriteByte(0x9C);
            using (var deflate = new DeflateStream(z, CompressionLevel.Optimal, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            var adler = new byte[4];
            PutUInt32(adler, 0, (b << 16) | a);
            z.Write(adler, 0, 4);
            return z.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            PutUInt32(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
                buf[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);

            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
                crc = CrcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            PutUInt32(buf, 8 + data.Length, crc ^ 0xFFFFFFFF);
            s.Write(buf, 0, buf.Length);
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        private static void PutUInt32(byte[] buf, int offset, uint value)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }
    }
}
