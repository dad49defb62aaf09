/*
 * Draws a rope and a rotated pendant image with GDI+ into a caller's Graphics, trims transparent
 * margins from sprite sheets whose frames are stacked top to bottom, and hosts a form on its own
 * STA thread that receives render states. ObsPendantRenderer.Draw takes an ObsPendantRenderState
 * in screen coordinates and subtracts canvasOrigin to reach canvas space. It draws the rope first,
 * so the pendant paints over it. UiImageTrimmer caches bounds per image in a weak table under one
 * lock, so repeated trims of the same sprite scan its pixels once per frame count. ObsCaptureHost
 * must be started before it accepts frames, queues at most one state for its form's thread, and on
 * Dispose closes that form through the form's own message loop.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SimpleMousePendantLoader
{
    internal static class UiImageTrimmer
    {
        /// <summary>
        /// Gives the bounds of every pixel with nonzero alpha in the whole image, in image
        /// coordinates. It goes through the cache as a single frame as tall as the image, so a
        /// second call with the same Image returns the stored rectangle without rescanning.
        /// </summary>
        public static Rectangle GetOpaqueBounds(Image image)
        {
            if (image == null)
            {
                return Rectangle.Empty;
            }

            return GetCommonSpriteBounds(image, 1, image.Height);
        }

        /// <summary>
        /// Scans only the part of sourceBounds that lies inside the image and returns the tightest
        /// rectangle around pixels whose alpha is not zero, in image coordinates. A region outside
        /// the image, or one with no such pixel, gives Rectangle.Empty. Example: if only (3,5) and
        /// (6,5) are visible, the result starts at (3,5) with width 4 and height 1.
        /// </summary>
        public static Rectangle GetOpaqueBounds(Image image, Rectangle sourceBounds)
        {
            if (image == null)
            {
                return Rectangle.Empty;
            }

            Rectangle imageBounds = new Rectangle(0, 0, image.Width, image.Height);
            sourceBounds.Intersect(imageBounds);
            if (sourceBounds.Width <= 0 || sourceBounds.Height <= 0)
            {
                return Rectangle.Empty;
            }

            // GetPixel needs a Bitmap, so any other Image is first painted unscaled onto a
            // temporary 32bpp ARGB copy of the same size, which the finally block disposes. A
            // Bitmap passed in is read directly and left to the caller.
            Bitmap bitmap = image as Bitmap;
            bool disposeBitmap = false;
            if (bitmap == null)
            {
                bitmap = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImageUnscaled(image, 0, 0);
                }

                disposeBitmap = true;
            }

            try
            {
                // The minimums start past the far edge and the maximums before the near edge, so
                // an inverted range after the loop means no visible pixel was found.
                int minX = sourceBounds.Right;
                int minY = sourceBounds.Bottom;
                int maxX = sourceBounds.Left - 1;
                int maxY = sourceBounds.Top - 1;

                for (int y = sourceBounds.Top; y < sourceBounds.Bottom; ++y)
                {
                    for (int x = sourceBounds.Left; x < sourceBounds.Right; ++x)
                    {
                        if (bitmap.GetPixel(x, y).A == 0)
                        {
                            continue;
                        }

                        minX = Math.Min(minX, x);
                        minY = Math.Min(minY, y);
                        maxX = Math.Max(maxX, x);
                        maxY = Math.Max(maxY, y);
                    }
                }

                // maxX and maxY are inclusive pixel indices, hence the +1 to build an exclusive
                // right and bottom edge.
                return maxX < minX || maxY < minY
                    ? Rectangle.Empty
                    : Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
            }
            finally
            {
                if (disposeBitmap)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Cuts frame frameIndex out of a vertically stacked sprite using the union of all frames'
        /// visible bounds, so every frame comes out at the same size and offset. The caller owns
        /// the returned bitmap. A null sprite, or one with no visible pixel, gives a blank 1x1
        /// bitmap.
        /// </summary>
        public static Bitmap CreateTrimmedSpriteFrame(Image sprite, int frameCount, int frameIndex)
        {
            if (sprite == null)
            {
                return new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }

            // frameCount is at least 1 and frameIndex is clamped into 0..frameCount-1, so an
            // out-of-range request gives the first or last frame instead of failing.
            frameCount = Math.Max(1, frameCount);
            frameIndex = Math.Max(0, Math.Min(frameCount - 1, frameIndex));

            // This is integer division: a 100-pixel sprite with 3 frames gives 33-pixel frames,
            // and the last pixel row belongs to no frame.
            int frameHeight = Math.Max(1, sprite.Height / frameCount);
            Rectangle bounds = GetCommonSpriteBounds(sprite, frameCount, frameHeight);

            if (bounds.IsEmpty)
            {
                return new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }

            // The common bounds are relative to a frame's top, so the chosen frame's top is added
            // back. Example: bounds Y 4 in frame 2 of 33-pixel frames starts at row 70.
            Rectangle sourceBounds = new Rectangle(bounds.X, (frameIndex * frameHeight) + bounds.Y, bounds.Width, bounds.Height);
            Bitmap result = new Bitmap(sourceBounds.Width, sourceBounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                // Source and destination rectangles have the same pixel size, so the copy is not
                // scaled.
                graphics.DrawImage(
                    sprite,
                    new Rectangle(0, 0, result.Width, result.Height),
                    sourceBounds,
                    GraphicsUnit.Pixel);
            }

            return result;
        }

        /// <summary>
        /// Guards the per-image dictionaries. GetCommonSpriteBounds holds it for the whole pixel
        /// scan, so concurrent callers wait for each other whichever image they use.
        /// </summary>
        private static readonly object BoundsCacheLock = new object();
        /// <summary>
        /// Keyed by Image reference, so an entry lives only as long as its image. Each inner
        /// dictionary maps a frame count to the union bounds computed for it.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Image, System.Collections.Generic.Dictionary<int, Rectangle>> SpriteBoundsCache =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Image, System.Collections.Generic.Dictionary<int, Rectangle>>();

        /// <summary>
        /// Returns the union of each frame's visible bounds, each shifted so that frame's top is
        /// row 0, and stores it under frameCount for this image. The key ignores frameHeight, which
        /// both callers derive from the image height and frameCount. Rectangle.Empty means no frame
        /// has a visible pixel.
        /// </summary>
        private static Rectangle GetCommonSpriteBounds(Image sprite, int frameCount, int frameHeight)
        {
            lock (BoundsCacheLock)
            {
                System.Collections.Generic.Dictionary<int, Rectangle> frameBounds =
                    SpriteBoundsCache.GetOrCreateValue(sprite);
                Rectangle cachedBounds;
                if (frameBounds.TryGetValue(frameCount, out cachedBounds))
                {
                    return cachedBounds;
                }

                Rectangle commonBounds = Rectangle.Empty;
                for (int i = 0; i < frameCount; ++i)
                {
                    Rectangle sourceBounds = new Rectangle(0, i * frameHeight, sprite.Width, frameHeight);
                    Rectangle opaqueBounds = GetOpaqueBounds(sprite, sourceBounds);
                    if (opaqueBounds.IsEmpty)
                    {
                        continue;
                    }

                    // Shifts into frame-local rows so frames at different heights merge into one
                    // rectangle.
                    opaqueBounds.Offset(0, -sourceBounds.Top);
                    // Rectangle.Empty sits at (0,0), so a union with it would stretch the box out
                    // to the origin. For that reason the first non-empty frame is taken as it is.
                    commonBounds = commonBounds.IsEmpty ? opaqueBounds : Rectangle.Union(commonBounds, opaqueBounds);
                }

                frameBounds[frameCount] = commonBounds;
                return commonBounds;
            }
        }
    }

    /// <summary>
    /// Plain mutable data for one frame. RopePoints, PendantX and PendantY are screen coordinates
    /// that each renderer maps into its own canvas, and PendantAngleRadians turns the pendant about
    /// (PendantX, PendantY).
    /// </summary>
    public sealed class ObsPendantRenderState
    {
        public Point ScreenLocation { get; set; }

        public Size CanvasSize { get; set; }

        public PointF[] RopePoints { get; set; }

        public Image RopeSegmentImage { get; set; }

        /// <summary>
        /// Color.Empty, the default, selects the built-in gray in both renderers.
        /// </summary>
        public Color DefaultRopeColor { get; set; }

        public Image PendantImage { get; set; }

        public SizeF PendantDrawSize { get; set; }

        /// <summary>
        /// Subtracted from the centred draw position in the pendant's rotated frame, so a positive
        /// X moves the image left of the pivot before rotation.
        /// </summary>
        public PointF PendantAnchorOffset { get; set; }

        public float PendantX { get; set; }

        public float PendantY { get; set; }

        public float PendantAngleRadians { get; set; }
    }

    public static class ObsPendantRenderer
    {
        /// <summary>
        /// Clears first when asked, even with a null state, so a null state yields an empty frame.
        /// A null Graphics does nothing at all.
        /// </summary>
        public static void Draw(
            Graphics graphics,
            ObsPendantRenderState state,
            Point canvasOrigin,
            Color clearColor,
            bool clearBeforeDraw)
        {
            if (graphics == null)
            {
                return;
            }

            ConfigureGraphics(graphics);

            if (clearBeforeDraw)
            {
                graphics.Clear(clearColor);
            }

            if (state == null)
            {
                return;
            }

            DrawRopeAndPendant(graphics, state, canvasOrigin);
        }

        /// <summary>
        /// Nearest-neighbour sampling with no antialiasing keeps scaled pixel images hard-edged
        /// instead of blurred.
        /// </summary>
        private static void ConfigureGraphics(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.None;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.CompositingQuality = CompositingQuality.HighSpeed;
        }

        /// <summary>
        /// The rope is drawn first so the pendant covers it where they overlap.
        /// </summary>
        private static void DrawRopeAndPendant(Graphics graphics, ObsPendantRenderState state, Point canvasOrigin)
        {
            DrawRope(graphics, state, canvasOrigin);
            DrawPendant(graphics, state, canvasOrigin);
        }

        private static void DrawRope(Graphics graphics, ObsPendantRenderState state, Point canvasOrigin)
        {
            PointF[] points = state.RopePoints;
            if (points == null || points.Length < 2)
            {
                return;
            }

            // A texture, when set, replaces the pen drawing entirely.
            if (state.RopeSegmentImage != null)
            {
                DrawRopeTextureSegments(graphics, state, canvasOrigin);
                return;
            }

            Color color = state.DefaultRopeColor.IsEmpty
                ? Color.FromArgb(70, 70, 70)
                : state.DefaultRopeColor;
            using (Pen pen = new Pen(color, 3.0f))
            {
                PointF[] localPoints = new PointF[points.Length];
                for (int i = 0; i < points.Length; ++i)
                {
                    localPoints[i] = new PointF(points[i].X - canvasOrigin.X, points[i].Y - canvasOrigin.Y);
                }

                // With four or more points, a cardinal spline of tension 0.45 passes smoothly
                // through every point. Two or three points are joined by straight lines.
                if (localPoints.Length >= 4)
                {
                    graphics.DrawCurve(pen, localPoints, 0.45f);
                }
                else
                {
                    graphics.DrawLines(pen, localPoints);
                }
            }
        }

        private static void DrawPendant(Graphics graphics, ObsPendantRenderState state, Point canvasOrigin)
        {
            if (state.PendantImage == null ||
                state.PendantDrawSize.Width <= 0.0f ||
                state.PendantDrawSize.Height <= 0.0f)
            {
                return;
            }

            // Restore in the finally block undoes the translate and rotate, so they do not leak
            // into later drawing on the same Graphics.
            GraphicsState gfxState = graphics.Save();
            try
            {
                graphics.TranslateTransform(
                    state.PendantX - canvasOrigin.X,
                    state.PendantY - canvasOrigin.Y);
                // Graphics rotates in degrees; e.g. 0.5 rad becomes about 28.65 degrees.
                graphics.RotateTransform((float)(state.PendantAngleRadians * 180.0 / Math.PI));
                SizeF size = state.PendantDrawSize;
                PointF anchor = state.PendantAnchorOffset;
                // The origin is now the pivot. Centring the image on it and subtracting the anchor
                // offset makes the rotation swing the image around the pivot.
                graphics.DrawImage(
                    state.PendantImage,
                    -size.Width * 0.5f - anchor.X,
                    -size.Height * 0.5f - anchor.Y,
                    size.Width,
                    size.Height);
            }
            finally
            {
                graphics.Restore(gfxState);
            }
        }

        /// <summary>
        /// Draws the rope texture once per point pair, stretched along the segment and trimmed of
        /// its end rows. Each segment is lengthened past its joints so neighbours overlap, and
        /// positions and lengths are snapped to half pixels.
        /// </summary>
        private static void DrawRopeTextureSegments(
            Graphics graphics,
            ObsPendantRenderState state,
            Point canvasOrigin)
        {
            Image segment = state.RopeSegmentImage;
            PointF[] points = state.RopePoints;
            if (segment == null || points == null || points.Length < 2)
            {
                return;
            }

            // Sets how many rows are cut from each end of the texture: at most 4, and for any
            // height of at least 1 at least one row is kept. A 20-pixel texture loses 4 per end
            // and uses 12 rows. A 5-pixel texture loses (5-1)/2 = 2 per end, leaving 1.
            int capPixels = Math.Min(RopeSegmentJointTrimPixels, Math.Max(0, (segment.Height - 1) / 2));
            Rectangle sourceRect = new Rectangle(
                0,
                capPixels,
                segment.Width,
                segment.Height - capPixels * 2);
            for (int i = 1; i < points.Length; ++i)
            {
                float startX = points[i - 1].X - canvasOrigin.X;
                float startY = points[i - 1].Y - canvasOrigin.Y;
                float endX = points[i].X - canvasOrigin.X;
                float endY = points[i].Y - canvasOrigin.Y;
                float dx = endX - startX;
                float dy = endY - startY;
                float length = (float)Math.Sqrt(dx * dx + dy * dy);
                // Segments of half a pixel or less are skipped. The next segment still starts from
                // this one's end point.
                if (length <= 0.5f)
                {
                    continue;
                }

                // Extend each segment a little past its joints, more where the
                // rope bends, so neighbouring segments overlap.
                float lowerJointOverlap = i > 1
                    ? SnapRopeDrawValue(RopeSegmentJointOverlapPixels + GetRopeBendOverlap(points, i - 1))
                    : 0.0f;
                // The first segment gets no lower overlap and the last no upper one, so the rope
                // does not grow past its end points. Example: a straight joint gives 2.25 + 0,
                // which snaps to 2.0 because Math.Round sends 4.5 to the even 4.
                float upperJointOverlap = i < points.Length - 1
                    ? SnapRopeDrawValue(RopeSegmentJointOverlapPixels + GetRopeBendOverlap(points, i))
                    : 0.0f;
                // Only the start moves back along the unit direction. Adding both overlaps to the
                // length carries the end forward by the upper overlap.
                float inverseLength = 1.0f / length;
                float overlapDirectionX = dx * inverseLength;
                float overlapDirectionY = dy * inverseLength;
                startX -= overlapDirectionX * lowerJointOverlap;
                startY -= overlapDirectionY * lowerJointOverlap;
                length += lowerJointOverlap + upperJointOverlap;

                startX = SnapRopeDrawValue(startX);
                startY = SnapRopeDrawValue(startY);
                length = Math.Max(1.0f, SnapRopeDrawValue(length));

                // Subtracting 90 degrees turns the texture's vertical axis onto the segment, so
                // the image height runs from start toward end. A segment pointing straight down,
                // at 90 degrees, needs no turn.
                float angle = (float)(Math.Atan2(dy, dx) * 180.0 / Math.PI) - 90.0f;
                GraphicsState gfxState = graphics.Save();
                try
                {
                    graphics.TranslateTransform(startX, startY);
                    graphics.RotateTransform(angle);
                    // The texture keeps its own pixel width, centred on the segment line. Its
                    // height becomes the overlapped length, so the trimmed source rows are
                    // stretched to fit.
                    float drawnWidth = SnapRopeDrawValue(segment.Width);
                    RectangleF destinationRect = new RectangleF(
                        SnapRopeDrawValue(-drawnWidth * 0.5f),
                        0.0f,
                        Math.Max(1.0f, drawnWidth),
                        length);
                    graphics.DrawImage(
                        segment,
                        destinationRect,
                        sourceRect,
                        GraphicsUnit.Pixel);
                }
                finally
                {
                    graphics.Restore(gfxState);
                }
            }
        }

        /// <summary>
        /// Trim and overlap sizes are in canvas pixels. RopeSegmentPixelSnap is the grid
        /// SnapRopeDrawValue rounds to.
        /// </summary>
        private const int RopeSegmentJointTrimPixels = 4;
        private const float RopeSegmentJointOverlapPixels = 2.25f;
        private const float RopeSegmentBendOverlapPixels = 1.5f;
        private const float RopeSegmentPixelSnap = 0.5f;

        /// <summary>
        /// Rounds to the nearest multiple of 0.5 using Math.Round's default midpoint-to-even rule,
        /// so 2.3 becomes 2.5 and 2.25 becomes 2.0. NaN or infinity becomes 0, so such a value
        /// never reaches the transform.
        /// </summary>
        private static float SnapRopeDrawValue(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return 0.0f;
            }

            return (float)(Math.Round(value / RopeSegmentPixelSnap) * RopeSegmentPixelSnap);
        }

        /// <summary>
        /// Gives extra overlap at interior joint jointIndex that grows with the turn between the
        /// segments on either side, as (1 - cos) / 2 * 1.5. A straight joint adds 0, a right angle
        /// 0.75 and a full reversal 1.5. End points and near-zero neighbours add 0.
        /// </summary>
        private static float GetRopeBendOverlap(PointF[] points, int jointIndex)
        {
            if (points == null || jointIndex <= 0 || jointIndex >= points.Length - 1)
            {
                return 0.0f;
            }

            float previousDx = points[jointIndex].X - points[jointIndex - 1].X;
            float previousDy = points[jointIndex].Y - points[jointIndex - 1].Y;
            float nextDx = points[jointIndex + 1].X - points[jointIndex].X;
            float nextDy = points[jointIndex + 1].Y - points[jointIndex].Y;
            float previousLength = (float)Math.Sqrt(previousDx * previousDx + previousDy * previousDy);
            float nextLength = (float)Math.Sqrt(nextDx * nextDx + nextDy * nextDy);
            if (previousLength <= 0.001f || nextLength <= 0.001f)
            {
                return 0.0f;
            }

            float cosine = (previousDx * nextDx + previousDy * nextDy) / (previousLength * nextLength);
            // Float error can push the ratio slightly outside -1..1. Clamping keeps the result
            // within 0..1.5.
            cosine = Math.Max(-1.0f, Math.Min(1.0f, cosine));
            return (1.0f - cosine) * 0.5f * RopeSegmentBendOverlapPixels;
        }
    }

    /// <summary>
    /// Owns a background STA thread that runs the capture form's message loop. Other threads hand
    /// it render states, which are posted to that thread with BeginInvoke. syncRoot guards form,
    /// disposed and framePending, and framePending allows one queued state at a time, so states
    /// sent while one is in flight are dropped.
    /// </summary>
    internal sealed class ObsCaptureHost : IDisposable
    {
        /// <summary>
        /// Invoked on the capture thread when the form's loop ends without Dispose having been
        /// called.
        /// </summary>
        private readonly Action closedCallback;
        private System.Threading.Thread thread;
        private ObsCaptureForm form;
        private bool disposed;
        private bool framePending;
        private readonly System.Threading.AutoResetEvent readyEvent = new System.Threading.AutoResetEvent(false);
        private readonly object syncRoot = new object();

        public ObsCaptureHost(Action closedCallback)
        {
            this.closedCallback = closedCallback;
        }

        /// <summary>
        /// Does nothing once a thread exists. Waits up to one second for the thread to publish its
        /// form. After a timeout Start returns anyway, and frames are refused until the form is
        /// ready.
        /// </summary>
        public void Start()
        {
            if (thread != null)
            {
                return;
            }

            thread = new System.Threading.Thread(ThreadMain);
            thread.IsBackground = true;
            thread.Name = "Game Capture Output";
            // WinForms forms and their message loop need a single-threaded apartment.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            readyEvent.WaitOne(1000);
        }

        /// <summary>
        /// Never blocks. The state is dropped when the host is disposed, the form is not ready, or
        /// the previous state has not been applied yet. The posted delegate runs on the capture
        /// thread and clears framePending in finally, so an exception from the form does not stop
        /// later frames.
        /// </summary>
        public void SetRenderState(ObsPendantRenderState renderState)
        {
            if (renderState == null)
            {
                return;
            }

            ObsCaptureForm targetForm;
            lock (syncRoot)
            {
                if (disposed || framePending || form == null || form.IsDisposed || !form.IsHandleCreated)
                {
                    return;
                }

                targetForm = form;
                framePending = true;
            }

            try
            {
                targetForm.BeginInvoke(new Action(delegate
                {
                    try
                    {
                        if (!targetForm.IsDisposed)
                        {
                            targetForm.SetRenderState(renderState);
                        }
                    }
                    finally
                    {
                        MarkFrameComplete();
                    }
                }));
            }
            catch
            {
                // If posting fails, for example because the handle went away after the check, the
                // delegate will never run. The pending flag is therefore cleared here.
                MarkFrameComplete();
            }
        }

        /// <summary>
        /// Uses the same test as SetRenderState, so callers can skip building a state that would be
        /// dropped. The answer can change before the next call, and SetRenderState checks again.
        /// </summary>
        public bool CanAcceptFrame
        {
            get
            {
                lock (syncRoot)
                {
                    return !disposed &&
                        !framePending &&
                        form != null &&
                        !form.IsDisposed &&
                        form.IsHandleCreated;
                }
            }
        }

        /// <summary>
        /// Marks the host disposed and unpublishes the form under the lock. It then asks the form's
        /// own thread to close the form, which ends Application.Run through FormClosed. A second
        /// call returns at once, and exceptions from posting are swallowed.
        /// </summary>
        public void Dispose()
        {
            ObsCaptureForm targetForm;
            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                targetForm = form;
                form = null;
            }

            if (targetForm != null && !targetForm.IsDisposed)
            {
                try
                {
                    targetForm.BeginInvoke(new Action(delegate
                    {
                        if (!targetForm.IsDisposed)
                        {
                            targetForm.Close();
                        }
                    }));
                }
                catch
                {
                }
            }
        }

        private void ThreadMain()
        {
            try
            {
                // The form is created on this thread so its handle and messages belong here. The
                // using disposes it when the loop ends, or at once when Dispose came first.
                using (ObsCaptureForm captureForm = new ObsCaptureForm())
                {
                    captureForm.FormClosed += CaptureForm_FormClosed;
                    // The handle is made before the form is published, so a Dispose right after
                    // Start can already post the close that the message loop below runs.
                    IntPtr handle = captureForm.Handle;
                    // If Dispose ran before the form was published, the form is never run.
                    bool shouldRun;
                    lock (syncRoot)
                    {
                        shouldRun = !disposed;
                        if (shouldRun)
                        {
                            form = captureForm;
                        }
                    }

                    // Signalled before the early return as well, so Start does not wait the full
                    // second.
                    readyEvent.Set();

                    if (!shouldRun)
                    {
                        return;
                    }

                    System.Windows.Forms.Application.Run(captureForm);
                }
            }
            finally
            {
                // Runs even if creating the form throws. It clears the published form and the
                // pending flag, and sets readyEvent again so Start cannot stay blocked.
                // closedCallback fires only when the loop ended without Dispose.
                lock (syncRoot)
                {
                    form = null;
                    framePending = false;
                }

                readyEvent.Set();
                if (!disposed && closedCallback != null)
                {
                    closedCallback();
                }
            }
        }

        /// <summary>
        /// Ends this thread's message loop when the form closes, letting ThreadMain reach its
        /// cleanup.
        /// </summary>
        private void CaptureForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            System.Windows.Forms.Application.ExitThread();
        }

        /// <summary>
        /// Called from the posted delegate on the capture thread or from SetRenderState's catch.
        /// Either way it reopens the slot for the next frame.
        /// </summary>
        private void MarkFrameComplete()
        {
            lock (syncRoot)
            {
                framePending = false;
            }
        }
    }
}
