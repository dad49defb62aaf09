/*
 * Shows pendant render states in a click-through, topmost WPF window that spans the whole virtual
 * screen. The window sizes itself in device-independent units from the virtual screen's pixel
 * bounds and its DPI scale, then passes that scale and origin to its single
 * WpfPendantOverlayVisual. SetState stores the state on the visual, converts System.Drawing images
 * to frozen BitmapSources only when the image reference changes, and invalidates. OnRender then
 * redraws the rope and then the pendant into a child DrawingVisual. Pixel positions from the state
 * are mapped to DIPs, and pendant size and position are snapped to whole device pixels.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinForms = System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    public sealed class WpfPendantOverlayWindow : Window
    {
        /// <summary>
        /// These are Win32 extended styles. They make the window pass mouse input through, treat it
        /// as a tool window kept off the Alt+Tab list, and stop it taking activation.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private readonly WpfPendantOverlayVisual overlayVisual;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The bounds start from SystemParameters in DIPs and are recomputed from pixel bounds once
        /// the handle exists. Nearest-neighbour scaling and aliased edges keep images hard-edged.
        /// </summary>
        public WpfPendantOverlayWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = Math.Max(1.0, SystemParameters.VirtualScreenWidth);
            Height = Math.Max(1.0, SystemParameters.VirtualScreenHeight);
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            overlayVisual = new WpfPendantOverlayVisual();
            Content = overlayVisual;
            SourceInitialized += WpfPendantOverlayWindow_SourceInitialized;
        }

        public void SetState(ObsPendantRenderState state)
        {
            overlayVisual.SetState(state);
        }

        /// <summary>
        /// Drops the visual's references when the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            overlayVisual.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Needs the Win32 handle, which exists from SourceInitialized on. The current extended
        /// style is ORed in, so flags WPF already set for this transparent window are kept.
        /// </summary>
        private void WpfPendantOverlayWindow_SourceInitialized(object sender, EventArgs e)
        {
            UpdateWindowBoundsForCurrentDpi();

            IntPtr handle = new WindowInteropHelper(this).Handle;
            int style = GetWindowLong(handle, GWL_EXSTYLE);
            SetWindowLong(
                handle,
                GWL_EXSTYLE,
                style | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        }

        /// <summary>
        /// Converts the virtual screen's pixel rectangle to DIPs with this window's DPI scale.
        /// Example: a virtual screen at x = -1920, 3840 pixels wide, at scale 1.5 gives Left -1280
        /// and Width 2560. The 0.001 floor avoids division by zero.
        /// </summary>
        private void UpdateWindowBoundsForCurrentDpi()
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            System.Drawing.Rectangle screen = WinForms.SystemInformation.VirtualScreen;
            double scaleX = Math.Max(0.001, dpi.DpiScaleX);
            double scaleY = Math.Max(0.001, dpi.DpiScaleY);
            Left = screen.Left / scaleX;
            Top = screen.Top / scaleY;
            Width = Math.Max(1.0, screen.Width / scaleX);
            Height = Math.Max(1.0, screen.Height / scaleY);
            overlayVisual.ConfigureCoordinateTransform(scaleX, scaleY, screen.Left, screen.Top);
        }
    }

    /// <summary>
    /// Hosts one DrawingVisual as its only visual child and refills it whenever InvalidateVisual
    /// leads to OnRender. It holds the latest state, the DPI scale and virtual-screen origin, and
    /// the converted image sources.
    /// </summary>
    internal sealed class WpfPendantOverlayVisual : FrameworkElement, IDisposable
    {
        private readonly DrawingVisual visual;
        private readonly VisualCollection visuals;
        private ObsPendantRenderState state;
        private BitmapSource pendantSource;
        private BitmapSource ropeSource;
        private System.Drawing.Image pendantImage;
        private System.Drawing.Image ropeImage;
        /// <summary>
        /// Until ConfigureCoordinateTransform runs, the origin is 0 and the scale 1.0, so state
        /// pixels map one to one onto DIPs.
        /// </summary>
        private double virtualScreenLeftPixels;
        private double virtualScreenTopPixels;
        private double dpiScaleX = 1.0;
        private double dpiScaleY = 1.0;

        /// <summary>
        /// VisualChildrenCount and GetVisualChild expose the DrawingVisual to WPF so it is
        /// rendered.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        public WpfPendantOverlayVisual()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            visual = new DrawingVisual();
            visuals = new VisualCollection(this);
            visuals.Add(visual);
        }

        /// <summary>
        /// The state is kept by reference and read again at each render. Image sources are
        /// refreshed before the invalidate, so the next render sees images that match the state.
        /// </summary>
        public void SetState(ObsPendantRenderState nextState)
        {
            state = nextState;
            UpdateImageSources(nextState);
            InvalidateVisual();
        }

        public void ConfigureCoordinateTransform(
            double scaleX,
            double scaleY,
            double screenLeftPixels,
            double screenTopPixels)
        {
            dpiScaleX = Math.Max(0.001, scaleX);
            dpiScaleY = Math.Max(0.001, scaleY);
            virtualScreenLeftPixels = screenLeftPixels;
            virtualScreenTopPixels = screenTopPixels;
            InvalidateVisual();
        }

        public void Dispose()
        {
            state = null;
            pendantSource = null;
            ropeSource = null;
            pendantImage = null;
            ropeImage = null;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        /// <summary>
        /// Draws nothing into the supplied context. Instead it replaces the child DrawingVisual's
        /// content, which RenderOpen starts empty each time.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            using (DrawingContext context = visual.RenderOpen())
            {
                DrawRope(context);
                DrawPendant(context);
            }
        }

        /// <summary>
        /// Without a texture the rope is a straight polyline through every point, stroked with the
        /// default pen. Unlike the GDI+ renderer, it draws no spline.
        /// </summary>
        private void DrawRope(DrawingContext context)
        {
            if (state == null || state.RopePoints == null || state.RopePoints.Length < 2)
            {
                return;
            }

            if (ropeSource != null)
            {
                DrawTexturedRope(context);
                return;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(ToPoint(state.RopePoints[0]), false, false);
                for (int i = 1; i < state.RopePoints.Length; ++i)
                {
                    geometryContext.LineTo(ToPoint(state.RopePoints[i]), true, true);
                }
            }

            geometry.Freeze();
            context.DrawGeometry(null, CreateDefaultRopePen(), geometry);
        }

        /// <summary>
        /// Alpha is carried over along with RGB. Color.Empty, or no state, gives opaque gray
        /// 70,70,70. Brush and pen are frozen, so they cannot be changed afterwards.
        /// </summary>
        private Pen CreateDefaultRopePen()
        {
            System.Drawing.Color color = state == null || state.DefaultRopeColor.IsEmpty
                ? System.Drawing.Color.FromArgb(70, 70, 70)
                : state.DefaultRopeColor;
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(
                color.A,
                color.R,
                color.G,
                color.B));
            Pen pen = new Pen(brush, 3.0);
            brush.Freeze();
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Each segment gets the full texture stretched over its length. Unlike
        /// DrawRopeTextureSegments, there is no end-row trim, joint overlap or half-pixel snapping.
        /// </summary>
        private void DrawTexturedRope(DrawingContext context)
        {
            if (state == null || state.RopePoints == null || state.RopePoints.Length < 2 || ropeSource == null)
            {
                return;
            }

            // The texture's pixel width is divided by the DPI scale, so the drawn width follows
            // the texture's pixel size whatever resolution the image file records.
            double width = Math.Max(1.0, ropeSource.PixelWidth / dpiScaleX);
            for (int i = 1; i < state.RopePoints.Length; ++i)
            {
                Point start = ToPoint(state.RopePoints[i - 1]);
                Point end = ToPoint(state.RopePoints[i]);
                double dx = end.X - start.X;
                double dy = end.Y - start.Y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                if (length <= 0.5)
                {
                    continue;
                }

                // Minus 90 degrees aligns the texture's height with the segment, as in the GDI+
                // renderer. Both pushes are popped after each draw, so transforms do not
                // accumulate across segments.
                double angle = Math.Atan2(dy, dx) * 180.0 / Math.PI - 90.0;
                context.PushTransform(new TranslateTransform(start.X, start.Y));
                context.PushTransform(new RotateTransform(angle));
                context.DrawImage(ropeSource, new Rect(-width * 0.5, 0.0, width, length));
                context.Pop();
                context.Pop();
            }
        }

        /// <summary>
        /// Translates to the snapped pivot, rotates about it, and draws the image centred minus the
        /// anchor offset, matching the GDI+ layout but in DIPs.
        /// </summary>
        private void DrawPendant(DrawingContext context)
        {
            if (state == null ||
                pendantSource == null ||
                state.PendantDrawSize.Width <= 0.0f ||
                state.PendantDrawSize.Height <= 0.0f)
            {
                return;
            }

            // Sizes arrive in pixels, are rounded to whole pixels, then converted to DIPs.
            // Example: 31.6 at scale 1.25 becomes 32 pixels, which is 25.6 DIPs.
            Size pendantSize = new Size(
                SnapLength(state.PendantDrawSize.Width, dpiScaleX),
                SnapLength(state.PendantDrawSize.Height, dpiScaleY));
            // The anchor offset is rounded to whole pixels with no 1-pixel floor: it may be zero
            // or negative.
            Point drawTopLeft = new Point(
                -pendantSize.Width * 0.5 - Math.Round(state.PendantAnchorOffset.X) / dpiScaleX,
                -pendantSize.Height * 0.5 - Math.Round(state.PendantAnchorOffset.Y) / dpiScaleY);
            Point pendantLocation = SnapPoint(ToScreenPoint(state.PendantX, state.PendantY));
            context.PushTransform(new TranslateTransform(
                pendantLocation.X,
                pendantLocation.Y));
            context.PushTransform(new RotateTransform(state.PendantAngleRadians * 180.0 / Math.PI));
            context.DrawImage(pendantSource, new Rect(drawTopLeft, pendantSize));
            context.Pop();
            context.Pop();
        }

        private Point ToPoint(System.Drawing.PointF point)
        {
            return ToScreenPoint(point.X, point.Y);
        }

        /// <summary>
        /// Example: x = 100 with the virtual screen's left at -1920 and scale 1.5 gives (100 +
        /// 1920) / 1.5, about 1346.67 DIPs.
        /// </summary>
        private Point ToScreenPoint(double x, double y)
        {
            return new Point(
                (x - virtualScreenLeftPixels) / dpiScaleX,
                (y - virtualScreenTopPixels) / dpiScaleY);
        }

        /// <summary>
        /// Rounds a DIP point to the nearest device pixel. For example, 10.3 DIPs at scale 1.5 is
        /// 15.45 pixels, which rounds to 15 and maps back to 10.0 DIPs.
        /// </summary>
        private Point SnapPoint(Point point)
        {
            return new Point(
                Math.Round(point.X * dpiScaleX) / dpiScaleX,
                Math.Round(point.Y * dpiScaleY) / dpiScaleY);
        }

        /// <summary>
        /// Never less than one device pixel: a value that rounds to 0 still gives 1 / scale DIPs.
        /// </summary>
        private double SnapLength(double valuePixels, double scale)
        {
            return Math.Max(1.0 / Math.Max(0.001, scale), Math.Round(valuePixels) / Math.Max(0.001, scale));
        }

        /// <summary>
        /// Converts only when the Image reference differs from the one last seen, so passing the
        /// same instance every frame costs no conversion. A null image sets the matching source to
        /// null.
        /// </summary>
        private void UpdateImageSources(ObsPendantRenderState nextState)
        {
            if (nextState == null)
            {
                return;
            }

            if (!object.ReferenceEquals(pendantImage, nextState.PendantImage))
            {
                pendantImage = nextState.PendantImage;
                pendantSource = ConvertImageToBitmapSource(pendantImage);
            }

            if (!object.ReferenceEquals(ropeImage, nextState.RopeSegmentImage))
            {
                ropeImage = nextState.RopeSegmentImage;
                ropeSource = ConvertImageToBitmapSource(ropeImage);
            }
        }

        /// <summary>
        /// Redraws the image into a premultiplied 32-bit bitmap with SourceCopy, so source pixels
        /// overwrite the cleared background instead of blending with it. The locked memory then
        /// matches WPF's Pbgra32 layout.
        /// </summary>
        private BitmapSource ConvertImageToBitmapSource(System.Drawing.Image image)
        {
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                return null;
            }

            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(
                image.Width,
                image.Height,
                System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    graphics.Clear(System.Drawing.Color.Transparent);
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }

                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                    rect,
                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                try
                {
                    // The source keeps the image's own resolution, which is why DrawTexturedRope
                    // works from PixelWidth. UnlockBits runs in finally even if Create throws, and
                    // Freeze makes the source immutable so it can be used from other threads.
                    BitmapSource source = BitmapSource.Create(
                        bitmap.Width,
                        bitmap.Height,
                        image.HorizontalResolution,
                        image.VerticalResolution,
                        PixelFormats.Pbgra32,
                        null,
                        data.Scan0,
                        data.Stride * bitmap.Height,
                        data.Stride);
                    source.Freeze();
                    return source;
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }
    }

}
