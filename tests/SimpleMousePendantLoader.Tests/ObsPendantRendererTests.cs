/*
 * Draws ObsPendantRenderState with ObsPendantRenderer onto a 100 × 100 canvas whose top-left
 * stands for the screen point Origin, then samples pixels. The samples check where the pendant and
 * rope land, how the pendant turns, which rope colour is used and when the canvas is cleared.
 * Clear, Red, Yellow and Lime are opaque and distinct, so each sample tells background, pendant
 * and rope apart. One more test checks that ObsCaptureHost's thread ends when the host is disposed
 * right after Start.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    public sealed class ObsPendantRendererTests
    {
        // The state is in screen pixels; the canvas's top-left is this screen point.
        private static readonly Point Origin = new Point(1000, 2000);
        /// <summary>
        /// Opaque blue as the clear colour differs from the canvas's initial transparent black, so
        /// a sample shows whether the renderer cleared it.
        /// </summary>
        private static readonly Color Clear = Color.FromArgb(255, 0, 0, 255);
        private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);
        private static readonly Color Yellow = Color.FromArgb(255, 255, 255, 0);
        private static readonly Color Lime = Color.FromArgb(255, 0, 255, 0);

        [Fact]
        public void Draw_PutsThePendantAndTheRopeWhereTheStateSays()
        {
            using (Bitmap pendant = Solid(10, 10, Red))
            {
                // Screen point (1060, 2050) minus Origin is canvas point (60, 50); the 10 × 10
                // image is drawn at 20 × 20, so it covers about x 50–70 and y 40–60.
                ObsPendantRenderState state = PendantAt(pendant, 1060, 2050);
                // The rope's x of 1020 maps to canvas x 20, and its y of 2010–2070 to 10–70.
                state.RopePoints = new PointF[] { new PointF(1020, 2010), new PointF(1020, 2040), new PointF(1020, 2070) };
                state.DefaultRopeColor = Lime;

                using (Bitmap canvas = Render(state, true))
                {
                    // The 20x20 pendant is centred on (60, 50) of the canvas.
                    AssertPixel(Red, canvas, 60, 50);
                    AssertPixel(Red, canvas, 51, 41);
                    AssertPixel(Red, canvas, 68, 58);
                    // (72, 50) and (60, 38) lie just outside the pendant's square.
                    AssertPixel(Clear, canvas, 72, 50);
                    AssertPixel(Clear, canvas, 60, 38);
                    // These two samples lie on the rope at y 15 and 60; 6 px beside it and 15 px
                    // below its end, the canvas stays clear.
                    AssertPixel(Lime, canvas, 20, 15);
                    AssertPixel(Lime, canvas, 20, 60);
                    AssertPixel(Clear, canvas, 26, 40);
                    AssertPixel(Clear, canvas, 20, 85);
                    AssertPixel(Clear, canvas, 95, 95);
                }
            }
        }

        [Fact]
        public void Draw_TurnsThePendantByItsAngleAroundItsAnchor()
        {
            // Left half red, right half yellow; the anchor sits 5 px right of the centre.
            using (Bitmap pendant = Solid(20, 10, Yellow))
            {
                using (Graphics graphics = Graphics.FromImage(pendant))
                using (SolidBrush brush = new SolidBrush(Red))
                {
                    graphics.FillRectangle(brush, 0, 0, 10, 10);
                }

                // The pendant sits at canvas (50, 50), drawn at 20 × 10, with its anchor at image
                // point (15, 5).
                ObsPendantRenderState state = PendantAt(pendant, 1050, 2050);
                state.PendantDrawSize = new SizeF(20, 10);
                state.PendantAnchorOffset = new PointF(5, 0);
                state.PendantAngleRadians = (float)(Math.PI / 2);

                using (Bitmap canvas = Render(state, true))
                {
                    // A quarter turn clockwise puts the left half on top, hanging from the anchor.
                    AssertPixel(Red, canvas, 50, 40);
                    // With the anchor on (50, 50) and the image's x axis turned to point down, red
                    // covers y 35–45 and yellow y 45–55, both across x 45–55; the other samples
                    // sit outside that box.
                    AssertPixel(Yellow, canvas, 50, 50);
                    AssertPixel(Clear, canvas, 50, 58);
                    AssertPixel(Clear, canvas, 58, 50);
                    AssertPixel(Clear, canvas, 40, 50);
                }
            }
        }

        [Theory]
        [InlineData(true, 255, 0, 255)]
        [InlineData(false, 70, 70, 70)]
        public void Draw_RopeUsesItsTextureOrElseDarkGrey(bool textured, int red, int green, int blue)
        {
            // A magenta 4 × 11 texture for the rope segment.
            using (Bitmap segment = Solid(4, 11, Color.FromArgb(255, 255, 0, 255)))
            {
                ObsPendantRenderState state = new ObsPendantRenderState();
                // A single segment from canvas (20, 10) to (20, 70), with no pendant image.
                state.RopePoints = new PointF[] { new PointF(1020, 2010), new PointF(1020, 2070) };
                state.RopeSegmentImage = textured ? segment : null;

                using (Bitmap canvas = Render(state, true))
                {
                    // Near the rope's top end: libgdiplus draws the texture unstretched, GDI+
                    // stretches it down the whole segment.
                    AssertPixel(Color.FromArgb(255, red, green, blue), canvas, 20, 13);
                    // 10 px to the side of the rope, the canvas stays clear.
                    AssertPixel(Clear, canvas, 30, 13);
                }
            }
        }

        [Fact]
        public void Draw_ClearsOnlyWhenAskedAndDrawsNothingWithoutAState()
        {
            using (Bitmap pendant = Solid(10, 10, Red))
            using (Bitmap canvas = Solid(100, 100, Lime))
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                // With clear false, the pendant is drawn over the lime canvas, whose corner stays
                // lime.
                ObsPendantRenderer.Draw(graphics, PendantAt(pendant, 1060, 2050), Origin, Clear, false);
                // Flush runs any pending drawing before pixels are read from the bitmap while the
                // Graphics is still open.
                graphics.Flush();
                AssertPixel(Red, canvas, 60, 50);
                AssertPixel(Lime, canvas, 5, 5);

                // A null state with clear true only clears: the former pendant pixel turns blue.
                ObsPendantRenderer.Draw(graphics, null, Origin, Clear, true);
                graphics.Flush();
                AssertPixel(Clear, canvas, 60, 50);
            }
        }

        [Fact]
        public void CaptureHost_DisposedRightAfterStartClosesItsWindowAndEndsItsThread()
        {
            ObsCaptureHost host = new ObsCaptureHost(null);
            host.Start();
            // Fetched before Dispose, so the test can wait on the thread after the host is gone.
            System.Threading.Thread thread = Reflect.Get<System.Threading.Thread>(host, "thread");
            host.Dispose();
            // Join with a 5 s limit makes a thread that never ends fail the test instead of
            // hanging it.
            Assert.True(thread.Join(5000));
        }

        private static ObsPendantRenderState PendantAt(Image image, float x, float y)
        {
            ObsPendantRenderState state = new ObsPendantRenderState();
            state.PendantImage = image;
            // Every pendant gets a 20 × 20 draw size unless a test changes it; the coordinates are
            // screen pixels.
            state.PendantDrawSize = new SizeF(20, 20);
            state.PendantX = x;
            state.PendantY = y;
            return state;
        }

        private static Bitmap Render(ObsPendantRenderState state, bool clear)
        {
            // A new ARGB bitmap starts zeroed, which is fully transparent.
            Bitmap canvas = new Bitmap(100, 100, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                ObsPendantRenderer.Draw(graphics, state, Origin, Clear, clear);
            }
            return canvas;
        }

        private static Bitmap Solid(int width, int height, Color colour)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(colour);
            }
            return bitmap;
        }

        private static void AssertPixel(Color expected, Bitmap canvas, int x, int y)
        {
            // Comparing ToArgb values ignores Color's name, which Color equality would also
            // compare; GetPixel returns unnamed colours.
            Assert.True(
                expected.ToArgb() == canvas.GetPixel(x, y).ToArgb(),
                "(" + x + ", " + y + "): expected " + expected + ", found " + canvas.GetPixel(x, y));
        }
    }
}
