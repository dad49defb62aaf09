/*
 * Replaces the cursor-size TrackBar with a drawn slider: a PictureBox with the track and thumb
 * images and a thin strip of snap markers under it. The hidden TrackBar stays the holder of
 * Minimum, Maximum and Value. The snap points come from the pixel size of the first readable
 * cursor in the embedded pack, which is read from its ICO/CUR or ANI header and cached in
 * cursorPackSourceSize. Mouse X is mapped to a base size, pulled to a nearby snap point and
 * written back to the TrackBar. The same file gives the cursor pack buttons their pressed look,
 * and applies the loader's fonts and context-menu styling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using File = System.IO.File;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Adds the drawn surface over the TrackBar's place on the form, or re-adds it if it was
        /// disposed. The mouse and resize handlers are hooked only when the surface is created, so
        /// repeat calls don't stack them. The bounds are copied as they are, so they line up only
        /// if the TrackBar sits directly on the form. Call this after anything that changes the
        /// TrackBar's bounds.
        /// </summary>
        private void EnsureCursorSizeSlider()
        {
            if (trackBarCursorSize == null)
            {
                return;
            }

            if (cursorSizeSliderSurface == null || cursorSizeSliderSurface.IsDisposed)
            {
                // A disposed surface is replaced, not reused, because a disposed control can't be
                // shown again.
                cursorSizeSliderSurface = new PictureBox();
                cursorSizeSliderSurface.Name = "cursorSizeSlider";
                cursorSizeSliderSurface.BackColor = Color.FromArgb(26, 23, 45);
                cursorSizeSliderSurface.SizeMode = PictureBoxSizeMode.Normal;
                cursorSizeSliderSurface.Cursor = AppCursors.Hand;
                cursorSizeSliderSurface.MouseDown += cursorSizeSliderSurface_MouseDown;
                cursorSizeSliderSurface.MouseMove += cursorSizeSliderSurface_MouseMove;
                cursorSizeSliderSurface.MouseUp += cursorSizeSliderSurface_MouseUp;
                cursorSizeSliderSurface.SizeChanged += cursorSizeSliderSurface_SizeChanged;
                Controls.Add(cursorSizeSliderSurface);
            }

            // The surface copies the TrackBar's bounds, and shows if the TrackBar still shows,
            // before the TrackBar is hidden. A later call finds the TrackBar hidden already and
            // keeps the surface's own visibility.
            cursorSizeSliderSurface.Bounds = trackBarCursorSize.Bounds;
            if (trackBarCursorSize.Visible)
            {
                cursorSizeSliderSurface.Visible = true;
            }
            trackBarCursorSize.Visible = false;
            // On the first call this render's marker step returns early because no marker surface
            // exists yet. The call on the next lines creates that surface and draws it.
            RenderCursorSizeSlider();
            cursorSizeSliderSurface.BringToFront();
            // Runs after BringToFront so the marker strip, which is brought forward too, ends up
            // above the slider surface.
            EnsureCursorSizeMarkerSurface();
        }

        /// <summary>
        /// Makes the marker strip that lies just below the slider surface. It does nothing without
        /// a live slider, because its width, position and visibility all come from that surface.
        /// </summary>
        private void EnsureCursorSizeMarkerSurface()
        {
            if (cursorSizeSliderSurface == null || cursorSizeSliderSurface.IsDisposed)
            {
                return;
            }

            if (cursorSizeMarkerSurface == null || cursorSizeMarkerSurface.IsDisposed)
            {
                cursorSizeMarkerSurface = new PictureBox();
                cursorSizeMarkerSurface.Name = "cursorSizeMarker";
                // Takes the slider's background color so the strip blends in with it.
                cursorSizeMarkerSurface.BackColor = GetCursorSizeSurfaceBackColor();
                cursorSizeMarkerSurface.SizeMode = PictureBoxSizeMode.Normal;
                // Disabled, so the strip takes no input and doesn't compete with the slider for
                // mouse events.
                cursorSizeMarkerSurface.Enabled = false;
                Controls.Add(cursorSizeMarkerSurface);
                cursorSizeMarkerSurface.BringToFront();
            }

            UpdateCursorSizeMarkerBounds();
            cursorSizeMarkerSurface.Visible = cursorSizeSliderSurface.Visible;
            cursorSizeMarkerSurface.BringToFront();
            RenderCursorSizeMarkers();
        }

        /// <summary>
        /// Falls back to the same color the slider gets when it is created, so both surfaces match
        /// even before the slider exists.
        /// </summary>
        private Color GetCursorSizeSurfaceBackColor()
        {
            if (cursorSizeSliderSurface != null && !cursorSizeSliderSurface.IsDisposed)
            {
                return cursorSizeSliderSurface.BackColor;
            }

            return Color.FromArgb(26, 23, 45);
        }

        /// <summary>
        /// Puts the strip under the slider at the same X and width, a scaled gap below its bottom
        /// edge. Example at loaderUiScale 1.5: the height is round(6) = 6 and the gap is round(3) =
        /// 3, so the strip covers slider.Bottom+3 to slider.Bottom+9. Each value is at least 1 px.
        /// </summary>
        private void UpdateCursorSizeMarkerBounds()
        {
            if (cursorSizeMarkerSurface == null || cursorSizeMarkerSurface.IsDisposed ||
                cursorSizeSliderSurface == null || cursorSizeSliderSurface.IsDisposed)
            {
                return;
            }

            Rectangle sliderBounds = cursorSizeSliderSurface.Bounds;
            int markerHeight = Math.Max(1, (int)Math.Round(4f * loaderUiScale));
            int markerGap = Math.Max(1, (int)Math.Round(2f * loaderUiScale));
            cursorSizeMarkerSurface.Bounds = new Rectangle(
                sliderBounds.X,
                sliderBounds.Bottom + markerGap,
                sliderBounds.Width,
                markerHeight);
        }

        /// <summary>
        /// Gives the pixel size of the embedded pack's cursor images, or 0 if it can't be found.
        /// Only a positive result is stored in cursorPackSourceSize. A failed read is therefore
        /// retried on each call, and every render and every snap goes through this method.
        /// </summary>
        private int GetCursorPackSourceSize()
        {
            if (cursorPackSourceSize > 0)
            {
                return cursorPackSourceSize;
            }

            try
            {
                // A null stream means no embedded pack. The method returns 0 and caches nothing.
                using (Stream stream = OpenEmbeddedCursorPackStream())
                {
                    if (stream == null)
                    {
                        return 0;
                    }

                    using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                    {
                        // Tries the schemes in CursorPackSchemeOrder order. A missing entry or an
                        // unreadable header moves on to the next one, and the first positive size
                        // wins.
                        for (int i = 0; i < CursorPackSchemeOrder.Length; i++)
                        {
                            ZipArchiveEntry entry = FindEmbeddedCursorEntry(archive, CursorPackSchemeOrder[i]);
                            if (entry == null)
                            {
                                continue;
                            }

                            using (Stream cursorStream = entry.Open())
                            {
                                int size = ReadCursorImageSize(cursorStream);
                                if (size > 0)
                                {
                                    cursorPackSourceSize = size;
                                    return cursorPackSourceSize;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Reads the whole file and parses its header. A missing or locked file gives 0.
        /// </summary>
        private static int ReadCursorImageSize(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                return ReadCursorImageSize(data);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies the whole stream into memory because the parser needs random access to the bytes,
        /// for example to walk ANI chunks. Zip entry streams can't seek.
        /// </summary>
        private static int ReadCursorImageSize(Stream stream)
        {
            try
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    return ReadCursorImageSize(buffer.ToArray());
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the width of the first image in a cursor file. A RIFF file is an ANI, and its
        /// first "icon" chunk holds an embedded CUR. For a plain CUR or ICO the directory starts at
        /// byte 0. A 6-byte header (reserved, type, count) is followed by the first directory
        /// entry, whose first byte is the width. That puts the width at offset+6.
        /// </summary>
        private static int ReadCursorImageSize(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 8)
                {
                    return 0;
                }

                int cursorDataOffset = 0;
                // Any file that doesn't start with "RIFF" is parsed as CUR/ICO at offset 0, with
                // no check of the type field.
                if (data.Length >= 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')
                {
                    cursorDataOffset = FindFirstAniFrameOffset(data);
                    if (cursorDataOffset < 0)
                    {
                        return 0;
                    }
                }

                // Eight bytes are needed from the offset so that byte offset+6 exists.
                if (cursorDataOffset + 8 > data.Length)
                {
                    return 0;
                }

                int size = data[cursorDataOffset + 6];
                // In the ICO/CUR directory a stored width of 0 means 256, so a 256 px cursor
                // reports 256 and not 0.
                return size == 0 ? 256 : size;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the offset of the data in the first "icon" chunk inside the first LIST chunk
        /// whose form type is "fram", or -1. Every failure path gives -1.
        /// </summary>
        private static int FindFirstAniFrameOffset(byte[] data)
        {
            // ANI wraps cursor data in a RIFF chunk. The first frame's cursor
            // data lives in the first LIST/fram/icon chunk.
            int index = 12;
            // Each chunk is a 4-byte ASCII id and a 4-byte size, then the data. A size of zero or
            // less, or one that runs past the end of the array, stops the whole search with -1.
            while (index + 8 <= data.Length)
            {
                string chunkId = System.Text.Encoding.ASCII.GetString(data, index, 4);
                int chunkSize = BitConverter.ToInt32(data, index + 4);
                if (chunkSize <= 0 || index + 8 + chunkSize > data.Length)
                {
                    return -1;
                }

                // A LIST chunk's first 4 data bytes name its type. Only a "fram" list is searched,
                // and its children start right after that type field at index+12.
                if (chunkId == "LIST" && chunkSize >= 4 &&
                    index + 12 <= data.Length &&
                    System.Text.Encoding.ASCII.GetString(data, index + 8, 4) == "fram")
                {
                    int child = index + 12;
                    // Children are walked only within the LIST's own data. The first LIST of type
                    // "fram" decides the result: if it holds no "icon" chunk, the result is -1 and
                    // later chunks are never tried.
                    while (child + 8 <= index + 8 + chunkSize)
                    {
                        string childId = System.Text.Encoding.ASCII.GetString(data, child, 4);
                        int childSize = BitConverter.ToInt32(data, child + 4);
                        if (childSize <= 0 || child + 8 + childSize > data.Length)
                        {
                            return -1;
                        }

                        if (childId == "icon")
                        {
                            // Skips the child's 8-byte header so the offset points at the embedded
                            // cursor's own header.
                            return child + 8;
                        }

                        // RIFF pads odd-sized data to an even length. A 5-byte child therefore
                        // advances 8+5+1 = 14 bytes.
                        child += 8 + childSize + (childSize % 2);
                    }

                    return -1;
                }

                // The same even padding applies at the top level. Example: an "anih" chunk at 12
                // with size 36 moves the index to 56.
                index += 8 + chunkSize + (chunkSize % 2);
            }

            return -1;
        }

        /// <summary>
        /// Returns the base sizes in ascending order. It is empty when the pack's size is unknown,
        /// and both the marker drawing and the snapping treat that as "no snapping".
        /// </summary>
        private List<int> GetCursorSizeSnapValues()
        {
            List<int> values = new List<int>();
            int packSize = GetCursorPackSourceSize();
            if (packSize <= 0)
            {
                return values;
            }

            // Only the ratio of the two cursor widths is used, to convert between on-screen pixels
            // and base sizes.
            int baseCursorWidth = GetSystemMetricsForDpi(SM_CXCURSOR, 96);
            if (baseCursorWidth <= 0)
            {
                baseCursorWidth = CursorBaseSizeTierOrigin;
            }

            Point cursorPosition = Point.Empty;
            GetCursorPos(ref cursorPosition);
            uint dpiX;
            uint dpiY;
            // Only the X DPI of the monitor under the mouse pointer is used, so the snap values
            // can change when the pointer moves to another monitor.
            GetCursorMonitorDpi(cursorPosition, out dpiX, out dpiY);
            int currentCursorWidth = GetSystemMetricsForDpi(SM_CXCURSOR, dpiX);
            if (currentCursorWidth <= 0)
            {
                currentCursorWidth = baseCursorWidth;
            }

            // Each snap value is a base size that shows the pack's image at a whole multiple on
            // the current monitor. Example: the pack is 32 px, the metric is 32 at 96 and 48 on
            // the cursor's monitor. Multiple 1 gives round(32*32/48) = 21, multiple 2 gives 43
            // and multiple 3 gives 64. The loop stops once the on-screen size passes
            // MaximumCursorBaseSize scaled by 48/32.
            for (int multiple = 1; ; multiple++)
            {
                int screenSize = packSize * multiple;
                // The limit is computed in integer math, so it is truncated before the comparison.
                if (screenSize > (MaximumCursorBaseSize * currentCursorWidth / baseCursorWidth))
                {
                    break;
                }

                int baseSize = (int)Math.Round(screenSize * (double)baseCursorWidth / currentCursorWidth);
                // A base size under 16 is skipped, not a reason to stop, because larger multiples
                // can still land at 16 or more. The 16 matches the TrackBar Minimum that
                // ApplyCursorSizeTrackBarStyle sets.
                if (baseSize < 16)
                {
                    continue;
                }
                if (baseSize > MaximumCursorBaseSize)
                {
                    break;
                }
                // Rounding can map two multiples to the same base size. Comparing with the last
                // entry keeps the list free of duplicates because it only grows.
                if (values.Count == 0 || values[values.Count - 1] != baseSize)
                {
                    values.Add(baseSize);
                }
            }

            return values;
        }

        /// <summary>
        /// Gives the thumb's left X for a base size by mapping the TrackBar range linearly onto
        /// 0..imageWidth-thumbWidth. SetCursorSizeFromSliderX does the inverse. Example: with
        /// Minimum 16 and Maximum 116, a 210 px image and a 10 px thumb give maxX 200, so size 66
        /// maps to 50*200/100 = 100.
        /// </summary>
        private int GetSliderXForCursorSize(int cursorBaseSize, int imageWidth, int thumbWidth)
        {
            if (trackBarCursorSize == null)
            {
                return 0;
            }

            int maxX = Math.Max(0, imageWidth - thumbWidth);
            // At least 1, so a TrackBar with Minimum equal to Maximum can't cause a division by
            // zero.
            int range = Math.Max(1, trackBarCursorSize.Maximum - trackBarCursorSize.Minimum);
            return (int)Math.Round((cursorBaseSize - trackBarCursorSize.Minimum) * (double)maxX / range);
        }

        /// <summary>
        /// Rebuilds the slider's bitmap at the surface's current client size. The track is
        /// stretched across the full width along the bottom edge, and the thumb sits on top of it
        /// at the TrackBar's Value. It returns early while the surface has no area, which can
        /// happen during layout.
        /// </summary>
        private void RenderCursorSizeSlider()
        {
            if (cursorSizeSliderSurface == null || cursorSizeSliderSurface.IsDisposed ||
                trackBarCursorSize == null ||
                cursorSizeSliderSurface.ClientSize.Width <= 0 ||
                cursorSizeSliderSurface.ClientSize.Height <= 0)
            {
                return;
            }

            Bitmap track = Properties.Resources.Cursor_Slider_Track;
            Bitmap thumb = Properties.Resources.Cursor_Slider_Thumb;
            // Only the opaque part of each resource is drawn, so transparent padding in the images
            // doesn't shift or shrink the track and thumb.
            Rectangle trackBounds = UiImageTrimmer.GetOpaqueBounds(track);
            Rectangle thumbBounds = UiImageTrimmer.GetOpaqueBounds(thumb);
            Bitmap composed = new Bitmap(cursorSizeSliderSurface.ClientSize.Width, cursorSizeSliderSurface.ClientSize.Height);
            using (Graphics graphics = Graphics.FromImage(composed))
            {
                graphics.Clear(Color.Transparent);
                // NearestNeighbor with half-pixel offset keeps the pixel-art edges sharp when the
                // images are scaled by loaderUiScale.
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;

                // Track height is the opaque height times the scale, or 6 px if the image is fully
                // transparent. Example: 6 px at scale 1.5 gives 9, drawn in the bottom 9 rows.
                int trackHeight = Math.Max(1, (int)Math.Round((trackBounds.IsEmpty ? 6 : trackBounds.Height) * loaderUiScale));
                int trackY = composed.Height - trackHeight;
                if (track != null && !trackBounds.IsEmpty)
                {
                    graphics.DrawImage(track, new Rectangle(0, trackY, composed.Width, trackHeight), trackBounds, GraphicsUnit.Pixel);
                }

                if (thumb != null && !thumbBounds.IsEmpty)
                {
                    int thumbWidth = Math.Max(1, (int)Math.Round(thumbBounds.Width * loaderUiScale));
                    int thumbHeight = Math.Max(1, (int)Math.Round(thumbBounds.Height * loaderUiScale));
                    int range = Math.Max(0, composed.Width - thumbWidth);
                    int sliderRange = Math.Max(1, trackBarCursorSize.Maximum - trackBarCursorSize.Minimum);
                    // This is the same mapping as GetSliderXForCursorSize. Value at Minimum puts
                    // the thumb at 0 and Value at Maximum puts it at composed.Width-thumbWidth.
                    // Keep the two in step, or the markers won't line up under the thumb.
                    int thumbX = (int)Math.Round((trackBarCursorSize.Value - trackBarCursorSize.Minimum) * (double)range / sliderRange);
                    int thumbY = composed.Height - thumbHeight;
                    graphics.DrawImage(thumb, new Rectangle(thumbX, thumbY, thumbWidth, thumbHeight), thumbBounds, GraphicsUnit.Pixel);
                }
            }

            // The resource getters make new bitmaps on every call.
            if (track != null)
            {
                track.Dispose();
            }

            if (thumb != null)
            {
                thumb.Dispose();
            }

            // The composed bitmap goes to SetPictureBoxImage and is not disposed here.
            SetPictureBoxImage(cursorSizeSliderSurface, composed);
            // Redraws the markers as well, so a resize of the slider also moves and widens the
            // strip.
            RenderCursorSizeMarkers();
        }

        /// <summary>
        /// Draws one gray bar for each snap value, centered under where the thumb's center would be
        /// at that size. The strip is shown and repositioned when the slider is visible, but this
        /// method never hides it. If there are no snap values, the strip is filled with a
        /// transparent bitmap.
        /// </summary>
        private void RenderCursorSizeMarkers()
        {
            if (cursorSizeMarkerSurface == null || cursorSizeMarkerSurface.IsDisposed ||
                cursorSizeSliderSurface == null || cursorSizeSliderSurface.IsDisposed)
            {
                return;
            }

            if (cursorSizeSliderSurface.Visible)
            {
                cursorSizeMarkerSurface.Visible = true;
                UpdateCursorSizeMarkerBounds();
            }

            // Width comes from the slider and height from the strip, so the markers use the same X
            // space as the thumb.
            int width = cursorSizeSliderSurface.ClientSize.Width;
            int height = cursorSizeMarkerSurface.ClientSize.Height;
            if (width <= 0 || height <= 0)
            {
                return;
            }

            Bitmap markerLine = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(markerLine))
            {
                graphics.Clear(Color.Transparent);
                List<int> snapValues = GetCursorSizeSnapValues();
                if (snapValues.Count > 0)
                {
                    Rectangle thumbBounds;
                    // The thumb resource is loaded only to measure its opaque width and is
                    // disposed right away.
                    using (Bitmap thumb = Properties.Resources.Cursor_Slider_Thumb)
                    {
                        thumbBounds = UiImageTrimmer.GetOpaqueBounds(thumb);
                    }
                    int thumbWidth = thumbBounds.IsEmpty ? 0 : Math.Max(1, (int)Math.Round(thumbBounds.Width * loaderUiScale));
                    int markerWidth = Math.Max(2, (int)Math.Round(2f * loaderUiScale));
                    using (SolidBrush markerBrush = new SolidBrush(Color.FromArgb(122, 122, 122)))
                    {
                        for (int i = 0; i < snapValues.Count; i++)
                        {
                            int thumbBaseX = GetSliderXForCursorSize(snapValues[i], width, thumbWidth);
                            // Centers the bar on the thumb's middle. Example: thumb X 100, thumb
                            // width 10 and bar width 2 give a bar at 104..106.
                            int markerX = thumbBaseX + thumbWidth / 2 - markerWidth / 2;
                            // Bars that would fall fully outside the strip are skipped. Bars that
                            // cross the edge only partly are still drawn and clipped.
                            if (markerX + markerWidth <= 0 || markerX >= width)
                            {
                                continue;
                            }

                            graphics.FillRectangle(markerBrush, markerX, 0, markerWidth, height);
                        }
                    }
                }
            }

            SetPictureBoxImage(cursorSizeMarkerSurface, markerLine);
        }

        /// <summary>
        /// Only the left button starts a drag. Capturing the mouse keeps MouseMove events coming
        /// while the pointer is outside the surface, so a drag past either end still pins the thumb
        /// to that end.
        /// </summary>
        private void cursorSizeSliderSurface_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            cursorSizeSliderDragging = true;
            cursorSizeSliderSurface.Capture = true;
            SetCursorSizeFromSliderX(e.X);
        }

        private void cursorSizeSliderSurface_MouseMove(object sender, MouseEventArgs e)
        {
            if (cursorSizeSliderDragging)
            {
                SetCursorSizeFromSliderX(e.X);
            }
        }

        /// <summary>
        /// Any button release ends the drag, so a drag can't get stuck on.
        /// </summary>
        private void cursorSizeSliderSurface_MouseUp(object sender, MouseEventArgs e)
        {
            cursorSizeSliderDragging = false;
            cursorSizeSliderSurface.Capture = false;
        }

        private void cursorSizeSliderSurface_SizeChanged(object sender, EventArgs e)
        {
            RenderCursorSizeSlider();
        }

        /// <summary>
        /// Turns a mouse X into a TrackBar value. The pointer is treated as the thumb's center and
        /// the thumb's left X is clamped to 0..maxX. Example: width 210 and thumb 10 give maxX 200.
        /// A mouse X of 105 gives thumb X 100, and with range 100 (Minimum 16) the raw value is
        /// 16+50 = 66, which then goes through snapping.
        /// </summary>
        private void SetCursorSizeFromSliderX(int mouseX)
        {
            if (trackBarCursorSize == null || cursorSizeSliderSurface == null)
            {
                return;
            }

            Rectangle thumbBounds;
            using (Bitmap thumb = Properties.Resources.Cursor_Slider_Thumb)
            {
                thumbBounds = UiImageTrimmer.GetOpaqueBounds(thumb);
            }
            int thumbWidth = thumbBounds.IsEmpty ? 0 : Math.Max(1, (int)Math.Round(thumbBounds.Width * loaderUiScale));
            // maxX is at least 1, so the division below is safe even when the surface is no wider
            // than the thumb.
            int maxX = Math.Max(1, cursorSizeSliderSurface.ClientSize.Width - thumbWidth);
            int thumbX = Math.Max(0, Math.Min(maxX, mouseX - thumbWidth / 2));
            int range = trackBarCursorSize.Maximum - trackBarCursorSize.Minimum;
            int rawValue = trackBarCursorSize.Minimum + (int)Math.Round(thumbX * range / (double)maxX);
            trackBarCursorSize.Value = ApplyCursorSizeSnapping(rawValue);
        }

        /// <summary>
        /// Replaces the raw value with the closest snap value no more than the tolerance away from
        /// it. Otherwise the raw value is kept. A tie keeps the smaller snap value, because the
        /// values ascend and only a strictly smaller distance replaces a choice. Every path ends in
        /// ClampCursorBaseSize.
        /// </summary>
        private int ApplyCursorSizeSnapping(int rawBaseValue)
        {
            List<int> snapValues = GetCursorSizeSnapValues();
            if (snapValues.Count == 0)
            {
                return ClampCursorBaseSize(rawBaseValue);
            }

            int tolerance = GetSnapToleranceInBaseSize();
            if (tolerance <= 0)
            {
                return ClampCursorBaseSize(rawBaseValue);
            }

            int snapped = rawBaseValue;
            int smallestDistance = int.MaxValue;
            for (int i = 0; i < snapValues.Count; i++)
            {
                int distance = Math.Abs(rawBaseValue - snapValues[i]);
                if (distance <= tolerance && distance < smallestDistance)
                {
                    smallestDistance = distance;
                    snapped = snapValues[i];
                }
            }

            return ClampCursorBaseSize(snapped);
        }

        /// <summary>
        /// Converts a 5 px on-screen tolerance into base-size units for the monitor under the mouse
        /// pointer. Example: a metric of 32 at 96 DPI and 48 on that monitor gives round(5*32/48) =
        /// 3. The result is never below 1.
        /// </summary>
        private int GetSnapToleranceInBaseSize()
        {
            int baseCursorWidth = GetSystemMetricsForDpi(SM_CXCURSOR, 96);
            if (baseCursorWidth <= 0)
            {
                baseCursorWidth = CursorBaseSizeTierOrigin;
            }

            Point cursorPosition = Point.Empty;
            GetCursorPos(ref cursorPosition);
            uint dpiX;
            uint dpiY;
            GetCursorMonitorDpi(cursorPosition, out dpiX, out dpiY);
            int currentCursorWidth = GetSystemMetricsForDpi(SM_CXCURSOR, dpiX);
            if (currentCursorWidth <= 0)
            {
                currentCursorWidth = baseCursorWidth;
            }

            int tolerance = (int)Math.Round(5d * baseCursorWidth / currentCursorWidth);
            return Math.Max(1, tolerance);
        }

        /// <summary>
        /// Builds a pack button with the shared style and its click handler. Calling it again with
        /// the same handler on another button is fine, because each button gets its own
        /// subscription.
        /// </summary>
        private Button CreateCursorPackButton(string name, Point location, Size size, EventHandler clickHandler)
        {
            Button button = new Button();
            button.Name = name;
            button.Location = location;
            button.Size = size;
            button.Click += clickHandler;
            ApplyCursorPackButtonStyle(button);
            return button;
        }

        /// <summary>
        /// Styles the button as an image-only control: no text, the Cursor_Apply image stretched as
        /// its background, and a flat look with no border. The hover color equals the normal color,
        /// so hovering shows no change. Only a press dims the button.
        /// </summary>
        private void ApplyCursorPackButtonStyle(Button button)
        {
            if (button == null)
            {
                return;
            }

            button.BackColor = Color.FromArgb(26, 23, 45);
            button.ForeColor = Color.White;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.BorderColor = Color.FromArgb(70, 70, 90);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(26, 23, 45);
            button.FlatAppearance.MouseDownBackColor = DimColor(Color.FromArgb(26, 23, 45), 0.7f);
            button.TextAlign = ContentAlignment.MiddleCenter;
            button.Text = "";
            button.UseVisualStyleBackColor = false;
            button.Font = CreateLoaderButtonFont();
            button.Image = null;
            button.BackgroundImage = Properties.Resources.Cursor_Apply;
            button.BackgroundImageLayout = ImageLayout.Stretch;
            // Can run more than once for the same button. The hook method below handles repeated
            // calls.
            HookCursorPackButtonPressEvents(button);
        }

        private void HookCursorPackButtonPressEvents(Button button)
        {
            if (button == null)
            {
                return;
            }

            // Each handler is removed before it is added. Removing a handler that isn't attached
            // does nothing, so restyling a button leaves exactly one of each.
            button.MouseDown -= CursorPackButton_MouseDown;
            button.MouseUp -= CursorPackButton_MouseUp;
            button.MouseLeave -= CursorPackButton_MouseLeave;
            button.MouseDown += CursorPackButton_MouseDown;
            button.MouseUp += CursorPackButton_MouseUp;
            button.MouseLeave += CursorPackButton_MouseLeave;
        }

        /// <summary>
        /// Only a left press shows the pressed look. Releasing any button, or leaving the button,
        /// restores the normal look.
        /// </summary>
        private void CursorPackButton_MouseDown(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button == null || e.Button != MouseButtons.Left)
            {
                return;
            }

            SetCursorPackButtonPressed(button, true);
        }

        private void CursorPackButton_MouseUp(object sender, MouseEventArgs e)
        {
            SetCursorPackButtonPressed(sender as Button, false);
        }

        private void CursorPackButton_MouseLeave(object sender, EventArgs e)
        {
            SetCursorPackButtonPressed(sender as Button, false);
        }

        /// <summary>
        /// Swaps both the back color and the background image. The pressed image is looked up
        /// first, which stores the current normal image in the cache before the background is
        /// replaced, so the normal look can be restored later.
        /// </summary>
        private void SetCursorPackButtonPressed(Button button, bool pressed)
        {
            if (button == null)
            {
                return;
            }

            button.BackColor = pressed ? DimColor(Color.FromArgb(26, 23, 45), 0.7f) : Color.FromArgb(26, 23, 45);
            button.BackgroundImage = pressed ? GetPressedCursorButtonImage(button) : GetNormalCursorButtonImage(button);
        }

        /// <summary>
        /// Caches the first background image seen for each button. That first call must come while
        /// the normal image is showing, and GetPressedCursorButtonImage makes sure of this by
        /// calling it before the swap.
        /// </summary>
        private Image GetNormalCursorButtonImage(Button button)
        {
            Image normalImage;
            if (cursorButtonNormalImages.TryGetValue(button, out normalImage))
            {
                return normalImage;
            }

            normalImage = button.BackgroundImage;
            cursorButtonNormalImages[button] = normalImage;
            return normalImage;
        }

        /// <summary>
        /// Makes the dimmed copy only once per button and reuses it on later presses. A button with
        /// no background image gets null and shows no image while pressed.
        /// </summary>
        private Image GetPressedCursorButtonImage(Button button)
        {
            Image pressedImage;
            if (cursorButtonPressedImages.TryGetValue(button, out pressedImage))
            {
                return pressedImage;
            }

            Image normalImage = GetNormalCursorButtonImage(button);
            if (normalImage == null)
            {
                return null;
            }

            pressedImage = CreateDimmedImage(normalImage, 0.7f);
            cursorButtonPressedImages[button] = pressedImage;
            return pressedImage;
        }

        /// <summary>
        /// Disposes only the pressed images, because those are the only ones CreateDimmedImage
        /// made. Normal images belong to the buttons and are just dropped from the cache. Both
        /// caches are cleared, so the next press builds them again.
        /// </summary>
        private void DisposeCursorPackButtonImages()
        {
            foreach (Image image in cursorButtonPressedImages.Values)
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }

            cursorButtonPressedImages.Clear();
            cursorButtonNormalImages.Clear();
        }

        /// <summary>
        /// Multiplies red, green and blue by the factor through a color matrix and leaves alpha
        /// alone, so transparent edges stay transparent. Example: at 0.7 a channel of 200 becomes
        /// 140.
        /// </summary>
        private Image CreateDimmedImage(Image source, float factor)
        {
            Bitmap output = new Bitmap(source.Width, source.Height);
            using (Graphics graphics = Graphics.FromImage(output))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                ColorMatrix matrix = new ColorMatrix(new float[][]
                {
                    new float[] { factor, 0f, 0f, 0f, 0f },
                    new float[] { 0f, factor, 0f, 0f, 0f },
                    new float[] { 0f, 0f, factor, 0f, 0f },
                    new float[] { 0f, 0f, 0f, 1f, 0f },
                    new float[] { 0f, 0f, 0f, 0f, 1f }
                });
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(
                    source,
                    new Rectangle(0, 0, output.Width, output.Height),
                    0,
                    0,
                    source.Width,
                    source.Height,
                    GraphicsUnit.Pixel,
                    attributes);
            }

            return output;
        }

        /// <summary>
        /// Scales each color channel by the factor, keeps alpha and clamps to 0..255 for factors
        /// above 1. Example: (26,23,45) at 0.7 becomes (18,16,32), because Math.Round takes 31.5 to
        /// the even 32.
        /// </summary>
        private Color DimColor(Color color, float factor)
        {
            return Color.FromArgb(
                color.A,
                Math.Max(0, Math.Min(255, (int)Math.Round(color.R * factor))),
                Math.Max(0, Math.Min(255, (int)Math.Round(color.G * factor))),
                Math.Max(0, Math.Min(255, (int)Math.Round(color.B * factor))));
        }

        /// <summary>
        /// The Minimum of 16 matches the smallest snap value GetCursorSizeSnapValues will return.
        /// The range set here is the one the slider mapping and the markers read.
        /// </summary>
        private void ApplyCursorSizeTrackBarStyle()
        {
            if (trackBarCursorSize == null)
            {
                return;
            }

            trackBarCursorSize.Minimum = 16;
            trackBarCursorSize.Maximum = MaximumCursorBaseSize;
            trackBarCursorSize.TickFrequency = 8;
            trackBarCursorSize.SmallChange = 1;
            trackBarCursorSize.LargeChange = 8;
            trackBarCursorSize.AutoSize = false;
            trackBarCursorSize.BackColor = Color.FromArgb(26, 23, 45);
        }

        /// <summary>
        /// Colors and fonts are applied before the context menu style. As a result the menu's own
        /// fore color replaces the white that ApplyLoaderSystemFonts gives the menu and its items.
        /// </summary>
        private void ApplyLoaderFixedPixelUi()
        {
            ApplyLoaderTrackBarStyle(trackBarSize);
            ApplyLoaderTrackBarStyle(trackBarRope);
            ApplyLoaderTrackBarStyle(trackBarCursorSize);

            if (ShouldUseSystemFonts())
            {
                ApplyLoaderSystemFonts(this);
                ApplyLoaderSystemFonts(contextMenuStrip1);
            }
            else
            {
                ApplyLoaderFixedPixelFonts(this);
                ApplyLoaderFixedPixelToolStripFonts(contextMenuStrip1);
            }

            ApplyLoaderContextMenuStyle(contextMenuStrip1);
        }

        /// <summary>
        /// False when no preview options are loaded, so the fixed pixel fonts are the default.
        /// </summary>
        private bool ShouldUseSystemFonts()
        {
            return previewOptions != null && previewOptions.UseSystemFonts;
        }

        /// <summary>
        /// Goes through the control tree and gives each control the message-box font family at its
        /// current pixel size and style, at least 9 px, and white text. ScrollBars keep their fore
        /// color.
        /// </summary>
        private void ApplyLoaderSystemFonts(Control root)
        {
            if (root == null)
            {
                return;
            }

            FontStyle style = root.Font != null ? root.Font.Style : FontStyle.Regular;
            float sizePx = root.Font != null ? ConvertFontSizeToPixels(root.Font) : 12f;
            FontFamily family = SystemFonts.MessageBoxFont.FontFamily;
            root.Font = new Font(family, Math.Max(9f, sizePx), style, GraphicsUnit.Pixel);
            if (!(root is ScrollBar))
            {
                root.ForeColor = Color.White;
            }

            foreach (Control child in root.Controls)
            {
                ApplyLoaderSystemFonts(child);
            }
        }

        /// <summary>
        /// Called for contextMenuStrip1. C# picks this overload over the Control one because
        /// ToolStrip derives from Control, so the menu's items are handled here and not its
        /// Controls collection.
        /// </summary>
        private void ApplyLoaderSystemFonts(ToolStrip strip)
        {
            if (strip == null)
            {
                return;
            }

            FontStyle style = strip.Font != null ? strip.Font.Style : FontStyle.Regular;
            float sizePx = strip.Font != null ? ConvertFontSizeToPixels(strip.Font) : ConvertFontSizeToPixels(SystemFonts.MenuFont);
            strip.Font = new Font(SystemFonts.MenuFont.FontFamily, Math.Max(9f, sizePx), style, GraphicsUnit.Pixel);
            strip.ForeColor = Color.White;
            foreach (ToolStripItem item in strip.Items)
            {
                ApplyLoaderSystemFonts(item);
            }
        }

        /// <summary>
        /// Goes into drop-down items as well, so submenus get the same font and white text.
        /// </summary>
        private void ApplyLoaderSystemFonts(ToolStripItem item)
        {
            if (item == null)
            {
                return;
            }

            FontStyle style = item.Font != null ? item.Font.Style : FontStyle.Regular;
            float sizePx = item.Font != null ? ConvertFontSizeToPixels(item.Font) : ConvertFontSizeToPixels(SystemFonts.MenuFont);
            item.Font = new Font(SystemFonts.MenuFont.FontFamily, Math.Max(9f, sizePx), style, GraphicsUnit.Pixel);
            item.ForeColor = Color.White;

            ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
            if (dropDownItem == null)
            {
                return;
            }

            foreach (ToolStripItem child in dropDownItem.DropDownItems)
            {
                ApplyLoaderSystemFonts(child);
            }
        }

        /// <summary>
        /// Each menu and each submenu gets its own renderer instance. The image and check margins
        /// are turned off, so items are drawn with only their text and padding.
        /// </summary>
        private void ApplyLoaderContextMenuStyle(ContextMenuStrip menu)
        {
            if (menu == null)
            {
                return;
            }

            menu.RenderMode = ToolStripRenderMode.Professional;
            menu.Renderer = new LoaderContextMenuRenderer();
            menu.BackColor = LoaderContextMenuRenderer.MenuBackColor;
            menu.ForeColor = LoaderContextMenuRenderer.MenuForeColor;
            menu.ShowImageMargin = false;
            menu.ShowCheckMargin = false;
            menu.Padding = new Padding(2);
            foreach (ToolStripItem item in menu.Items)
            {
                ApplyLoaderContextMenuItemStyle(item);
            }
        }

        private void ApplyLoaderContextMenuItemStyle(ToolStripItem item)
        {
            if (item == null)
            {
                return;
            }

            item.BackColor = LoaderContextMenuRenderer.MenuBackColor;
            item.ForeColor = LoaderContextMenuRenderer.MenuForeColor;
            item.Margin = Padding.Empty;
            item.Padding = new Padding(8, 3, 8, 3);

            ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
            if (dropDownItem == null)
            {
                return;
            }

            dropDownItem.DropDown.RenderMode = ToolStripRenderMode.Professional;
            dropDownItem.DropDown.Renderer = new LoaderContextMenuRenderer();
            dropDownItem.DropDown.BackColor = LoaderContextMenuRenderer.MenuBackColor;
            dropDownItem.DropDown.ForeColor = LoaderContextMenuRenderer.MenuForeColor;
            foreach (ToolStripItem child in dropDownItem.DropDownItems)
            {
                ApplyLoaderContextMenuItemStyle(child);
            }
        }

        /// <summary>
        /// AutoSize is turned off so the Height set here takes effect. EnsureCursorSizeSlider
        /// copies the TrackBar's bounds, so this height reaches the drawn slider only if that copy
        /// runs after this call.
        /// </summary>
        private void ApplyLoaderTrackBarStyle(TrackBar trackBar)
        {
            if (trackBar == null)
            {
                return;
            }

            trackBar.AutoSize = false;
            trackBar.Height = ScaleLoaderValue(24);
            trackBar.BackColor = Color.FromArgb(26, 23, 45);
        }

        /// <summary>
        /// Goes through the control tree and gives each control a pixel font built from its current
        /// font. TrackBars keep their fonts.
        /// </summary>
        private void ApplyLoaderFixedPixelFonts(Control root)
        {
            if (root == null)
            {
                return;
            }

            if (!(root is TrackBar) && root.Font != null)
            {
                root.Font = CreateLoaderPixelFont(root.Font);
            }

            foreach (Control child in root.Controls)
            {
                ApplyLoaderFixedPixelFonts(child);
            }
        }

        private void ApplyLoaderFixedPixelToolStripFonts(ToolStrip strip)
        {
            if (strip == null)
            {
                return;
            }

            if (strip.Font != null)
            {
                strip.Font = CreateLoaderPixelFont(strip.Font);
            }

            foreach (ToolStripItem item in strip.Items)
            {
                ApplyLoaderFixedPixelToolStripFonts(item);
            }
        }

        /// <summary>
        /// Goes into drop-down items so that submenu entries get the same pixel font as the
        /// top-level items.
        /// </summary>
        private void ApplyLoaderFixedPixelToolStripFonts(ToolStripItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.Font != null)
            {
                item.Font = CreateLoaderPixelFont(item.Font);
            }

            ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
            if (dropDownItem == null)
            {
                return;
            }

            foreach (ToolStripItem child in dropDownItem.DropDownItems)
            {
                ApplyLoaderFixedPixelToolStripFonts(child);
            }
        }
    }

}
