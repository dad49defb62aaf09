/*
 * These tests drive Form1's pendant physics through its private members, using Reflect. Most tests
 * set an engine and an anchor, call UpdatePhysics with a fixed step, then check ropeX, ropeY,
 * ballX and ballY against the anchor and REST_LEN. RunFrames instead goes through
 * UpdatePendantFrame with a clock wound back by hand, so frame timing does not depend on real
 * time. Tests that set Cursor.Position move the real system pointer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    public sealed class PendantTests
    {
        /// <summary>
        /// Each UpdatePhysics call advances by this fixed step, so 120 steps are one simulated
        /// second and 600 steps are five.
        /// </summary>
        private const float Substep = 1f / 120f;

        public PendantTests()
        {
            Localization.InitializeForLoader();
        }

        [Fact]
        public void PendantSwitch_HangsThePendantBelowThePointerAndFollowsIt()
        {
            using (Form1 form = new Form1())
            {
                Cursor.Position = new Point(300, 200);
                // The first click creates and shows _overlayForm. The second click, at the end of
                // the test, must dispose it and clear both _overlayForm and _pendantTimer.
                Reflect.Call(form, "btnPendantSwitch_Click", null, EventArgs.Empty);
                PendantOverlayForm overlay = Reflect.Get<PendantOverlayForm>(form, "_overlayForm");
                Assert.NotNull(overlay);
                Assert.True(overlay.Visible);

                // 300 frames of 1/60 s are five simulated seconds, long enough for the pendant to
                // settle.
                RunFrames(form, 300);
                PointF anchor = AssertHangingAtRest(form);
                Rectangle bounds = overlay.Bounds;
                // The overlay's centre, found with integer halves of its size, must equal the
                // anchor rounded to whole pixels.
                Assert.Equal(new Point((int)Math.Round(anchor.X), (int)Math.Round(anchor.Y)), new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));

                Cursor.Position = new Point(700, 450);
                RunFrames(form, 300);
                PointF moved = AssertHangingAtRest(form);
                // The pointer moved by (400, 250), and the anchor must move by exactly that to two
                // decimals, so it keeps a fixed offset from the pointer.
                Assert.Equal(anchor.X + 400f, moved.X, 2);
                Assert.Equal(anchor.Y + 250f, moved.Y, 2);

                Reflect.Call(form, "btnPendantSwitch_Click", null, EventArgs.Empty);
                Assert.True(overlay.IsDisposed);
                Assert.Null(Reflect.Get<PendantOverlayForm>(form, "_overlayForm"));
                Assert.Null(Reflect.Get<Timer>(form, "_pendantTimer"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void Engines_StayFiniteAndWithinTheStretchLimitThenSettleAfterViolentMoves(int engine)
        {
            using (Form1 form = new Form1())
            {
                // The InlineData values 1 to 3 are turned into the form's engine enum by
                // SetEngine.
                SetEngine(form, engine);
                SetAnchor(form, 500f, 300f);
                // Seeding with the engine number makes each engine face the same jumps on every
                // run.
                Random random = new Random(engine);
                for (int step = 0; step < 600; step++)
                {
                    // Every third step the anchor jumps to anywhere in -3000..2999 on each axis.
                    // That gives 200 jumps over the 600 steps, and the rope is checked after every
                    // step.
                    if (step % 3 == 0)
                    {
                        SetAnchor(form, random.Next(-3000, 3000), random.Next(-3000, 3000));
                    }

                    Reflect.Call(form, "UpdatePhysics", Substep);
                    AssertFiniteAndWithinStretchLimit(form);
                }

                // After the jumps, 1200 steps (ten simulated seconds) with a still anchor must
                // leave the pendant hanging at rest.
                SetAnchor(form, 500f, 300f);
                Step(form, 1200);
                AssertHangingAtRest(form);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void Engines_RebuildTheRopeWhenThePendantGoesNaN(int engine)
        {
            using (Form1 form = new Form1())
            {
                SetEngine(form, engine);
                SetAnchor(form, 500f, 300f);
                Step(form, 10);
                float[] ropeX = Reflect.Get<float[]>(form, "ropeX");
                // The last rope point is the pendant, so NaN there breaks the pendant's position.
                // The single step that follows must leave every point finite again.
                ropeX[ropeX.Length - 1] = float.NaN;

                Reflect.Call(form, "UpdatePhysics", Substep);
                AssertFiniteAndWithinStretchLimit(form);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void Engines_WithZeroSegmentsStillHangOneSegment(int engine)
        {
            using (Form1 form = new Form1())
            {
                SetEngine(form, engine);
                // GetPendulumSegmentCount raises zero segments to one. A rope of n segments holds
                // n + 1 points, so ropeX is expected to have two elements.
                Reflect.Set(form, "ropeSegmentCount", 0);
                Assert.Equal(1, (int)Reflect.Call(form, "GetPendulumSegmentCount"));

                SetAnchor(form, 500f, 300f);
                Step(form, 600);
                Assert.Equal(2, Reflect.Get<float[]>(form, "ropeX").Length);
                AssertHangingAtRest(form);
            }
        }

        [Fact]
        public void TriggerHitEffect_KnocksThePendantOutToTheRight()
        {
            using (Form1 form = new Form1())
            {
                SetAnchor(form, 500f, 300f);
                Step(form, 600);
                // restX is the pendant's x after it has hung still for five simulated seconds.
                float restX = Reflect.Get<float>(form, "ballX");

                Reflect.Call(form, "TriggerHitEffect");

                // A push of 15 to 29 px to the right, moving on at over 120 px/s.
                float[] ropeX = Reflect.Get<float[]>(form, "ropeX");
                float ballX = Reflect.Get<float>(form, "ballX");
                Assert.InRange(ballX - restX, 15f, 30f);
                // The hit must move ballX and the rope's last point together.
                Assert.Equal(ropeX[ropeX.Length - 1], ballX);
                Assert.True(Reflect.Get<float>(form, "velX") > 120f);
                // The rope's first point must stay on the anchor at x = 500 after the hit.
                Assert.Equal(500f, ropeX[0]);

                // It swings on out to the right before the rope brings it back.
                Step(form, 10);
                Assert.True(Reflect.Get<float>(form, "ballX") > ballX + 10f);
            }
        }

        /// <summary>
        /// The pendant is put 60 px below the point above it and swingX across. An offset of (-60,
        /// 60) expects +π/4, (60, 60) expects -π/4, and hanging straight down expects 0.
        /// </summary>
        [Theory]
        [InlineData(0f, 0.0)]
        [InlineData(-60f, Math.PI / 4)]
        [InlineData(60f, -Math.PI / 4)]
        public void RenderOverlayFrame_HandsTheOverlayTheRopeAndTheFittedPendant(float swingX, double angle)
        {
            using (Form1 form = new Form1())
            {
                Cursor.Position = new Point(300, 200);
                // StartMousePendant creates _overlayForm, whose renderState is read after
                // RenderOverlayFrame.
                Reflect.Call(form, "StartMousePendant");
                SetAnchor(form, 400f, 300f);
                // One step after moving the anchor puts the rope's first point at (400, 300)
                // before the last point is placed by hand.
                Reflect.Call(form, "UpdatePhysics", Substep);
                float[] ropeX = Reflect.Get<float[]>(form, "ropeX");
                float[] ropeY = Reflect.Get<float[]>(form, "ropeY");
                int last = ropeX.Length - 1;
                ropeX[last] = ropeX[last - 1] + swingX;
                ropeY[last] = ropeY[last - 1] + 60f;
                // The ball is moved with the last rope point, which keeps the two equal as they
                // are after UpdatePhysics.
                Reflect.Set(form, "ballX", ropeX[last]);
                Reflect.Set(form, "ballY", ropeY[last]);

                Reflect.Call(form, "RenderOverlayFrame");

                PendantOverlayForm overlay = Reflect.Get<PendantOverlayForm>(form, "_overlayForm");
                ObsPendantRenderState state = Reflect.Get<ObsPendantRenderState>(overlay, "renderState");
                Assert.Equal(ropeX.Length, state.RopePoints.Length);
                for (int i = 0; i < ropeX.Length; i++)
                {
                    Assert.Equal(new PointF(ropeX[i], ropeY[i]), state.RopePoints[i]);
                }

                Assert.Equal(ropeX[last], state.PendantX);
                Assert.Equal(ropeY[last], state.PendantY);
                Assert.Equal(angle, state.PendantAngleRadians, 4);

                // The image's longer side is fitted to twice the pendant size, keeping its shape.
                string key = Reflect.Get<string>(form, "_activeGifKey");
                // The active image is the GifImage of the _gifConfigs entry under _activeGifKey.
                object config = ((System.Collections.IDictionary)Reflect.Get<object>(form, "_gifConfigs"))[key];
                Image image = Reflect.Get<Image>(config, "GifImage");
                // For example, with _imageSize 72 the side is 144, and a 24×36 image would be
                // drawn at 96×144.
                float side = Reflect.Get<int>(form, "_imageSize") * 2f;
                Assert.Equal(side, Math.Max(state.PendantDrawSize.Width, state.PendantDrawSize.Height), 3);
                // Comparing cross products checks that width/height keeps the image's ratio,
                // without dividing, to one decimal place.
                Assert.Equal(image.Width * state.PendantDrawSize.Height, image.Height * state.PendantDrawSize.Width, 1);

                // The square canvas is centred on the anchor and holds the rope at its stretch
                // limit with the pendant below it.
                Assert.Equal(state.CanvasSize.Width, state.CanvasSize.Height);
                // For example, a 600 px canvas centred on (400, 300) must sit at (100, 0).
                Assert.Equal(new Point(400 - state.CanvasSize.Width / 2, 300 - state.CanvasSize.Height / 2), state.ScreenLocation);
                // Taking the larger of the two stretch ratios means the one canvas size covers
                // whichever limit an engine uses.
                float stretch = Math.Max(Reflect.Get<float>(typeof(Form1), "Engine2AbsoluteStretchLimitRatio"), Reflect.Get<float>(typeof(Form1), "Engine3AbsoluteStretchRatio"));
                // For example, a rest length of 100, a ratio of 1.5 and a side of 144 need a half
                // width of at least 294.
                Assert.True(state.CanvasSize.Width / 2 >= Reflect.Get<float>(form, "REST_LEN") * stretch + side);
                Assert.Equal(new Rectangle(state.ScreenLocation, state.CanvasSize), overlay.Bounds);
            }
        }

        private static void RunFrames(Form1 form, int frames)
        {
            Stopwatch clock = Reflect.Get<Stopwatch>(form, "physicsClock");
            for (int i = 0; i < frames; i++)
            {
                // Each frame sees 1/60 s pass, two physics steps.
                Reflect.Set(form, "lastPhysicsTimestamp", clock.ElapsedTicks - Stopwatch.Frequency / 60);
                // Clearing accumulator drops any leftover fraction from the last frame, so each
                // frame runs the same number of steps.
                Reflect.Set(form, "accumulator", 0f);
                Reflect.Call(form, "UpdatePendantFrame");
            }
        }

        private static void Step(Form1 form, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                Reflect.Call(form, "UpdatePhysics", Substep);
            }
        }

        private static void SetEngine(Form1 form, int engine)
        {
            // The enum type is read from the field itself, so the private enum never has to be
            // named. Enum.ToObject turns 1, 2 or 3 into that type's value.
            Type kind = form.GetType().GetField("activePendantPhysicsEngine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType;
            Reflect.Set(form, "activePendantPhysicsEngine", Enum.ToObject(kind, engine));
        }

        private static void SetAnchor(Form1 form, float x, float y)
        {
            Reflect.Set(form, "anchorX", x);
            Reflect.Set(form, "anchorY", y);
        }

        /// <summary>
        /// The rope starts at the anchor and the pendant hangs straight below it at about the rest
        /// length, and stays there over the next steps. Gives back the anchor.
        /// </summary>
        private static PointF AssertHangingAtRest(Form1 form)
        {
            float anchorX = Reflect.Get<float>(form, "anchorX");
            float anchorY = Reflect.Get<float>(form, "anchorY");
            float[] ropeX = Reflect.Get<float[]>(form, "ropeX");
            float[] ropeY = Reflect.Get<float[]>(form, "ropeY");
            float restLength = Reflect.Get<float>(form, "REST_LEN");
            float ballX = Reflect.Get<float>(form, "ballX");
            float ballY = Reflect.Get<float>(form, "ballY");
            Assert.Equal(anchorX, ropeX[0]);
            Assert.Equal(anchorY, ropeY[0]);
            Assert.Equal(ropeX[ropeX.Length - 1], ballX);
            Assert.Equal(ropeY[ropeY.Length - 1], ballY);
            // For example, with a rest length of 100 the pendant must be within 1 px of the
            // anchor's x and 95 to 110 px below it.
            Assert.InRange(ballX - anchorX, -1f, 1f);
            Assert.InRange(ballY - anchorY, restLength * 0.95f, restLength * 1.1f);
            // Twelve more steps (a tenth of a simulated second) may move it under half a pixel on
            // each axis, so a slow swing also fails.
            Step(form, 12);
            Assert.InRange(Reflect.Get<float>(form, "ballX") - ballX, -0.5f, 0.5f);
            Assert.InRange(Reflect.Get<float>(form, "ballY") - ballY, -0.5f, 0.5f);
            return new PointF(anchorX, anchorY);
        }

        private static void AssertFiniteAndWithinStretchLimit(Form1 form)
        {
            float anchorX = Reflect.Get<float>(form, "anchorX");
            float anchorY = Reflect.Get<float>(form, "anchorY");
            float[] ropeX = Reflect.Get<float[]>(form, "ropeX");
            float[] ropeY = Reflect.Get<float[]>(form, "ropeY");
            for (int i = 0; i < ropeX.Length; i++)
            {
                // Both coordinates of every rope point must be finite.
                Assert.False(float.IsNaN(ropeX[i]) || float.IsInfinity(ropeX[i]) || float.IsNaN(ropeY[i]) || float.IsInfinity(ropeY[i]));
            }

            float dx = Reflect.Get<float>(form, "ballX") - anchorX;
            float dy = Reflect.Get<float>(form, "ballY") - anchorY;
            // Engine2 is held to its own limit ratio, and every other engine to the Engine3 ratio.
            string ratio = Reflect.Get<object>(form, "activePendantPhysicsEngine").ToString() == "Engine2"
                ? "Engine2AbsoluteStretchLimitRatio"
                : "Engine3AbsoluteStretchRatio";
            // The 0.01 px allows for float rounding at the limit.
            Assert.True(Math.Sqrt(dx * dx + dy * dy) <= Reflect.Get<float>(form, "REST_LEN") * Reflect.Get<float>(typeof(Form1), ratio) + 0.01f);
            Assert.Equal(anchorX, ropeX[0]);
            Assert.Equal(anchorY, ropeY[0]);
        }
    }
}
