/*
 * Holds the form's fixed data and native bindings. Lookup tables join registry cursor value names
 * to cursor-pack keys, to numeric cursor ids and to default file names. Fixed rectangles place
 * layout elements, two helper classes scroll a description area, and Win32 structs and imports
 * cover cursor, monitor, system-parameter and hotkey calls. Small holder classes carry cursor
 * snapshots, saved control layout, anchor settings and animation state between other parts of the
 * form. The two scroll helpers are independent of each other. DescriptionScrollContext shares its
 * state across its event handlers, while CursorOnlyDescriptionScrollBar follows a TextBox by
 * polling it and sending it edit messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Members start at 1, so default(PendantPhysicsEngineKind), which is 0, matches no named
        /// member and can serve as an unset value.
        /// </summary>
        enum PendantPhysicsEngineKind
        {
            Engine1 = 1,
            Engine2 = 2,
            Engine3 = 3,
        }

        struct PhysicsRod
        {
            public int A;
            public int B;
            public float Length;
            public float Stiffness;
        }

        /// <summary>
        /// Fixed pixel rectangles in form client coordinates; nothing here scales them with DPI.
        /// </summary>
        private static readonly Rectangle CursorOnlyLoaderScaleButtonBounds = new Rectangle(296, 0, 50, 50);
        private static readonly Rectangle CursorAutoRepairButtonBounds = new Rectangle(366, 66, 12, 12);
        /// <summary>
        /// Fourteen lowercase state names. If code indexes into this array, inserting or reordering
        /// names shifts every later index.
        /// </summary>
        private static readonly string[] CursorAnchorStateNames = new string[]
        {
            "normal",
            "hand",
            "handwriting",
            "help",
            "ibeam",
            "wait",
            "cross",
            "sizens",
            "sizewe",
            "sizenwse",
            "sizenesw",
            "no",
            "move",
            "appstarting"
        };

        /// <summary>
        /// Seventeen pack keys. Every CursorKey used in CursorPackRegistryMaps appears here, and a
        /// new key added there should be added here too.
        /// </summary>
        private static readonly string[] CursorPackSchemeOrder = new string[]
        {
            "Normal",
            "Help",
            "Working",
            "Busy",
            "Precision",
            "Text",
            "Handwriting",
            "Unavailable",
            "Vertical",
            "Horizontal",
            "Diagonal1",
            "Diagonal2",
            "Move",
            "Alternate",
            "Link",
            "Pin",
            "Person"
        };

        /// <summary>
        /// Eighteen rows. Crosshair and Precisionhair both map to Precision, so looking up by pack
        /// key can yield two registry value names, while looking up by registry name yields one
        /// key.
        /// </summary>
        private static readonly CursorPackRegistryMap[] CursorPackRegistryMaps = new CursorPackRegistryMap[]
        {
            new CursorPackRegistryMap("Arrow", "Normal"),
            new CursorPackRegistryMap("Help", "Help"),
            new CursorPackRegistryMap("AppStarting", "Working"),
            new CursorPackRegistryMap("Wait", "Busy"),
            new CursorPackRegistryMap("Crosshair", "Precision"),
            new CursorPackRegistryMap("Precisionhair", "Precision"),
            new CursorPackRegistryMap("IBeam", "Text"),
            new CursorPackRegistryMap("NWPen", "Handwriting"),
            new CursorPackRegistryMap("No", "Unavailable"),
            new CursorPackRegistryMap("SizeNS", "Vertical"),
            new CursorPackRegistryMap("SizeWE", "Horizontal"),
            new CursorPackRegistryMap("SizeNWSE", "Diagonal1"),
            new CursorPackRegistryMap("SizeNESW", "Diagonal2"),
            new CursorPackRegistryMap("SizeAll", "Move"),
            new CursorPackRegistryMap("UpArrow", "Alternate"),
            new CursorPackRegistryMap("Hand", "Link"),
            new CursorPackRegistryMap("Person", "Person"),
            new CursorPackRegistryMap("Pin", "Pin")
        };

        /// <summary>
        /// Fifteen rows; Precisionhair, Person and Pin have no id in this table. CursorId has the
        /// uint type of SetSystemCursor's id parameter declared below.
        /// </summary>
        private static readonly SystemCursorRepairMap[] SystemCursorRepairMaps = new SystemCursorRepairMap[]
        {
            new SystemCursorRepairMap("Arrow", 32512),
            new SystemCursorRepairMap("IBeam", 32513),
            new SystemCursorRepairMap("Wait", 32514),
            new SystemCursorRepairMap("Crosshair", 32515),
            new SystemCursorRepairMap("UpArrow", 32516),
            new SystemCursorRepairMap("NWPen", 32631),
            new SystemCursorRepairMap("SizeNWSE", 32642),
            new SystemCursorRepairMap("SizeNESW", 32643),
            new SystemCursorRepairMap("SizeWE", 32644),
            new SystemCursorRepairMap("SizeNS", 32645),
            new SystemCursorRepairMap("SizeAll", 32646),
            new SystemCursorRepairMap("No", 32648),
            new SystemCursorRepairMap("Hand", 32649),
            new SystemCursorRepairMap("AppStarting", 32650),
            new SystemCursorRepairMap("Help", 32651)
        };

        /// <summary>
        /// Seventeen rows with bare file names that have no directory part, so a consumer must join
        /// them with a folder. Precisionhair has no row here.
        /// </summary>
        private static readonly DefaultCursorRegistryMap[] DefaultCursorRegistryMaps = new DefaultCursorRegistryMap[]
        {
            new DefaultCursorRegistryMap("Arrow", "aero_arrow.cur"),
            new DefaultCursorRegistryMap("Help", "aero_helpsel.cur"),
            new DefaultCursorRegistryMap("AppStarting", "aero_working.ani"),
            new DefaultCursorRegistryMap("Wait", "aero_busy.ani"),
            new DefaultCursorRegistryMap("Crosshair", ""),
            new DefaultCursorRegistryMap("IBeam", ""),
            new DefaultCursorRegistryMap("NWPen", "aero_pen.cur"),
            new DefaultCursorRegistryMap("No", "aero_unavail.cur"),
            new DefaultCursorRegistryMap("SizeNS", "aero_ns.cur"),
            new DefaultCursorRegistryMap("SizeWE", "aero_ew.cur"),
            new DefaultCursorRegistryMap("SizeNWSE", "aero_nwse.cur"),
            new DefaultCursorRegistryMap("SizeNESW", "aero_nesw.cur"),
            new DefaultCursorRegistryMap("SizeAll", "aero_move.cur"),
            new DefaultCursorRegistryMap("UpArrow", "aero_up.cur"),
            new DefaultCursorRegistryMap("Hand", "aero_link.cur"),
            new DefaultCursorRegistryMap("Pin", "aero_pin.cur"),
            new DefaultCursorRegistryMap("Person", "aero_person.cur")
        };

        private static readonly Rectangle CursorOnlyInstallTextBounds = new Rectangle(348, 302, 66, 50);
        private static readonly Rectangle CursorOnlySizeTextBounds = new Rectangle(326, 382, 90, 45);
        private static readonly Rectangle CursorOnlyDescriptionBounds = new Rectangle(138, 85, 261, 200);
        /// <summary>
        /// The path has no hive prefix, so the code that opens it chooses the hive.
        /// </summary>
        private static readonly string AccessibilityCursorRegistryPath = @"Software\Microsoft\Accessibility";

        /// <summary>
        /// Scrolls a Label inside a Panel by giving the label a negative Top, with two more panels
        /// drawn as track and thumb. Every handler keeps its state in this one object. updateScroll
        /// must be assigned before any handler runs, because invoking a null delegate throws.
        /// </summary>
        private sealed class DescriptionScrollContext
        {
            public Panel descPanel;
            public Label descText;
            public Panel scrollTrack;
            public Panel scrollThumb;
            public int scrollY;
            public bool dragging;
            public int dragStartMouseY;
            public int dragStartScrollY;
            public Action updateScroll;

            /// <summary>
            /// With content 500 and view 200, maxScroll is 300 and the raw thumb height is
            /// 200*200/500 = 80. On a 200-pixel track movable is 120, so scrollY 150 puts the thumb
            /// at 150/300*120 = 60. When the content fits, the track is hidden and the method
            /// returns after resetting Top.
            /// </summary>
            public void UpdateScrollLayout()
            {
                int contentHeight = descText.Height;
                int viewHeight = descPanel.Height;
                int maxScroll = Math.Max(0, contentHeight - viewHeight);

                scrollY = Math.Max(0, Math.Min(maxScroll, scrollY));
                descText.Top = -scrollY;

                bool scrollable = maxScroll > 0;
                scrollTrack.Visible = scrollable;
                if (!scrollable) return;

                // Thumb height proportional to visible/total
                int thumbH = viewHeight * viewHeight / Math.Max(viewHeight, contentHeight);
                // The minimum keeps a very long text grabbable, and the cap stops the thumb from
                // exceeding the view. The height comes from the panel's height rather than the
                // track's.
                thumbH = Math.Max(DescriptionScrollBoxConstants.MinimumScrollThumbHeight, Math.Min(viewHeight, thumbH));
                scrollThumb.Height = thumbH;

                // Math.Max(1, ...) keeps the later arithmetic nonzero even when the thumb fills
                // the track.
                int movable = Math.Max(1, scrollTrack.Height - scrollThumb.Height);
                scrollThumb.Top = (int)((float)scrollY / Math.Max(1, maxScroll) * movable);
            }

            public void Description_MouseWheel(object sender, MouseEventArgs e)
            {
                // A standard 120 wheel step moves 40 pixels; positive deltas (wheel up) reduce
                // scrollY. No bounds check happens here, because UpdateScrollLayout clamps the
                // value.
                scrollY -= e.Delta / 3;
                updateScroll();
            }

            public void DescText_FocusRequested(object sender, EventArgs e)
            {
                descPanel.Focus();
            }

            public void DescPanel_FocusRequested(object sender, EventArgs e)
            {
                descPanel.Focus();
            }

            /// <summary>
            /// Records the screen Y rather than e.Y, because the thumb itself moves during the drag
            /// and a thumb-relative Y would shift under the pointer. Capture keeps move and up
            /// events coming after the pointer leaves the thumb.
            /// </summary>
            public void ScrollThumb_MouseDown(object sender, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left) return;
                dragging = true;
                dragStartMouseY = Cursor.Position.Y;
                dragStartScrollY = scrollY;
                scrollThumb.Capture = true;
            }

            public void ScrollThumb_MouseMove(object sender, MouseEventArgs e)
            {
                if (!dragging) return;
                int contentHeight = descText.Height;
                int viewHeight = descPanel.Height;
                int maxScroll = Math.Max(0, contentHeight - viewHeight);
                int movable = Math.Max(1, scrollTrack.Height - scrollThumb.Height);
                int dy = Cursor.Position.Y - dragStartMouseY;
                // The offset is always applied to the value saved at mouse-down, so rounding does
                // not build up over many moves. With maxScroll 300, movable 120 and dy 40, scrollY
                // grows by 100.
                scrollY = dragStartScrollY + (int)((float)dy / movable * maxScroll);
                updateScroll();
            }

            /// <summary>
            /// Ends the drag on release of any button, not only the left one.
            /// </summary>
            public void ScrollThumb_MouseUp(object sender, MouseEventArgs e)
            {
                dragging = false;
                scrollThumb.Capture = false;
            }

            /// <summary>
            /// Makes the thumb center jump to the click point. With a thumb of 80, movable 120 and
            /// a click at Y 100, clickY is 60, so scrollY becomes 60/120*300 = 150. The mouse
            /// button is not checked.
            /// </summary>
            public void ScrollTrack_MouseDown(object sender, MouseEventArgs e)
            {
                int contentHeight = descText.Height;
                int viewHeight = descPanel.Height;
                int maxScroll = Math.Max(0, contentHeight - viewHeight);
                if (maxScroll <= 0) return;

                int movable = Math.Max(1, scrollTrack.Height - scrollThumb.Height);
                int clickY = Math.Max(0, Math.Min(movable, e.Y - scrollThumb.Height / 2));
                scrollY = (int)((float)clickY / movable * maxScroll);
                updateScroll();
            }
        }

        /// <summary>
        /// Draws a slim vertical bar for a multiline TextBox and counts positions in text lines,
        /// not pixels. It reads the first visible line with EM_GETFIRSTVISIBLELINE and scrolls with
        /// EM_LINESCROLL, so the box's own scroll state stays authoritative. Text, wheel and key
        /// events trigger refreshes, and a 120 ms timer catches scroll changes that those events do
        /// not report.
        /// </summary>
        private sealed class CursorOnlyDescriptionScrollBar : Control
        {
            private const int EM_GETFIRSTVISIBLELINE = 0x00CE;
            private const int EM_LINESCROLL = 0x00B6;

            private TextBox targetTextBox;
            private Timer refreshTimer;
            /// <summary>
            /// maximum is the zero-based index of the last line, page is how many whole lines fit,
            /// and position is the first visible line. page never drops below 1, which keeps the
            /// thumb arithmetic free of zero divisors.
            /// </summary>
            private int maximum;
            private int page = 1;
            private int position;
            private bool dragging;
            private int dragOffset;

            [DllImport("user32.dll")]
            private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            public CursorOnlyDescriptionScrollBar()
            {
                // Opaque with double buffering means OnPaint must cover the whole client area
                // itself, which it does by filling the background first.
                SetStyle(
                    ControlStyles.UserPaint |
                    ControlStyles.Opaque |
                    ControlStyles.ResizeRedraw |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.OptimizedDoubleBuffer,
                    true);
                BackColor = Color.Black;
                TabStop = false;
                Width = 12;

                // The timer is created stopped. Attach starts it only once a text box is attached.
                refreshTimer = new Timer();
                refreshTimer.Interval = 120;
                refreshTimer.Tick += refreshTimer_Tick;
            }

            public void Attach(TextBox textBox)
            {
                // Returning early on the same box stops the handlers from being subscribed twice.
                if (targetTextBox == textBox)
                    return;

                if (targetTextBox != null)
                {
                    targetTextBox.TextChanged -= targetTextBox_TextChanged;
                    targetTextBox.MouseWheel -= targetTextBox_MouseWheel;
                    targetTextBox.KeyUp -= targetTextBox_KeyUp;
                }

                targetTextBox = textBox;
                if (targetTextBox != null)
                {
                    targetTextBox.TextChanged += targetTextBox_TextChanged;
                    targetTextBox.MouseWheel += targetTextBox_MouseWheel;
                    targetTextBox.KeyUp += targetTextBox_KeyUp;
                    refreshTimer.Start();
                }
                else
                {
                    // Attaching null stops polling, and UpdateScrollInfo then resets to the empty
                    // state.
                    refreshTimer.Stop();
                }

                UpdateScrollInfo();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Detaching first removes the handlers from a text box that may outlive this
                    // bar. On a repeat call targetTextBox is already null, so Attach returns at
                    // its first check before it reaches the nulled timer.
                    Attach(null);
                    if (refreshTimer != null)
                    {
                        refreshTimer.Stop();
                        refreshTimer.Dispose();
                        refreshTimer = null;
                    }
                }
                base.Dispose(disposing);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                using (Brush background = new SolidBrush(Color.Black))
                    e.Graphics.FillRectangle(background, ClientRectangle);

                Rectangle thumb = GetThumbBounds();
                // GetThumbBounds returns Empty only when Height is not positive.
                if (!thumb.IsEmpty)
                {
                    using (Brush brush = new SolidBrush(Color.FromArgb(45, 45, 45)))
                        e.Graphics.FillRectangle(brush, thumb);
                }
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);

                Rectangle thumb = GetThumbBounds();
                // A press on the thumb starts a drag and remembers where inside the thumb it was
                // grabbed. A press elsewhere jumps so that the thumb centers on the click.
                if (thumb.Contains(e.Location))
                {
                    dragging = true;
                    dragOffset = e.Y - thumb.Y;
                    Capture = true;
                    return;
                }

                ScrollTo(PositionFromPoint(e.Y));
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (!dragging)
                    return;

                // e.Y - dragOffset is the wanted thumb top. Adding half the thumb height turns it
                // into the center that PositionFromPoint expects, so the grabbed point stays under
                // the pointer.
                ScrollTo(PositionFromPoint(e.Y - dragOffset + (GetThumbBounds().Height / 2)));
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                dragging = false;
                Capture = false;
            }

            private void refreshTimer_Tick(object sender, EventArgs e)
            {
                UpdateScrollInfo();
            }

            private void targetTextBox_TextChanged(object sender, EventArgs e)
            {
                UpdateScrollInfo();
            }

            private void targetTextBox_MouseWheel(object sender, MouseEventArgs e)
            {
                // Posting the update lets the text box finish handling the wheel message first, so
                // the first visible line is read after the scroll rather than before.
                BeginInvoke((MethodInvoker)UpdateScrollInfo);
            }

            private void targetTextBox_KeyUp(object sender, KeyEventArgs e)
            {
                UpdateScrollInfo();
            }

            /// <summary>
            /// With a client height of 100 and a font height of 16, page is 6. For 20 lines,
            /// GetLineFromCharIndex(TextLength) gives 19, the highest position is 19-6+1 = 14, and
            /// the first visible line is clamped to 0..14. Without a usable handle, maximum 0 and
            /// page 1 make the thumb fill the whole bar.
            /// </summary>
            private void UpdateScrollInfo()
            {
                if (targetTextBox == null || targetTextBox.IsDisposed || !targetTextBox.IsHandleCreated)
                {
                    maximum = 0;
                    page = 1;
                    position = 0;
                    Invalidate();
                    return;
                }

                int lineHeight = Math.Max(1, targetTextBox.Font.Height);
                page = Math.Max(1, targetTextBox.ClientSize.Height / lineHeight);
                maximum = Math.Max(0, targetTextBox.GetLineFromCharIndex(targetTextBox.TextLength));
                position = Math.Max(0, Math.Min(GetMaxPosition(), GetFirstVisibleLine()));
                Invalidate();
            }

            private int GetFirstVisibleLine()
            {
                if (targetTextBox == null || !targetTextBox.IsHandleCreated)
                    return 0;

                return SendMessage(targetTextBox.Handle, EM_GETFIRSTVISIBLELINE, IntPtr.Zero, IntPtr.Zero).ToInt32();
            }

            /// <summary>
            /// Gives the highest first line that still shows a full page, and 0 when every line
            /// fits.
            /// </summary>
            private int GetMaxPosition()
            {
                return Math.Max(0, maximum - page + 1);
            }

            /// <summary>
            /// With Height 200, page 6 and maximum 19, there are 20 lines and the thumb is 200*6/20
            /// = 60 pixels (at least 12, at most Height). movable is then 140, and position 7 of 14
            /// gives top 70.
            /// </summary>
            private Rectangle GetThumbBounds()
            {
                int maxPosition = GetMaxPosition();
                if (Height <= 0)
                    return Rectangle.Empty;

                int totalLines = Math.Max(page, maximum + 1);
                int thumbHeight = Math.Max(12, (Height * page) / totalLines);
                thumbHeight = Math.Min(Height, thumbHeight);
                int movable = Math.Max(1, Height - thumbHeight);
                int top = maxPosition <= 0 ? 0 : (position * movable) / maxPosition;
                return new Rectangle(0, top, Width, thumbHeight);
            }

            /// <summary>
            /// Inverse of GetThumbBounds, with y taken as the thumb center. With a 60-pixel thumb
            /// and movable 140, y 100 gives top 70 and position 70*14/140 = 7. Integer division
            /// rounds toward the top.
            /// </summary>
            private int PositionFromPoint(int y)
            {
                int maxPosition = GetMaxPosition();
                if (maxPosition <= 0)
                    return 0;

                Rectangle thumb = GetThumbBounds();
                int movable = Math.Max(1, Height - thumb.Height);
                int top = Math.Max(0, Math.Min(movable, y - (thumb.Height / 2)));
                return (top * maxPosition) / movable;
            }

            /// <summary>
            /// EM_LINESCROLL scrolls by a relative count passed in lParam, so the delta is measured
            /// against the box's current first line. position is stored without being re-read, and
            /// the next UpdateScrollInfo corrects it if the box clamped differently.
            /// </summary>
            private void ScrollTo(int newPosition)
            {
                if (targetTextBox == null || !targetTextBox.IsHandleCreated)
                    return;

                newPosition = Math.Max(0, Math.Min(GetMaxPosition(), newPosition));
                int delta = newPosition - GetFirstVisibleLine();
                if (delta != 0)
                    SendMessage(targetTextBox.Handle, EM_LINESCROLL, IntPtr.Zero, new IntPtr(delta));

                position = newPosition;
                Invalidate();
            }
        }

        /// <summary>
        /// Struct fields are laid out sequentially by default, so field order and types here must
        /// match the native layouts exactly.
        /// </summary>
        private struct POINT
        {
            public int x;
            public int y;
        }

        private struct CURSORINFO
        {
            /// <summary>
            /// Win32 requires cbSize to be set to the struct's size before GetCursorInfo is called.
            /// </summary>
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }

        private struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            public IntPtr bmBits;
        }

        private struct ICONINFO
        {
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL to keep the following fields at their native
            /// offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            /// <summary>
            /// GetIconInfo creates these bitmaps for the caller, which must free each non-zero
            /// handle with DeleteObject.
            /// </summary>
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        private const int SM_CXCURSOR = 13;
        private const int SM_CYCURSOR = 14;
        private const uint SPI_SETCURSORS = 0x0057;
        // Not in the public SystemParametersInfo list; pvParam carries the size itself (the
        // matching getter is 0x2028).
        private const uint SPI_SETCURSORBASESIZE = 0x2029;
        /// <summary>
        /// Combined with OR, the two flags save the change to the user profile and broadcast it to
        /// open windows.
        /// </summary>
        private const uint SPIF_UPDATEINIFILE = 0x0001;
        private const uint SPIF_SENDWININICHANGE = 0x0002;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        // Windows 10 1607 and later; callers catch the missing entry point on older systems.
        [DllImport("user32.dll")]
        private static extern int GetSystemMetricsForDpi(int nIndex, uint dpi);

        /// <summary>
        /// System.Drawing.Point is two ints, so it matches the native POINT layout and can be
        /// passed by ref.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetCursorPos(ref System.Drawing.Point lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetCursorInfo(out CURSORINFO pci);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(System.Drawing.Point point);

        /// <summary>
        /// The StringBuilder's capacity must be at least nMaxCount, or the native call can write
        /// past the buffer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// This import takes the private POINT struct by value, and dwFlags selects what is
        /// returned when the point lies on no monitor.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        /// <summary>
        /// Returns an HRESULT, where 0 means success; the DPI outputs are valid only in that case.
        /// </summary>
        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Also returns an HRESULT, giving the scale as a percentage value on success.
        /// </summary>
        [DllImport("shcore.dll")]
        private static extern int GetScaleFactorForMonitor(IntPtr hMon, out int pScale);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// pvParam is an IntPtr so it can carry either a pointer or, for SPI_SETCURSORBASESIZE, the
        /// integer value itself.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        // The W entry point with Unicode marshalling, and SetLastError because the repair reads
        // Marshal.GetLastWin32Error after a failure.
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadCursorFromFileW(string lpFileName);

        /// <summary>
        /// On success the system takes ownership of hcur and destroys it, so the caller must not
        /// destroy it again. On failure the handle is still the caller's to free with
        /// DestroyCursor.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetSystemCursor(IntPtr hcur, uint id);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyCursor(IntPtr hCursor);

        /// <summary>
        /// PendantHotKeyId is the per-window id passed to RegisterHotKey; the same id must be given
        /// to UnregisterHotKey. MOD_ALT and MOD_CONTROL are combined with OR.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        private const int PendantHotKeyId = 1;
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;

        /// <summary>
        /// Fails when the key combination is already registered elsewhere; SetLastError lets the
        /// caller read why.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private sealed class CursorPackRegistryMap
        {
            public readonly string RegistryValueName;
            public readonly string CursorKey;

            public CursorPackRegistryMap(string registryValueName, string cursorKey)
            {
                RegistryValueName = registryValueName;
                CursorKey = cursorKey;
            }
        }

        private sealed class DefaultCursorRegistryMap
        {
            public readonly string RegistryValueName;
            public readonly string FileName;

            public DefaultCursorRegistryMap(string registryValueName, string fileName)
            {
                RegistryValueName = registryValueName;
                FileName = fileName;
            }
        }

        /// <summary>
        /// Registry value names are case-insensitive, so CursorValues uses OrdinalIgnoreCase to
        /// keep names that differ only by case in one entry.
        /// </summary>
        private sealed class CursorSystemSnapshot
        {
            public string SchemeName;
            public int CursorBaseSize;
            public string ActiveCursorPackIdentity;
            public int LastAppliedCursorBaseSize;
            public readonly Dictionary<string, string> CursorValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private sealed class LoaderScaleState
        {
            /// <summary>
            /// Properties are set only here, so the captured layout cannot change after
            /// construction. The Font is kept by reference.
            /// </summary>
            public LoaderScaleState(Rectangle bounds, Font font, PictureBoxSizeMode pictureBoxSizeMode, ImageLayout backgroundImageLayout, Size minimumSize, Size maximumSize)
            {
                Bounds = bounds;
                Font = font;
                PictureBoxSizeMode = pictureBoxSizeMode;
                BackgroundImageLayout = backgroundImageLayout;
                MinimumSize = minimumSize;
                MaximumSize = maximumSize;
            }

            public Rectangle Bounds { get; private set; }
            public Font Font { get; private set; }
            public PictureBoxSizeMode PictureBoxSizeMode { get; private set; }
            public ImageLayout BackgroundImageLayout { get; private set; }
            public Size MinimumSize { get; private set; }
            public Size MaximumSize { get; private set; }
        }

        /// <summary>
        /// All fields default to zero or false, so a fresh instance reports no custom setting until
        /// HasCustomSetting is set.
        /// </summary>
        private sealed class CursorAnchorRuntimeSetting
        {
            public float CursorAnchorRatioX;
            public float CursorAnchorRatioY;
            public bool UseCursorAnchorRatio;
            public float RopeAnchorOffsetX;
            public float RopeAnchorOffsetY;
            public bool HasCustomSetting;
            public bool UsesImageOrigin;
        }

        private sealed class SystemCursorRepairMap
        {
            public readonly string RegistryValueName;
            public readonly uint CursorId;

            public SystemCursorRepairMap(string registryValueName, uint cursorId)
            {
                RegistryValueName = registryValueName;
                CursorId = cursorId;
            }
        }

        /// <summary>
        /// FrameDelaysMs and ScaledFrames start null, since nothing here allocates them. The cached
        /// Bitmaps are disposable, so removing or replacing entries does not free them by itself.
        /// </summary>
        private class GifConfig
        {
            public int CurrentFrame { get; set; }
            public int FrameCount { get; set; }
            public int FrameElapsedMs { get; set; }
            public List<int> FrameDelaysMs { get; set; }
            public bool Loop { get; set; }
            public Image GifImage { get; set; }
            public ApngAnimation ApngAnimation { get; set; }

            // --- Size-based cache ---
            public Dictionary<int, Bitmap> ScaledFrames { get; set; }
            public int ScaledFrameWidth { get; set; }
            public int ScaledFrameHeight { get; set; }
        }
    }
}
