/*
 * Builds PNG and APNG files as byte arrays in memory, never on disk. StartFile writes the
 * signature and IHDR, Pixels makes the zlib data for one solid colour, and WriteChunk frames each
 * chunk with its length, type and CRC. Apng adds an acTL, then one fcTL per frame followed by that
 * frame's data, with the frames' sequence numbers drawn from one running counter. Every file ends
 * with an empty IEND.
 */
using System.Drawing;
using System.IO;
using System.Text;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// One frame of a test APNG: a plain colour over a sub-rectangle of the canvas.
    /// </summary>
    internal sealed class TestFrame
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public Color Colour;
        /// <summary>
        /// The default delay is 1/10 s. DisposeOp and BlendOp stay 0 unless they are set.
        /// </summary>
        public ushort DelayNum = 1;
        public ushort DelayDen = 10;
        public byte DisposeOp;
        public byte BlendOp;
    }

    /// <summary>
    /// Writes small 8-bit RGBA PNG and APNG files chunk by chunk, with real CRCs and zlib data
    /// (stored blocks, so no compressor is involved).
    /// </summary>
    internal static class PngTestData
    {
        /// <summary>
        /// The fixed eight-byte signature that every PNG file begins with.
        /// </summary>
        private static readonly byte[] Signature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] PlainPng(int width, int height, Color colour)
        {
            MemoryStream output = StartFile(width, height);
            WriteChunk(output, "IDAT", Pixels(width, height, colour));
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        /// <summary>
        /// The first frame's data goes in IDAT, as in files where the default image is frame 0; the
        /// others go in fdAT chunks.
        /// </summary>
        public static byte[] Apng(int width, int height, params TestFrame[] frames)
        {
            MemoryStream output = StartFile(width, height);
            // acTL holds the frame count, then a play count of 0, which APNG reads as looping
            // without end.
            WriteChunk(output, "acTL", BigEndian(frames.Length, 0));
            // fcTL and fdAT share this counter, and IDAT takes no number. With three frames the
            // order is fcTL 0, IDAT, fcTL 1, fdAT 2, fcTL 3, fdAT 4.
            int sequence = 0;
            for (int i = 0; i < frames.Length; i++)
            {
                TestFrame frame = frames[i];
                using (MemoryStream fctl = new MemoryStream())
                {
                    WriteBigEndian(fctl, sequence++);
                    WriteBigEndian(fctl, frame.Width);
                    WriteBigEndian(fctl, frame.Height);
                    WriteBigEndian(fctl, frame.X);
                    WriteBigEndian(fctl, frame.Y);
                    // The delay numerator and denominator are written as big-endian 16-bit values,
                    // followed by the dispose and blend ops, making a 26-byte fcTL body.
                    fctl.Write(new byte[] { (byte)(frame.DelayNum >> 8), (byte)frame.DelayNum, (byte)(frame.DelayDen >> 8), (byte)frame.DelayDen, frame.DisposeOp, frame.BlendOp }, 0, 6);
                    WriteChunk(output, "fcTL", fctl.ToArray());
                }

                // Pixel data is sized to the frame rather than the canvas. X and Y place the frame
                // on the canvas.
                byte[] pixels = Pixels(frame.Width, frame.Height, frame.Colour);
                if (i == 0)
                {
                    WriteChunk(output, "IDAT", pixels);
                }
                else
                {
                    using (MemoryStream fdat = new MemoryStream())
                    {
                        WriteBigEndian(fdat, sequence++);
                        fdat.Write(pixels, 0, pixels.Length);
                        // fdAT is a sequence number followed by the same zlib data an IDAT would
                        // carry.
                        WriteChunk(output, "fdAT", fdat.ToArray());
                    }
                }
            }

            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        public static TestFrame Frame(int x, int y, int width, int height, Color colour)
        {
            TestFrame frame = new TestFrame();
            frame.X = x;
            frame.Y = y;
            frame.Width = width;
            frame.Height = height;
            frame.Colour = colour;
            return frame;
        }

        public static void WriteChunk(Stream output, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            // A chunk is the data length as four big-endian bytes, then the type, the data and a
            // CRC. The CRC covers the type and the data but not the length.
            WriteBigEndian(output, data.Length);
            output.Write(typeBytes, 0, typeBytes.Length);
            output.Write(data, 0, data.Length);
            // Starting from all ones and inverting at the end is the CRC-32 convention that PNG
            // uses.
            uint crc = 0xFFFFFFFF;
            crc = UpdateCrc(crc, typeBytes);
            crc = UpdateCrc(crc, data);
            WriteBigEndian(output, (int)(crc ^ 0xFFFFFFFF));
        }

        private static MemoryStream StartFile(int width, int height)
        {
            MemoryStream output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);
            byte[] ihdr = BigEndian(width, height);
            // Bit depth 8, colour type 6 (RGBA), deflate, filter 0, no interlace.
            byte[] header = new byte[13];
            // The 13 bytes are width and height from BigEndian, then five one-byte fields. The
            // last three stay 0 from the fresh array.
            ihdr.CopyTo(header, 0);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(output, "IHDR", header);
            return output;
        }

        private static byte[] Pixels(int width, int height, Color colour)
        {
            // Each row is one filter byte plus four bytes per pixel, so an 8×8 image gives 8 × 33
            // = 264 bytes.
            byte[] raw = new byte[height * (1 + width * 4)];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                // Each scanline starts with filter type 0 (none).
                raw[index++] = 0;
                for (int x = 0; x < width; x++)
                {
                    raw[index++] = colour.R;
                    raw[index++] = colour.G;
                    raw[index++] = colour.B;
                    raw[index++] = colour.A;
                }
            }

            MemoryStream zlib = new MemoryStream();
            // A two-byte zlib header comes first, then one deflate block marked final and stored,
            // with its 16-bit length little-endian followed by that length's one's complement. The
            // raw data must therefore stay within 65535 bytes; a 100×100 image gives 40100.
            zlib.Write(new byte[] { 0x78, 0x01, 0x01, (byte)raw.Length, (byte)(raw.Length >> 8), (byte)~raw.Length, (byte)(~raw.Length >> 8) }, 0, 7);
            zlib.Write(raw, 0, raw.Length);
            // The Adler-32 of the uncompressed bytes, written big-endian as (b << 16) | a, closes
            // the zlib stream.
            uint a = 1;
            uint b = 0;
            foreach (byte value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            WriteBigEndian(zlib, (int)((b << 16) | a));
            return zlib.ToArray();
        }

        private static byte[] BigEndian(int first, int second)
        {
            MemoryStream output = new MemoryStream();
            WriteBigEndian(output, first);
            WriteBigEndian(output, second);
            return output.ToArray();
        }

        private static void WriteBigEndian(Stream output, int value)
        {
            // The top byte is written first, so 0x01020304 comes out as 01 02 03 04.
            output.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static uint UpdateCrc(uint crc, byte[] data)
        {
            foreach (byte value in data)
            {
                // This is a bitwise CRC-32, one bit per round with no lookup table.
                crc ^= value;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }
}
