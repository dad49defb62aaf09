/*
 * Turns APNG bytes into a list of full-size, pre-composited bitmaps, each with its own delay.
 * TryDecode is the entry point. IsApng first scans the chunk headers for an acTL before any IDAT.
 * Decode then walks every chunk, groups the image data under each fcTL into a FrameBuilder, and
 * keeps the palette and colour chunks seen before the first image data. Each frame is wrapped in a
 * standalone PNG that GDI+ decodes, drawn onto one shared canvas according to its blend and
 * dispose operations, and a copy of the canvas is saved after each draw. CRCs are written for the
 * generated PNGs but never checked on input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace SimpleMousePendantLoader
{
    internal static class ApngDecoder
    {
        /// <summary>
        /// Every input must start with these eight bytes, and every generated frame PNG is written
        /// with them.
        /// </summary>
        private static readonly byte[] PngSignature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
        /// <summary>
        /// Lookup table for the PNG chunk CRC-32, built once when the class is first used.
        /// </summary>
        private static readonly uint[] CrcTable = CreateCrcTable();

        /// <summary>
        /// Returns true only when an acTL chunk appears before the first IDAT or IEND. It returns
        /// false for non-PNG input, for a chunk whose declared length runs past the end, or when
        /// any read throws.
        /// </summary>
        public static bool IsApng(byte[] data)
        {
            if (!IsPng(data))
                return false;

            try
            {
                using (MemoryStream memory = new MemoryStream(data))
                using (BinaryReader reader = new BinaryReader(memory))
                {
                    reader.ReadBytes(PngSignature.Length);
                    // Twelve bytes is the smallest chunk (length, type and CRC with no data), so
                    // the loop stops once not even an empty chunk fits.
                    while (memory.Position + 12 <= memory.Length)
                    {
                        int length = ReadInt32BigEndian(reader);
                        string type = ReadChunkType(reader);
                        // A length with the high bit set reads as negative. The bounds test covers
                        // the data plus its 4-byte CRC and uses long arithmetic, so a huge length
                        // cannot overflow it.
                        if (length < 0 || memory.Position + length + 4 > memory.Length)
                            return false;

                        if (type == "acTL")
                            return true;

                        // Skips the data and CRC unread. acTL has to come before image data, so
                        // reaching IDAT or IEND first means a plain PNG.
                        memory.Position += length + 4;
                        if (type == "IDAT" || type == "IEND")
                            return false;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// On true the caller gets an animation with at least one frame and owns it. On false,
        /// animation is always null and anything partly built has been disposed. Exceptions from
        /// parsing or GDI+ are swallowed and reported as false.
        /// </summary>
        public static bool TryDecode(byte[] data, out ApngAnimation animation)
        {
            animation = null;

            try
            {
                if (!IsApng(data))
                    return false;

                animation = Decode(data);
                if (animation != null && animation.Frames.Count > 0)
                    return true;
                if (animation != null)
                    animation.Dispose();
                animation = null;
                return false;
            }
            catch
            {
                if (animation != null)
                    animation.Dispose();
                animation = null;
                return false;
            }
        }

        /// <summary>
        /// Returns null when the signature, a chunk length, acTL, IHDR, the image size or the frame
        /// list is missing or invalid. Too-short fcTL data or a short IHDR throws instead, and
        /// TryDecode turns that into false.
        /// </summary>
        private static ApngAnimation Decode(byte[] data)
        {
            List<PngChunk> headerChunks = new List<PngChunk>();
            List<FrameBuilder> frames = new List<FrameBuilder>();
            byte[] ihdrData = null;
            int imageWidth = 0;
            int imageHeight = 0;
            // Set by the first IDAT or fdAT; after that no more header chunks are collected.
            bool imageDataStarted = false;
            bool acTLFound = false;
            FrameBuilder currentFrame = null;

            using (MemoryStream memory = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(memory))
            {
                byte[] signature = reader.ReadBytes(PngSignature.Length);
                if (!MatchesSignature(signature))
                    return null;

                while (memory.Position + 12 <= memory.Length)
                {
                    int length = ReadInt32BigEndian(reader);
                    string type = ReadChunkType(reader);
                    if (length < 0 || memory.Position + length + 4 > memory.Length)
                        return null;

                    byte[] chunkData = reader.ReadBytes(length);
                    // The CRC is read past and not verified.
                    reader.ReadBytes(4);

                    if (type == "IHDR")
                    {
                        ihdrData = chunkData;
                        // Only width and height are read here. The whole IHDR is kept so each
                        // frame PNG can reuse bit depth, colour type and the remaining fields.
                        imageWidth = (int)ReadUInt32BigEndian(chunkData, 0);
                        imageHeight = (int)ReadUInt32BigEndian(chunkData, 4);
                        continue;
                    }

                    if (type == "acTL")
                    {
                        // The acTL contents are not read; frames are counted from fcTL chunks
                        // instead.
                        acTLFound = true;
                        continue;
                    }

                    if (type == "fcTL")
                    {
                        // A new fcTL closes the frame being filled.
                        if (currentFrame != null)
                            frames.Add(currentFrame);
                        currentFrame = CreateFrameBuilder(chunkData);
                        continue;
                    }

                    if (type == "IDAT")
                    {
                        imageDataStarted = true;
                        // IDAT before any fcTL is the default image alone, the static fallback,
                        // and not part of the animation.
                        if (currentFrame != null)
                            currentFrame.ImageDataChunks.Add(chunkData);
                        continue;
                    }

                    if (type == "fdAT")
                    {
                        imageDataStarted = true;
                        // fdAT data starts with a 4-byte sequence number followed by IDAT-style
                        // data, so the number is stripped. An fdAT with nothing after the number,
                        // or one before any fcTL, is dropped.
                        if (currentFrame != null && chunkData.Length > 4)
                            currentFrame.ImageDataChunks.Add(CopyRange(chunkData, 4, chunkData.Length - 4));
                        continue;
                    }

                    if (type == "IEND")
                        break;

                    // Palette, transparency and colour-space chunks are kept because each frame
                    // PNG must decode with the same colours. Any of them that come after image
                    // data starts, and all other chunk types, are ignored.
                    if (!imageDataStarted && ShouldCopyHeaderChunk(type))
                        headerChunks.Add(new PngChunk(type, chunkData));
                }
            }

            // The last frame has no following fcTL to close it.
            if (currentFrame != null)
                frames.Add(currentFrame);

            if (!acTLFound || ihdrData == null || imageWidth <= 0 || imageHeight <= 0 || frames.Count == 0)
                return null;

            ApngAnimation result = new ApngAnimation();
            result.Width = imageWidth;
            result.Height = imageHeight;

            // The canvas all frames are composed on. It is owned here and is replaced when a frame
            // restores the previous state.
            Bitmap displayBitmap = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppPArgb);
            try
            {
                using (Graphics displayGraphics = Graphics.FromImage(displayBitmap))
                    displayGraphics.Clear(Color.Transparent);

                for (int i = 0; i < frames.Count; i++)
                {
                    FrameBuilder frame = frames[i];
                    // A frame with no image data yields no output frame, and its dispose operation
                    // is not applied.
                    if (frame.ImageDataChunks.Count == 0)
                        continue;

                    Rectangle rectangle = new Rectangle(frame.XOffset, frame.YOffset, frame.Width, frame.Height);
                    Bitmap previousBitmap = null;
                    // Dispose op 2 means the canvas goes back to this state afterwards, so a
                    // snapshot is taken before the frame is drawn.
                    if (frame.DisposeOp == 2)
                        previousBitmap = CloneBitmap(displayBitmap);

                    using (Bitmap frameBitmap = DecodeFrameBitmap(ihdrData, headerChunks, frame))
                    using (Graphics displayGraphics = Graphics.FromImage(displayBitmap))
                    {
                        ConfigureFrameGraphics(displayGraphics);
                        // Blend op 0 replaces the region: SourceCopy first clears it to
                        // transparent, then the frame is drawn over the empty area, so the frame's
                        // own alpha is kept. Any other value blends over what is already there.
                        if (frame.BlendOp == 0)
                        {
                            displayGraphics.CompositingMode = CompositingMode.SourceCopy;
                            using (SolidBrush clear = new SolidBrush(Color.Transparent))
                                displayGraphics.FillRectangle(clear, rectangle);
                        }

                        displayGraphics.CompositingMode = CompositingMode.SourceOver;
                        displayGraphics.DrawImage(frameBitmap, rectangle);
                    }

                    ApngAnimationFrame output = new ApngAnimationFrame();
                    // The canvas keeps changing, so each output frame gets its own copy; three
                    // frames drawn on one canvas give three independent bitmaps.
                    output.Bitmap = CloneBitmap(displayBitmap);
                    output.DelayMs = frame.DelayMs;
                    result.Frames.Add(output);

                    // Dispose ops act after the frame is saved and affect only later frames. Op 1
                    // clears the region to transparent, op 2 swaps the canvas for the snapshot,
                    // and any other value leaves the canvas unchanged.
                    if (frame.DisposeOp == 1)
                    {
                        ClearRectangle(displayBitmap, rectangle);
                    }
                    else if (frame.DisposeOp == 2)
                    {
                        Bitmap restored = previousBitmap;
                        previousBitmap = null;
                        displayBitmap.Dispose();
                        // From here the snapshot is the canvas, so the finally block disposes it.
                        displayBitmap = restored;
                    }

                    if (previousBitmap != null)
                        previousBitmap.Dispose();
                }
            }
            catch
            {
                // Frames already added belong to result, which is not returned.
                result.Dispose();
                throw;
            }
            finally
            {
                // Disposes whichever canvas is current, possibly a restored snapshot.
                displayBitmap.Dispose();
            }

            return result;
        }

        /// <summary>
        /// GDI+ reads the frame as an ordinary PNG. The image is then redrawn into a new 32bppPArgb
        /// bitmap, so the result no longer depends on the stream and matches the canvas format.
        /// </summary>
        private static Bitmap DecodeFrameBitmap(byte[] ihdrData, List<PngChunk> headerChunks, FrameBuilder frame)
        {
            byte[] standalonePng = BuildFramePng(ihdrData, headerChunks, frame);
            using (MemoryStream memory = new MemoryStream(standalonePng))
            using (Image image = Image.FromStream(memory))
            {
                Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppPArgb);
                using (Graphics graphics = Graphics.FromImage(result))
                {
                    ConfigureFrameGraphics(graphics);
                    graphics.Clear(Color.Transparent);
                    graphics.DrawImage(image, new Rectangle(0, 0, result.Width, result.Height));
                }
                return result;
            }
        }

        /// <summary>
        /// The generated file is laid out as: signature, an IHDR sized to the frame, the kept
        /// header chunks in their original order, one IDAT per collected data piece, then IEND.
        /// Writing the pieces as separate IDATs works because PNG treats consecutive IDATs as one
        /// stream.
        /// </summary>
        private static byte[] BuildFramePng(byte[] ihdrData, List<PngChunk> headerChunks, FrameBuilder frame)
        {
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                writer.Write(PngSignature);
                WriteChunk(writer, "IHDR", CreateFrameIhdr(ihdrData, frame.Width, frame.Height));
                for (int i = 0; i < headerChunks.Count; i++)
                    WriteChunk(writer, headerChunks[i].Type, headerChunks[i].Data);
                for (int i = 0; i < frame.ImageDataChunks.Count; i++)
                    WriteChunk(writer, "IDAT", frame.ImageDataChunks[i]);
                WriteChunk(writer, "IEND", new byte[0]);
                writer.Flush();
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Copies the source IHDR and overwrites only its first eight bytes. For example, a 13-byte
        /// IHDR for 200x100 with an 80x40 frame becomes the same header declaring 80x40.
        /// </summary>
        private static byte[] CreateFrameIhdr(byte[] sourceIhdr, int width, int height)
        {
            byte[] ihdr = new byte[sourceIhdr.Length];
            Buffer.BlockCopy(sourceIhdr, 0, ihdr, 0, sourceIhdr.Length);
            WriteUInt32BigEndian(ihdr, 0, (uint)width);
            WriteUInt32BigEndian(ihdr, 4, (uint)height);
            return ihdr;
        }

        /// <summary>
        /// Reads fcTL fields at fixed offsets after the 4-byte sequence number: width at 4, height
        /// 8, x 12, y 16, delay numerator 20, denominator 22, dispose op 24, blend op 25. Fewer
        /// than 26 bytes throws. Values at or above 2^31 turn negative when cast, then clamp to 1
        /// for sizes and 0 for offsets.
        /// </summary>
        private static FrameBuilder CreateFrameBuilder(byte[] data)
        {
            if (data == null || data.Length < 26)
                throw new InvalidDataException("APNG frame control chunk is incomplete.");

            int delayNum = ReadUInt16BigEndian(data, 20);
            int delayDen = ReadUInt16BigEndian(data, 22);

            FrameBuilder result = new FrameBuilder();
            result.Width = Math.Max(1, (int)ReadUInt32BigEndian(data, 4));
            result.Height = Math.Max(1, (int)ReadUInt32BigEndian(data, 8));
            result.XOffset = Math.Max(0, (int)ReadUInt32BigEndian(data, 12));
            result.YOffset = Math.Max(0, (int)ReadUInt32BigEndian(data, 16));
            result.DelayMs = CalculateDelayMs(delayNum, delayDen);
            result.DisposeOp = data[24];
            result.BlendOp = data[25];
            return result;
        }

        /// <summary>
        /// Converts a delay given as a fraction of a second into milliseconds. A zero numerator
        /// gives 100. A zero denominator counts as 100, so 5/0 gives 50. Other values are rounded
        /// (1/30 gives 33) and never go below 10, so 1/1000 gives 10.
        /// </summary>
        private static int CalculateDelayMs(int numerator, int denominator)
        {
            if (numerator <= 0)
                return 100;
            if (denominator <= 0)
                denominator = 100;
            int delay = (int)Math.Round(numerator * 1000.0 / denominator);
            return Math.Max(10, delay);
        }

        /// <summary>
        /// Turns off smoothing and interpolation so bitmaps are copied pixel for pixel, without
        /// blending neighbouring pixels; every draw in this class uses these settings.
        /// </summary>
        private static void ConfigureFrameGraphics(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.None;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.CompositingQuality = CompositingQuality.HighSpeed;
        }

        /// <summary>
        /// SourceCopy writes the transparent colour directly; with the default SourceOver, a
        /// transparent fill would change nothing.
        /// </summary>
        private static void ClearRectangle(Bitmap bitmap, Rectangle rectangle)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                using (SolidBrush clear = new SolidBrush(Color.Transparent))
                    graphics.FillRectangle(clear, rectangle);
            }
        }

        /// <summary>
        /// Copies by drawing into a new bitmap, so the copy has its own 32bppPArgb pixel buffer
        /// independent of the source.
        /// </summary>
        private static Bitmap CloneBitmap(Bitmap source)
        {
            Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppPArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                ConfigureFrameGraphics(graphics);
                graphics.Clear(Color.Transparent);
                graphics.DrawImage(source, new Rectangle(0, 0, result.Width, result.Height));
            }
            return result;
        }

        private static bool ShouldCopyHeaderChunk(string type)
        {
            return type == "PLTE" || type == "tRNS" || type == "gAMA" || type == "cHRM" || type == "sRGB" || type == "iCCP" || type == "pHYs";
        }

        private static bool IsPng(byte[] data)
        {
            return data != null && data.Length >= PngSignature.Length && MatchesSignature(data);
        }

        private static bool MatchesSignature(byte[] data)
        {
            if (data == null || data.Length < PngSignature.Length)
                return false;

            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Chunk lengths are read as signed, so callers can reject values above int.MaxValue as
        /// negative.
        /// </summary>
        private static int ReadInt32BigEndian(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            if (bytes.Length != 4)
                throw new EndOfStreamException();
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        private static string ReadChunkType(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            if (bytes.Length != 4)
                throw new EndOfStreamException();
            // Non-ASCII bytes decode to '?', which matches none of the chunk types compared
            // against.
            return Encoding.ASCII.GetString(bytes);
        }

        private static uint ReadUInt32BigEndian(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        private static ushort ReadUInt16BigEndian(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        private static void WriteUInt32BigEndian(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)((value >> 24) & 0xFF);
            data[offset + 1] = (byte)((value >> 16) & 0xFF);
            data[offset + 2] = (byte)((value >> 8) & 0xFF);
            data[offset + 3] = (byte)(value & 0xFF);
        }

        private static void WriteInt32BigEndian(BinaryWriter writer, int value)
        {
            writer.Write((byte)((value >> 24) & 0xFF));
            writer.Write((byte)((value >> 16) & 0xFF));
            writer.Write((byte)((value >> 8) & 0xFF));
            writer.Write((byte)(value & 0xFF));
        }

        private static void WriteUInt32BigEndian(BinaryWriter writer, uint value)
        {
            writer.Write((byte)((value >> 24) & 0xFF));
            writer.Write((byte)((value >> 16) & 0xFF));
            writer.Write((byte)((value >> 8) & 0xFF));
            writer.Write((byte)(value & 0xFF));
        }

        /// <summary>
        /// Writes length, type, data, then the CRC over type and data, all big-endian. Null data is
        /// written as an empty chunk.
        /// </summary>
        private static void WriteChunk(BinaryWriter writer, string type, byte[] data)
        {
            if (data == null)
                data = new byte[0];

            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteInt32BigEndian(writer, data.Length);
            writer.Write(typeBytes);
            writer.Write(data);
            WriteUInt32BigEndian(writer, CalculateCrc(typeBytes, data));
        }

        /// <summary>
        /// CRC-32 as PNG uses it: start at all ones, feed the type then the data, and invert at the
        /// end.
        /// </summary>
        private static uint CalculateCrc(byte[] typeBytes, byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            crc = UpdateCrc(crc, typeBytes, 0, typeBytes.Length);
            crc = UpdateCrc(crc, data, 0, data.Length);
            return crc ^ 0xFFFFFFFF;
        }

        private static uint UpdateCrc(uint crc, byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                crc = CrcTable[(crc ^ data[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        /// <summary>
        /// Each entry is its byte value run through eight shift steps with the reflected CRC-32
        /// polynomial.
        /// </summary>
        private static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < table.Length; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    if ((c & 1) != 0)
                        c = 0xEDB88320 ^ (c >> 1);
                    else
                        c >>= 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static byte[] CopyRange(byte[] source, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(source, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// A header chunk copied into every frame PNG; the data array is shared, not copied.
        /// </summary>
        private sealed class PngChunk
        {
            public readonly string Type;
            public readonly byte[] Data;

            public PngChunk(string type, byte[] data)
            {
                Type = type;
                Data = data;
            }
        }

        /// <summary>
        /// Collects one frame's fcTL settings and its image data pieces in file order, until the
        /// next fcTL or the end of the chunks.
        /// </summary>
        private sealed class FrameBuilder
        {
            public int Width;
            public int Height;
            public int XOffset;
            public int YOffset;
            public int DelayMs;
            public byte DisposeOp;
            public byte BlendOp;
            public readonly List<byte[]> ImageDataChunks = new List<byte[]>();
        }
    }
}
