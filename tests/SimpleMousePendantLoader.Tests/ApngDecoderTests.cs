/*
 * Builds APNG byte streams with PngTestData, decodes them with ApngDecoder.TryDecode and checks
 * the full-canvas bitmaps and delays of the resulting frames. Each successful decode is disposed
 * through a using block. Damaged or non-animated inputs go through AssertRefused, which requires
 * both a false result and a null animation. The theories check delay fractions, dispose ops and
 * blend ops by reading single pixels of the composed frames.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    public sealed class ApngDecoderTests
    {
        private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);
        private static readonly Color Green = Color.FromArgb(255, 0, 255, 0);
        private static readonly Color Blue = Color.FromArgb(255, 0, 0, 255);

        [Fact]
        public void TryDecode_GivesFullCanvasFramesWithTheirDelays()
        {
            TestFrame first = PngTestData.Frame(0, 0, 4, 4, Red);
            // A delay is the fraction DelayNum/DelayDen of a second, so 1/4 gives 250 ms here and
            // 1/20 gives 50 ms for the second frame.
            first.DelayNum = 1;
            first.DelayDen = 4;
            TestFrame second = PngTestData.Frame(2, 2, 2, 2, Blue);
            second.DelayNum = 1;
            second.DelayDen = 20;
            byte[] data = PngTestData.Apng(4, 4, first, second);

            ApngAnimation animation;
            Assert.True(ApngDecoder.IsApng(data));
            Assert.True(ApngDecoder.TryDecode(data, out animation));
            using (animation)
            {
                Assert.Equal(2, animation.Frames.Count);
                Assert.Equal(250, animation.Frames[0].DelayMs);
                Assert.Equal(50, animation.Frames[1].DelayMs);
                Assert.Equal(Red.ToArgb(), animation.Frames[0].Bitmap.GetPixel(3, 3).ToArgb());
                // The second frame covers only the lower right quarter; the rest still shows the
                // first frame.
                Bitmap canvas = animation.Frames[1].Bitmap;
                // Every frame is a bitmap of the whole 4x4 canvas, even when its own region is
                // only 2x2.
                Assert.Equal(new Size(4, 4), canvas.Size);
                Assert.Equal(Red.ToArgb(), canvas.GetPixel(0, 0).ToArgb());
                Assert.Equal(Red.ToArgb(), canvas.GetPixel(1, 3).ToArgb());
                Assert.Equal(Blue.ToArgb(), canvas.GetPixel(2, 2).ToArgb());
                Assert.Equal(Blue.ToArgb(), canvas.GetPixel(3, 3).ToArgb());
            }
        }

        [Fact]
        public void TryDecode_LeavesOutADefaultImageThatPrecedesTheFirstFrameControl()
        {
            // Cutting the first fcTL (38 bytes after the signature, IHDR and acTL) leaves the green
            // IDAT as the default image alone, outside the animation.
            byte[] apng = PngTestData.Apng(4, 4, PngTestData.Frame(0, 0, 4, 4, Green), PngTestData.Frame(0, 0, 4, 4, Red));
            byte[] data = new byte[apng.Length - 38];
            // 53 bytes is the 8-byte signature, the 25-byte IHDR chunk (12 bytes of length, type
            // and CRC plus 13 of data) and the 20-byte acTL chunk. The copy resumes at 91 = 53 +
            // 38, which skips the fcTL (12 plus 26 bytes).
            Array.Copy(apng, data, 53);
            Array.Copy(apng, 91, data, 53, data.Length - 53);

            ApngAnimation animation;
            Assert.True(ApngDecoder.TryDecode(data, out animation));
            using (animation)
            {
                // Only the red image, which still has its own fcTL, counts as a frame.
                Assert.Single(animation.Frames);
                Assert.Equal(Red.ToArgb(), animation.Frames[0].Bitmap.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void TryDecode_RefusesPlainPngsAndBrokenData()
        {
            byte[] plain = PngTestData.PlainPng(2, 2, Red);
            Assert.False(ApngDecoder.IsApng(plain));
            AssertRefused(plain);

            // acTL after the image data does not make an animation.
            byte[] lateControl = new byte[plain.Length - 12];
            // Dropping the last 12 bytes removes the empty IEND chunk (length, type and CRC). That
            // lets acTL be appended after the image data and a fresh IEND be written after it.
            Array.Copy(plain, lateControl, lateControl.Length);
            MemoryStream late = new MemoryStream();
            late.Write(lateControl, 0, lateControl.Length);
            PngTestData.WriteChunk(late, "acTL", new byte[8]);
            PngTestData.WriteChunk(late, "IEND", new byte[0]);
            Assert.False(ApngDecoder.IsApng(late.ToArray()));
            AssertRefused(late.ToArray());

            AssertRefused(Encoding.ASCII.GetBytes("GIF89a not a png at all"));
            // A null array must give false and a null animation rather than throw.
            AssertRefused(null);

            byte[] apng = PngTestData.Apng(4, 4, PngTestData.Frame(0, 0, 4, 4, Red), PngTestData.Frame(0, 0, 2, 2, Blue));
            // Cutting 40 bytes removes the 12-byte IEND and part of what comes before it, so the
            // stream ends early.
            byte[] truncated = new byte[apng.Length - 40];
            Array.Copy(apng, truncated, truncated.Length);
            AssertRefused(truncated);

            // An animation control chunk with no frames after it.
            MemoryStream empty = new MemoryStream();
            // 33 bytes is the signature and IHDR alone, so this stream has no image data at all.
            empty.Write(plain, 0, 33);
            PngTestData.WriteChunk(empty, "acTL", new byte[8]);
            PngTestData.WriteChunk(empty, "IEND", new byte[0]);
            AssertRefused(empty.ToArray());
        }

        [Theory]
        [InlineData(5, 0, 50)]
        [InlineData(0, 10, 100)]
        [InlineData(1, 1000, 10)]
        public void TryDecode_ReadsDelayFractionsAsTheApngRulesSay(int numerator, int denominator, int expectedMs)
        {
            // Expected values: 5/0 reads the zero denominator as 100, so 5/100 s = 50 ms. A zero
            // delay comes out as 100 ms, and 1/1000 s comes out as 10 ms.
            TestFrame frame = PngTestData.Frame(0, 0, 1, 1, Red);
            frame.DelayNum = (ushort)numerator;
            frame.DelayDen = (ushort)denominator;

            ApngAnimation animation;
            Assert.True(ApngDecoder.TryDecode(PngTestData.Apng(1, 1, frame), out animation));
            using (animation)
            {
                Assert.Equal(expectedMs, animation.Frames[0].DelayMs);
            }
        }

        [Theory]
        [InlineData(0, 255, 0, 255, 0)]
        [InlineData(1, 0, 0, 0, 0)]
        [InlineData(2, 255, 255, 0, 0)]
        public void TryDecode_DisposeOpDecidesWhatTheNextFrameIsDrawnOver(int disposeOp, int alpha, int red, int green, int blue)
        {
            // After the green frame is shown, op 0 leaves green at (0,0), op 1 clears its region
            // to transparent, and op 2 puts back the red that was there before it.
            TestFrame middle = PngTestData.Frame(0, 0, 2, 2, Green);
            middle.DisposeOp = (byte)disposeOp;
            byte[] data = PngTestData.Apng(
                4,
                4,
                PngTestData.Frame(0, 0, 4, 4, Red),
                middle,
                PngTestData.Frame(3, 3, 1, 1, Blue));

            ApngAnimation animation;
            Assert.True(ApngDecoder.TryDecode(data, out animation));
            using (animation)
            {
                // Disposal happens after the frame is shown, so frame 1 itself is always green.
                Assert.Equal(Green.ToArgb(), animation.Frames[1].Bitmap.GetPixel(0, 0).ToArgb());
                // The third frame covers only (3,3), so (0,0) shows whatever the middle frame's
                // disposal left.
                AssertColour(alpha, red, green, blue, animation.Frames[2].Bitmap.GetPixel(0, 0));
            }
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 0)]
        [InlineData(1, 255, 255, 0, 0)]
        public void TryDecode_BlendOpSourceReplacesAndOverKeepsTheCanvas(int blendOp, int alpha, int red, int green, int blue)
        {
            // The frame is fully transparent. Source (0) copies that transparency over the red,
            // while over (1) leaves the red showing through.
            TestFrame clear = PngTestData.Frame(2, 2, 2, 2, Color.FromArgb(0, 0, 0, 0));
            clear.BlendOp = (byte)blendOp;
            byte[] data = PngTestData.Apng(4, 4, PngTestData.Frame(0, 0, 4, 4, Red), clear);

            ApngAnimation animation;
            Assert.True(ApngDecoder.TryDecode(data, out animation));
            using (animation)
            {
                AssertColour(alpha, red, green, blue, animation.Frames[1].Bitmap.GetPixel(3, 3));
                // Pixels outside the frame's 2x2 region stay red under either blend op.
                Assert.Equal(Red.ToArgb(), animation.Frames[1].Bitmap.GetPixel(0, 0).ToArgb());
            }
        }

        private static void AssertRefused(byte[] data)
        {
            ApngAnimation animation;
            // A refusal must also leave the out value null, so callers can't get a half-built
            // animation.
            Assert.False(ApngDecoder.TryDecode(data, out animation));
            Assert.Null(animation);
        }

        /// <summary>
        /// A fully transparent pixel has no colour to compare, so only its alpha is checked.
        /// </summary>
        private static void AssertColour(int alpha, int red, int green, int blue, Color actual)
        {
            Assert.Equal(alpha, actual.A);
            if (alpha > 0)
            {
                Assert.Equal(Color.FromArgb(alpha, red, green, blue).ToArgb(), actual.ToArgb());
            }
        }
    }
}
