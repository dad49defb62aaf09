/*
 * Builds the loader window and readies every animation and control before it is shown. The
 * constructor first settles whether this is a preview run, then applies fonts and text, picks the
 * tray icon, and loads all images through LoadGifResource. That method tries a file picked for the
 * preview, then an embedded APNG stream, then the resource manager. Timers, sliders and rope
 * physics values come from the preview options when present and from saved settings otherwise.
 * Decoded APNG animations are kept in _apngAnimationsByImage, keyed by their first-frame bitmap,
 * for per-frame delays and disposal. Objects made for preview images are tracked in
 * previewOwnedObjects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Point = System.Drawing.Point;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills a BITMAP struct from a GDI object handle; SetLastError lets the caller read the
        /// Win32 error code after a failed call.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern int GetObject(IntPtr hgdiobj, int cbBuffer, out BITMAP lpvObject);

        /// <summary>
        /// Marks the process as DPI aware, so Windows reports physical pixels instead of scaling
        /// the window's bitmaps.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// With AutoScaleMode.None, this is set as AutoScaleDimensions so the designer layout keeps
        /// its pixel sizes at every DPI.
        /// </summary>
        private const float DefaultDpi = 96f;

        private Image bgImage;
        /// <summary>
        /// Taken from the saved SwitchState in a normal run; it stays false in preview mode.
        /// </summary>
        private bool switchOn = false; 
        private NotifyIcon SimpleMousePendantLoader;
        /// <summary>
        /// True only in a normal run where the switch is on and the startup-hidden argument was
        /// passed; allowMainWindowVisible is its inverse.
        /// </summary>
        private bool startHiddenToTray = false;
        private bool allowMainWindowVisible = true;
        /// <summary>
        /// True only when preview options exist and the caller asked for a preview run; options
        /// without runAsPreview still customise a normal run.
        /// </summary>
        private readonly bool previewMode = false;
        private readonly Form1PreviewOptions previewOptions;

        /// <summary>
        /// Frame indexes into four-frame switch sprites: frame 0 is the on look and frame 3 the off
        /// look.
        /// </summary>
        private int animFrameEnable = 3;
        private int animFramePendant = 3;

        private float ropeAnchorOffsetX = 10f;
        private float ropeAnchorOffsetY = 17.8f;
        private bool useCursorAnchorRatio = true;
        private readonly Dictionary<Button, Image> cursorButtonNormalImages = new Dictionary<Button, Image>();
        private readonly Dictionary<Button, Image> cursorButtonPressedImages = new Dictionary<Button, Image>();
        private readonly Timer cursorSwitchAnimationTimer = new Timer();
        private readonly Bitmap cursorSwitchAnimationSprite = Properties.Resources.Cursor_Switch_Animation;
        private int lastRenderedCursorSize = -1;
        private int cursorPackSourceSize = -1;
        private float pendantAnchorOffsetX = 17.8f;
        private float pendantAnchorOffsetY = 11.8f;
        private bool usePendantAnchorRatio = false;
        /// <summary>
        /// Bitmaps, streams and APNG animations made for preview images are added here. A
        /// MemoryStream passed to Image.FromStream must stay open as long as the image exists.
        /// </summary>
        private readonly List<IDisposable> previewOwnedObjects = new List<IDisposable>();
        private string previewLinkBiliUrl = "";
        private string previewLinkXUrl = "";
        private string previewLinkDownloadUrl = "";
        Timer btnTimerClose = new Timer();
        Bitmap closeSprite = Properties.Resources.NoButton;

        Timer loaderScaleTimer = new Timer();
        private float loaderUiScale = 1f;
        /// <summary>
        /// Keyed by control; filled when the base layout is captured at the end of setup.
        /// </summary>
        private readonly Dictionary<Control, LoaderScaleState> loaderScaleStates = new Dictionary<Control, LoaderScaleState>();
        private Size loaderScaleBaseFormSize = Size.Empty;

        Image _gif1;
        Image _gif2;
        Image _gif3;
        Image _gifDizzy;
        Image _gifLeftDown;
        Image _gifRightDown;
        private Image ropeSegmentImage;
        Image _gifNormal;
        Image _gifHit;

        Timer btnTimerEnable = new Timer();
        Bitmap enableSprite = Properties.Resources.SelectedState;

        private bool pendantVisible = true;
        Timer btnTimerPendant = new Timer();
        Bitmap pendantSwitchSprite = Properties.Resources.SelectedState;

        Timer _gifTimer = new Timer();
        Timer dizzinessCheckTimer = new Timer();
        Point lastMousePos = new Point(0, 0);
        List<int> moveDistances = new List<int>();
        private readonly object overlayRenderResourceSync = new object();
        private readonly List<IDisposable> obsDeferredRenderDisposables = new List<IDisposable>();
        private readonly Dictionary<Image, Bitmap> obsPendantImageCopies = new Dictionary<Image, Bitmap>();
        private readonly Dictionary<Image, Bitmap> obsRopeSegmentImageCopies = new Dictionary<Image, Bitmap>();
        private int _overlayCanvasSize = 512;
        private Color _overlayTransparentKey = Color.FromArgb(1, 2, 3);
        private Stopwatch physicsClock = new Stopwatch();

        /// <summary>
        /// Fallback frame delay in milliseconds, used by GetAnimationFrameDelayMs when neither the
        /// APNG nor the config gives a delay.
        /// </summary>
        int GIF_FRAME_DELAY = 100;
        int GIF_STATE2_DELAY = 5000;
        int GIF_STATE3_DELAY = 10000;

        int _imageSize = 48;
        /// <summary>
        /// Default rope physics values. A preview run overrides gravity, spring, damping and ball
        /// mass, and REST_LEN always comes from the options or the saved settings.
        /// </summary>
        float GRAVITY = 14300f;
        float SPRING_K = 760f;
        float SPRING_DAMP = 28f;
        float REST_LEN = 100f;
        float massNode = 1.0f;
        float massBall = 19.2f;
        /// <summary>
        /// Default cursor anchor ratios; preview options replace them when present.
        /// </summary>
        float cursorAnchorRatioX = 0.46875f;
        float cursorAnchorRatioY = 0.625f;
        string cursorAnchorSettingsXml = "";
        float pendantAnchorRatioX = 0.5f;
        float pendantAnchorRatioY = 0.5f;
        bool animationLoopEnabled = true;
        string animationLoopSettingsXml = "";
        Color defaultRopeColor = Color.FromArgb(70, 70, 70);
        int ropeSegmentCount = 6;
        int constraintIterations = 10;
        Point _cursorSnapshotPoint = new Point(0, 0);

        IntPtr _cursorScaleHandle = IntPtr.Zero;
        int _cursorScaleBaseSize = 32;
        int _cursorScaleDpiX = 96;
        int _cursorScaleDpiY = 96;
        int? _loaderAppliedCursorBaseSize = null;
        float _cursorScaleX = 1f;
        float _cursorScaleY = 1f;
        PointF _cursorHotspotBase = new PointF(15f, 20f);
        string _cachedWindowClassName = "";
        IntPtr _cachedWindowClassHandle = IntPtr.Zero;
        /// <summary>
        /// These lookups ignore case, so state keys such as "Normal" and "normal" hit the same
        /// entry.
        /// </summary>
        private readonly Dictionary<string, CursorAnchorRuntimeSetting> cursorAnchorSettingsByState = new Dictionary<string, CursorAnchorRuntimeSetting>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CursorAnchorRuntimeSetting> customCursorAnchorSettingsByState = new Dictionary<string, CursorAnchorRuntimeSetting>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CursorAnchorRuntimeSetting> cursorImagePresetAnchorSettingsByState = new Dictionary<string, CursorAnchorRuntimeSetting>(StringComparer.OrdinalIgnoreCase);
        private Timer loaderToolTipTimer = new Timer();
        private readonly Dictionary<Control, string> loaderToolTipTexts = new Dictionary<Control, string>();
        private bool smoothOverlayEnabled = true;
        private bool hitInputEnabled = true;
        private readonly Dictionary<string, bool> animationLoopSettingsBySlot = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        float OffsetNormal = 15f;
        float OffsetHand = 22f;
        float OffsetCross = 10f;
        float OffsetWait = 5f;
        float OffsetSizeNS = 2f;
        float OffsetSizeWE = 2f;
        float OffsetSizeNWSE = 3f;
        float OffsetSizeNESW = 3f;
        float OffsetNo = 12f;
        float OffsetDrag = 3f;
        float HangOffsetY = 20f;

        Timer _escResetTimer = new Timer();
        Random _hitRandom = new Random();

        /// <summary>
        /// Maps a cursor-state key to its image. A missing resource maps to _gifNormal, so a lookup
        /// on a registered key never yields null unless _gifNormal is null too.
        /// </summary>
        Dictionary<string, Image> _cursorGifMap = new Dictionary<string, Image>();
        /// <summary>
        /// The key is the first-frame bitmap that LoadApngImageFromBytes returns, which lets code
        /// holding only an Image find its decoded APNG frames.
        /// </summary>
        private readonly Dictionary<Image, ApngAnimation> _apngAnimationsByImage = new Dictionary<Image, ApngAnimation>();

        Dictionary<string, GifConfig> _gifConfigs = new Dictionary<string, GifConfig>();

        private PendantPhysicsEngineKind activePendantPhysicsEngine = PendantPhysicsEngineKind.Engine3;

        internal Form1(Form1PreviewOptions previewOptions, bool runAsPreview)
        {
            this.previewOptions = previewOptions;
            // Both conditions are needed, so runAsPreview without options still runs as a normal
            // loader.
            previewMode = previewOptions != null && runAsPreview;
            // Scaling is switched off before InitializeComponent so the designer's sizes are never
            // rescaled; the fixed pixel UI below depends on that.
            AutoScaleMode = AutoScaleMode.None;
            AutoScaleDimensions = new SizeF(DefaultDpi, DefaultDpi);
            this.InitializeComponent();
            // Either the system fonts are used or AppFonts applies its own fonts, at a factor of
            // 1.5 for the form; the context menu gets the same treatment either way.
            if (ShouldUseSystemFonts())
            {
                ApplyLoaderSystemFonts(this);
                ApplyLoaderSystemFonts(contextMenuStrip1);
            }
            else
            {
                AppFonts.Apply(this, 1.5f);
                AppFonts.Apply(contextMenuStrip1);
            }
            ApplyLoaderFixedPixelUi();
            Localization.ApplyForm1(this);
            // A preview window skips the session-ending hook, so closing a preview never touches
            // the saved session handling.
            if (!previewMode)
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
            
            SetProcessDPIAware(); 

            this.cursorloader.ContextMenuStrip = this.contextMenuStrip1;

            // The tray icon is looked up by name in the designer container; if it is not there,
            // cursorloader serves as the tray icon.
            if (components != null)
                this.SimpleMousePendantLoader = components.Components["SimpleMousePendantLoader"] as NotifyIcon;
            if (this.SimpleMousePendantLoader == null)
                this.SimpleMousePendantLoader = this.cursorloader;

            // A preview must not show tray icons or run background work alongside the real loader.
            if (previewMode)
            {
                this.cursorloader.Visible = false;
                if (this.SimpleMousePendantLoader != null)
                    this.SimpleMousePendantLoader.Visible = false;
                DisableBackgroundRunInPreview();
            }

            // Loop settings are loaded here, before any InitGifConfig call below; they are loaded
            // again later once all preview values are copied.
            if (previewOptions != null)
            {
                animationLoopEnabled = previewOptions.AnimationLoopEnabled;
                animationLoopSettingsXml = previewOptions.AnimationLoopSettingsXml ?? "";
            }
            LoadAnimationLoopSettings(animationLoopSettingsXml);
            // The saved switch state is ignored in preview. Example: SwitchState true with the
            // hidden argument gives startHiddenToTray true and allowMainWindowVisible false.
            switchOn = !previewMode && Properties.Settings.Default.SwitchState;
            startHiddenToTray = !previewMode && switchOn && HasStartupHiddenArgument();
            allowMainWindowVisible = !startHiddenToTray; 
            // Switch on shows frame 0 of the four-frame enable sprite and switch off shows frame
            // 3.
            animFrameEnable = switchOn ? 0 : 3;
            
            SetPictureBoxImage(picenable, GetFrame(enableSprite, 4, animFrameEnable));
            picenable.Image = GetFrame(enableSprite, 4, animFrameEnable);
            
            // _1 must load before InitCursorGifs, because the normal cursor image falls back to
            // _gif1.
            _gif1 = LoadGifResource("_1");
            _gif2 = LoadGifResource("_2");
            _gif3 = LoadGifResource("_3");
            _gifDizzy = LoadGifResource("dizziness");
            _gifLeftDown = LoadGifResource("leftdown");
            _gifRightDown = LoadGifResource("rightdown");
            // The rope segment image goes through PrepareRopeSegmentImage before use; a null
            // resource is passed on as is.
            ropeSegmentImage = PrepareRopeSegmentImage(LoadGifResource("RopeSegment"));
            InitCursorGifs();
            // Hit is registered with false as the third argument, while the gif1 to rightdown
            // configs and every cursor config get true.
            _gifHit = LoadGifResource("hit");
            InitGifConfig("hit", _gifHit, false);
            

            InitGifConfig("gif1", _gif1, true);
            InitGifConfig("gif2", _gif2, true);
            InitGifConfig("gif3", _gif3, true);
            InitGifConfig("dizzy", _gifDizzy, true);
            InitGifConfig("leftdown", _gifLeftDown, true);
            InitGifConfig("rightdown", _gifRightDown, true);
            // The active animation is chosen only after all configs exist, so the key from
            // GetDesiredGifKey can be found.
            SetActiveGif(GetDesiredGifKey());

            // A 16 ms tick, about 60 per second, is how often UpdateAllGifFrames runs; frame
            // timing is handled by GetAnimationFrameDelayMs.
            _gifTimer.Interval = 16; 
            _gifTimer.Tick += new EventHandler(UpdateAllGifFrames);
            _gifTimer.Start();

            // The button timers tick every 50 ms but are not started here; they only get their
            // handlers.
            btnTimerClose.Interval = 50;
            btnTimerClose.Tick += new EventHandler(BtnTimerClose_Tick);
            
            // The close button sprite has three frames, and frame 0 is its resting look.
            SetPictureBoxImage(picno, GetFrame(closeSprite, 3, 0));

            btnTimerEnable.Interval = 50;
            btnTimerEnable.Tick += new EventHandler(BtnTimerEnable_Tick);
            
            btnTimerPendant.Interval = 50;
            btnTimerPendant.Tick += new EventHandler(BtnTimerPendant_Tick);
            // The pendant switch starts off, showing frame 3 of its four-frame sprite.
            pendantVisible = false;
            animFramePendant = 3;
            if (btnPendantSwitch != null)
                btnPendantSwitch.Image = GetFrame(pendantSwitchSprite, 4, animFramePendant);

            // Checks the mouse movement for dizziness every 100 ms, using lastMousePos and
            // moveDistances.
            dizzinessCheckTimer.Interval = 100;
            dizzinessCheckTimer.Tick += new EventHandler(DizzinessCheckTimer_Tick);
            dizzinessCheckTimer.Start();
            
            // A MainWindow image from the preview or an embedded APNG wins over the built-in
            // background, and the form takes that image's size.
            bgImage = LoadGifResource("MainWindow") ?? Properties.Resources.MainWindow;
            this.Size = bgImage.Size;
            this.Main.Image = bgImage;

            this.AutoScaleMode = AutoScaleMode.None;
            // Moving picno into Drag_Panel turns its form coordinates into panel coordinates.
            // Example: picno at (300, 10) with the panel at Left 20, Top 0 ends at (280, 10).
            if (this.Drag_Panel != null && this.picno.Parent != this.Drag_Panel)
            {
                this.picno.Parent = this.Drag_Panel;
                this.picno.Location = new Point(this.picno.Location.X - this.Drag_Panel.Left, this.picno.Location.Y - this.Drag_Panel.Top);
            }
            // The designer wires only MouseDown; the drag itself follows the pointer here.
            this.Drag_Panel.MouseMove += new MouseEventHandler(Drag_Panel_MouseMove);
            ConfigureLoaderScaleButton();
            if (this.Main != null)
            {
                // Parenting to the Main picture box lets these controls draw over the background
                // image, not over the form behind it.
                this.picicon.Parent = this.Main;
                this.picenable.Parent = this.Main;
            }
            ApplyPreviewTextAndLinks();
            ApplyPreviewPicIcon();
            ApplyRuntimePackageWindowIcons();
            SetupPreviewDescriptionScrollBox();
            ConfigureCursorPackInstallButton();
            InitializePersistentCursorPackState();
            ConfigureHitInputToggle();
            ConfigureCursorPointToggle();
            ApplyCursorOnlyLoaderMode();
            BringLoaderControlsToFront();
            // Captured after every layout change above, so scaling later starts from the final
            // base positions.
            CaptureLoaderScaleBaseLayout();
            // Only a preview with a stored location overrides the start position; otherwise the
            // designer's StartPosition stays.
            if (previewMode && previewOptions.HasPreviewWindowLocation)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(previewOptions.PreviewWindowLeft, previewOptions.PreviewWindowTop);
            }
            // Preview sizes are at least 16. Example: ImageSize 8 becomes 16, while a normal run
            // uses the saved ImageSize as is.
            _imageSize = previewOptions != null ? Math.Max(16, previewOptions.ImageSize) : Properties.Settings.Default.ImageSize;
            // The slider reaches at least 150 but grows to fit larger sizes, and the value is
            // clamped into range. Example: size 200 sets Maximum to 200.
            trackBarSize.Maximum = Math.Max(150, _imageSize);
            trackBarSize.Value = Math.Max(trackBarSize.Minimum, Math.Min(trackBarSize.Maximum, _imageSize));
            imagesizenub.Text = _imageSize.ToString();
            // The handler is attached after the initial value is set, so setup does not fire a
            // size change.
            trackBarSize.ValueChanged += new EventHandler(trackBarSize_ValueChanged);

            // Preview rope lengths are at least 1; a normal run uses the saved RopeLength.
            REST_LEN = previewOptions != null ? Math.Max(1, previewOptions.RopeLength) : Properties.Settings.Default.RopeLength;
            if (previewOptions != null)
            {
                // Negative preview segment counts become 0.
                ropeSegmentCount = Math.Max(0, previewOptions.RopeSegments);
                defaultRopeColor = ParseRopeColorOrDefault(previewOptions.RopeColorHex);
                GRAVITY = (float)previewOptions.Gravity;
                SPRING_K = (float)previewOptions.SpringK;
                SPRING_DAMP = (float)previewOptions.SpringDamp;
                massBall = (float)previewOptions.MassBall;
                ropeAnchorOffsetX = previewOptions.RopeAnchorOffsetX;
                ropeAnchorOffsetY = previewOptions.RopeAnchorOffsetY;
                cursorAnchorRatioX = previewOptions.CursorAnchorRatioX;
                cursorAnchorRatioY = previewOptions.CursorAnchorRatioY;
                useCursorAnchorRatio = previewOptions.UseCursorAnchorRatio;
                pendantAnchorOffsetX = previewOptions.PendantAnchorOffsetX;
                pendantAnchorOffsetY = previewOptions.PendantAnchorOffsetY;
                // Pendant anchor ratios are clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0;
                // cursor ratios are copied without clamping.
                pendantAnchorRatioX = Clamp01(previewOptions.PendantAnchorRatioX);
                pendantAnchorRatioY = Clamp01(previewOptions.PendantAnchorRatioY);
                usePendantAnchorRatio = previewOptions.UsePendantAnchorRatio;
                animationLoopEnabled = previewOptions.AnimationLoopEnabled;
                animationLoopSettingsXml = previewOptions.AnimationLoopSettingsXml ?? "";
                // The loop settings are loaded again and RefreshGifLoopSettings reapplies them to
                // configs that already exist.
                LoadAnimationLoopSettings(animationLoopSettingsXml);
                RefreshGifLoopSettings();
                cursorAnchorSettingsXml = previewOptions.CursorAnchorSettingsXml ?? "";
            }
            // A blank anchor XML, which is always the case in a normal run here, resets the
            // runtime anchors instead of parsing.
            if (string.IsNullOrWhiteSpace(cursorAnchorSettingsXml))
                ResetCursorAnchorRuntimeSettings();
            else
                LoadCursorAnchorRuntimeSettings(cursorAnchorSettingsXml);
            InitializeCursorAnchorCoordinateToggleState();
            PreloadScaledGifFrames();
            ApplyRopeTextureLength();
            // With a rope texture the slider counts segments. Example: 6 segments gives range
            // 3..14, and 2 segments gives 0..10.
            if (ropeSegmentImage != null)
            {
                trackBarRope.Minimum = Math.Max(0, ropeSegmentCount - 3);
                trackBarRope.Maximum = Math.Max(trackBarRope.Minimum, ropeSegmentCount + 8);
            }
            else
            {
                // Without a texture the slider is a pixel length from 20 up to at least 150.
                // Example: REST_LEN 180.4 makes the maximum 181.
                trackBarRope.Minimum = 20;
                trackBarRope.Maximum = Math.Max(150, (int)Math.Ceiling(REST_LEN));
            }
            trackBarRope.Value = GetRopeTrackBarValue();
            UpdateRopeLengthLabel();
            // As with the size slider, the handler is attached only after the initial value is
            // set.
            trackBarRope.ValueChanged += new EventHandler(trackBarRope_ValueChanged);

            // pendantVisible is cleared earlier in this constructor, so the pendant starts here
            // only if a step in between set it to true.
            if (pendantVisible) StartMousePendant();

            // The one-second Escape reset timer is only wired here and not started.
            _escResetTimer.Interval = 1000;
            _escResetTimer.Tick += new EventHandler(_escResetTimer_Tick);
        }

        /// <summary>
        /// The normal image falls back to _gif1 when missing; every other cursor key then falls
        /// back to that normal image.
        /// </summary>
        private void InitCursorGifs()
        {
            _gifNormal = LoadGifResource("normal");
            if (_gifNormal == null) _gifNormal = _gif1;

            AddCursorGif("normal", "normal");
            AddCursorGif("help", "help");
            AddCursorGif("ibeam", "ibeam");
            AddCursorGif("hand", "hand");
            AddCursorGif("cross", "cross");
            AddCursorGif("wait", "wait");
            AddCursorGif("appstarting", "appstarting");
            AddCursorGif("sizens", "sizens");
            AddCursorGif("sizewe", "sizewe");
            AddCursorGif("sizenwse", "sizenwse");
            AddCursorGif("sizenesw", "sizenesw");
            AddCursorGif("no", "no");
            AddCursorGif("drag", "drag");
        }

        /// <summary>
        /// Stores the image in _cursorGifMap and also registers a "cursor_" + key config with
        /// looping set, so each cursor state has its own frame state.
        /// </summary>
        private void AddCursorGif(string key, string resourceName)
        {
            Image img = LoadGifResource(resourceName);
            _cursorGifMap[key] = img ?? _gifNormal;
            InitGifConfig("cursor_" + key, img ?? _gifNormal, true);
        }

        /// <summary>
        /// Tries three sources in order: the file picked for the preview, an embedded APNG, then
        /// the resource manager. A missing resource or an exception returns null, and callers pick
        /// a fallback.
        /// </summary>
        private Image LoadGifResource(string resourceName)
        {
            if (previewOptions != null)
            {
                Image previewImage = LoadPreviewImage(resourceName);
                if (previewImage != null) return previewImage;
            }

            Image apngImage = LoadEmbeddedApngResource(resourceName);
            if (apngImage != null) return apngImage;

            try
            {
                return Properties.Resources.ResourceManager.GetObject(resourceName) as Image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The stream is disposed in finally on every path, while the decoded animation keeps the
        /// bytes it needs; any decode error becomes null.
        /// </summary>
        private Image LoadEmbeddedApngResource(string resourceName)
        {
            Stream stream = null;
            try
            {
                stream = OpenEmbeddedOriginalResourceStream(resourceName);
                if (stream == null) return null;
                byte[] data = ReadAllBytes(stream);
                return LoadApngImageFromBytes(data);
            }
            catch
            {
                return null;
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
        }

        /// <summary>
        /// Returns the first manifest name, in manifest order, that ends with the name plus ".png"
        /// in any case. Example: "_1" matches a name ending in "._1.png".
        /// </summary>
        private Stream OpenEmbeddedOriginalResourceStream(string resourceName)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            string suffix = resourceName + ".png";
            for (int i = 0; i < resourceNames.Length; i++)
            {
                string name = resourceNames[i];
                if (!name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) continue;
                return assembly.GetManifestResourceStream(name);
            }
            return null;
        }

        private static byte[] ReadAllBytes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Only a decode with a usable first frame is kept; otherwise the animation is disposed and
        /// null is returned so the caller falls back to a static image.
        /// </summary>
        private Image LoadApngImageFromBytes(byte[] data)
        {
            ApngAnimation animation;
            if (!ApngDecoder.TryDecode(data, out animation)) return null;
            if (animation.Frames.Count == 0 || animation.Frames[0] == null || animation.Frames[0].Bitmap == null)
            {
                animation.Dispose();
                return null;
            }
            Image firstFrame = animation.Frames[0].Bitmap;
            _apngAnimationsByImage[firstFrame] = animation;
            return firstFrame;
        }

        /// <summary>
        /// Distinct makes sure an animation is disposed once even if several keys point to it; a
        /// failing Dispose is ignored so the rest still run.
        /// </summary>
        private void DisposeApngAnimations()
        {
            foreach (ApngAnimation animation in _apngAnimationsByImage.Values.Distinct())
            {
                try
                {
                    if (animation != null) animation.Dispose();
                }
                catch { }
            }
            _apngAnimationsByImage.Clear();
        }

        /// <summary>
        /// The APNG's own positive frame delay wins, then the config's delay list, then
        /// GIF_FRAME_DELAY. Example: CurrentFrame 7 with five delays clamps to index 4, and a
        /// stored 0 becomes 10 ms.
        /// </summary>
        private int GetAnimationFrameDelayMs(GifConfig config)
        {
            if (IsApngConfig(config))
            {
                int apngIndex = Math.Max(0, Math.Min(config.CurrentFrame, config.ApngAnimation.Frames.Count - 1));
                ApngAnimationFrame apngFrame = config.ApngAnimation.Frames[apngIndex];
                if (apngFrame != null && apngFrame.DelayMs > 0)
                    return apngFrame.DelayMs;
            }
            if (config != null && config.FrameDelaysMs != null && config.FrameDelaysMs.Count > 0)
            {
                int currentDelayIndex = Math.Max(0, Math.Min(config.CurrentFrame, config.FrameDelaysMs.Count - 1));
                return Math.Max(10, config.FrameDelaysMs[currentDelayIndex]);
            }
            return GIF_FRAME_DELAY;
        }

        /// <summary>
        /// When the slot has no existing file, PicIcon falls back to a static copy of slot _1, and
        /// the pendant slots fall back to slot _1 itself; otherwise the result is null.
        /// </summary>
        Image LoadPreviewImage(string resourceName)
        {
            if (previewOptions == null || previewOptions.SelectedFiles == null) return null;
            string slotName = GetPreviewSlotName(resourceName);
            string path;
            previewOptions.SelectedFiles.TryGetValue(slotName, out path);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                Image picIconFallback;
                if (TryLoadPicIconFallbackPreviewImage(slotName, out picIconFallback)) return picIconFallback;
            }
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                Image slot1Fallback;
                if (TryLoadSlot1FallbackPreviewImage(slotName, out slot1Fallback)) return slot1Fallback;
            }
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
            return LoadPreviewImageFromPath(slotName, path);
        }

        /// <summary>
        /// Cursor files become a bitmap of their icon, .ico files a tracked bitmap, and APNG bytes
        /// a tracked animation. Any other file is read through a MemoryStream kept in
        /// previewOwnedObjects; any failure returns null.
        /// </summary>
        Image LoadPreviewImageFromPath(string slotName, string path)
        {
            try
            {
                string ext = Path.GetExtension(path);
                if (IsEmbeddedCursorFileExtension(ext))
                {
                    using (Cursor cursor = new Cursor(path))
                    using (Icon icon = Icon.FromHandle(cursor.Handle)) return icon.ToBitmap();
                }
                if (string.Equals(ext, ".ico", StringComparison.OrdinalIgnoreCase))
                {
                    Icon icon = new Icon(path);
                    Bitmap iconBitmap;
                    try
                    {
                        iconBitmap = icon.ToBitmap();
                        previewOwnedObjects.Add(iconBitmap);
                        return iconBitmap;
                    }
                    finally
                    {
                        if (icon != null) icon.Dispose();
                    }
                }
                byte[] bytes = File.ReadAllBytes(path);
                Image apng = LoadApngImageFromBytes(bytes);
                if (apng != null)
                {
                    // The animation, not just its first frame, is tracked, so disposing preview
                    // objects also frees every decoded frame.
                    previewOwnedObjects.Add(_apngAnimationsByImage[apng]);
                    return apng;
                }
                var stream = new MemoryStream(bytes);
                previewOwnedObjects.Add(stream);
                return Image.FromStream(stream);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the PicIcon slot uses this fallback, and it takes a static copy of _1 so the icon
        /// never animates.
        /// </summary>
        bool TryLoadPicIconFallbackPreviewImage(string slotName, out Image image)
        {
            image = null;
            if (!string.Equals(slotName, "PicIcon", StringComparison.OrdinalIgnoreCase)) return false;
            string path;
            if (!TryGetPreviewSelectedFile("_1", out path)) return false;
            image = LoadPreviewStaticImageFromPath("_1", path);
            return image != null;
        }

        bool TryLoadSlot1FallbackPreviewImage(string slotName, out Image image)
        {
            image = null;
            if (previewOptions == null || previewOptions.SelectedFiles == null) return false;
            if (!IsPreviewPendantFallbackSlot(slotName)) return false;
            string path;
            if (!previewOptions.SelectedFiles.TryGetValue("_1", out path) || string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
            image = LoadPreviewImageFromPath("_1", path);
            return image != null;
        }

        /// <summary>
        /// These slots may show the main pendant image _1 when no file was picked; leftdown,
        /// rightdown and the window images are not among them.
        /// </summary>
        bool IsPreviewPendantFallbackSlot(string slotName)
        {
            switch (slotName)
            {
                case "_2":
                case "_3":
                case "normal":
                case "hand":
                case "handwriting":
                case "help":
                case "ibeam":
                case "wait":
                case "appstarting":
                case "cross":
                case "sizens":
                case "sizewe":
                case "sizenwse":
                case "sizenesw":
                case "no":
                case "move":
                case "hit":
                case "dizziness":
                    return true;
                default:
                    return false;
            }
        }

        bool TryGetPreviewSelectedFile(string slotName, out string path)
        {
            path = "";
            if (previewOptions == null || previewOptions.SelectedFiles == null) return false;
            if (!previewOptions.SelectedFiles.TryGetValue(slotName, out path) || string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
            return true;
        }

        /// <summary>
        /// new Bitmap(image) copies only the active frame, so an animated source becomes a still
        /// image, tracked for disposal.
        /// </summary>
        Image LoadPreviewStaticImageFromPath(string slotName, string path)
        {
            Image image = LoadPreviewImageFromPath(slotName, path);
            if (image == null) return null;
            var bitmap = new Bitmap(image);
            previewOwnedObjects.Add(bitmap);
            return bitmap;
        }

        /// <summary>
        /// Turns internal resource names into the slot names used as SelectedFiles keys; names not
        /// listed pass through unchanged.
        /// </summary>
        string GetPreviewSlotName(string resourceName)
        {
            if (string.Equals(resourceName, "drag", StringComparison.OrdinalIgnoreCase)) return "move";
            if (string.Equals(resourceName, "leftdown1", StringComparison.OrdinalIgnoreCase)) return "leftdown";
            if (string.Equals(resourceName, "rightdown1", StringComparison.OrdinalIgnoreCase)) return "rightdown";
            if (string.Equals(resourceName, "no_icon", StringComparison.OrdinalIgnoreCase)) return "NoButton";
            if (string.Equals(resourceName, "o6aaaaa", StringComparison.OrdinalIgnoreCase)) return "PicIcon";
            if (string.Equals(resourceName, "x", StringComparison.OrdinalIgnoreCase)) return "pictureBox3";
            if (string.Equals(resourceName, "bilibili", StringComparison.OrdinalIgnoreCase)) return "pictureBox4";
            if (string.Equals(resourceName, "morecursor", StringComparison.OrdinalIgnoreCase)) return "pictureBox5";
            if (string.Equals(resourceName, "cursorsize_2", StringComparison.OrdinalIgnoreCase)) return "pictureBox6";
            return resourceName;
        }

        /// <summary>
        /// Picks the first available icon: the cursor-only runtime icon, the PicIcon slot, then the
        /// application icon file. It then redraws it at 96×96 scaled by loaderUiScale.
        /// </summary>
        private void ApplyPreviewPicIcon()
        {
            if (previewOptions == null || picicon == null) return;

            Image previewPicIcon = LoadCursorOnlyRuntimePicIcon();
            if (previewPicIcon == null) previewPicIcon = LoadPreviewImage("o6aaaaa");
            if (previewPicIcon == null && !string.IsNullOrWhiteSpace(previewOptions.ApplicationIconPath) && File.Exists(previewOptions.ApplicationIconPath))
                previewPicIcon = LoadPreviewStaticImageFromPath("ApplicationIcon", previewOptions.ApplicationIconPath);
            if (previewPicIcon == null) return;
            Size targetSize = ScaleLoaderSize(new Size(96, 96), loaderUiScale);
            Image displayIcon = CreatePixelIconImage(previewPicIcon, targetSize.Width, targetSize.Height);
            if (displayIcon != null) previewPicIcon = displayIcon;
            picicon.SizeMode = PictureBoxSizeMode.CenterImage;
            picicon.MaximumSize = Size.Empty;
            picicon.MinimumSize = Size.Empty;
            picicon.Image = previewPicIcon;
        }

        /// <summary>
        /// Nearest-neighbour drawing with a half-pixel offset keeps pixel art sharp when enlarged;
        /// the new bitmap is tracked in previewOwnedObjects.
        /// </summary>
        Image CreatePixelIconImage(Image source, int width, int height)
        {
            if (source == null) return null;
            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            previewOwnedObjects.Add(bitmap);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.SmoothingMode = SmoothingMode.None;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.CompositingMode = CompositingMode.SourceOver;
                g.CompositingQuality = CompositingQuality.HighSpeed;
                g.DrawImage(source, new Rectangle(0, 0, width, height));
            }
            return bitmap;
        }

        /// <summary>
        /// Applies only to a normal run that has package options. The icon from ApplicationIconPath
        /// wins, otherwise the executable's own icon is used, and any load error leaves the current
        /// icons as they are.
        /// </summary>
        void ApplyRuntimePackageWindowIcons()
        {
            if (previewOptions == null || previewMode) return;
            try
            {
                Icon packageIcon = null;
                if (!string.IsNullOrWhiteSpace(previewOptions.ApplicationIconPath) && File.Exists(previewOptions.ApplicationIconPath)) packageIcon = new Icon(previewOptions.ApplicationIconPath);
                if (packageIcon == null) packageIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (packageIcon == null) return;
                this.Icon = packageIcon;
                if (cursorloader != null) cursorloader.Icon = packageIcon;
                if (this.SimpleMousePendantLoader != null) this.SimpleMousePendantLoader.Icon = packageIcon;
            }
            catch { }
        }
    }
}
