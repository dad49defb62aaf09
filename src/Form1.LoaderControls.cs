/*
 * Drives the loader window's extra controls: preview text and link groups, a hand-drawn scroll box
 * for the description, the stacking order of overlapping controls, a 1x/2x UI scale toggle,
 * delayed tooltips, the top-row toggles, and the switch between the timer-driven pendant and a WPF
 * overlay. Scaling works from a snapshot: CaptureLoaderScaleBaseLayout records each control's
 * original bounds, font and layout modes once, and ApplyLoaderUiScale always rescales from that
 * snapshot, then RefreshLoaderScaleDynamicControls re-places the code-created controls and
 * restores the z-order. Capture output depends on the overlay: enabling capture first enables the
 * overlay, and turning the overlay off or closing its window turns capture off. The overlay's
 * per-frame loop and the pendant timer take turns, and each handover restarts the physics clock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Timer = System.Windows.Forms.Timer;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Copies the preview option strings into the window title, the description label and three
        /// link groups. Nothing happens while previewOptions is null, and a blank title leaves the
        /// current window text unchanged.
        /// </summary>
        private void ApplyPreviewTextAndLinks()
        {
            if (previewOptions == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(previewOptions.WindowTitle))
            {
                Text = previewOptions.WindowTitle.Trim();
            }

            if (label1 != null)
            {
                label1.Text = previewOptions.Description ?? "";
                // The label gets a fixed 215x90 box with an equal MaximumSize, so long text stays
                // inside this box instead of growing the label. SetupPreviewDescriptionScrollBox
                // takes its panel's bounds from label1, so if it runs after this, the scroll box
                // uses this size.
                label1.AutoSize = false;
                label1.Size = new Size(215, 90);
                label1.MaximumSize = label1.Size;
            }

            // Each group pairs a link label with an icon picture box. The slot name is the key for
            // that icon's selected file, and the URL field passed by ref is written only when the
            // group turns out to have data.
            ApplyPreviewLinkGroup(linkLabel2, pictureBox4, ref previewLinkBiliUrl,
                previewOptions.LinkBiliText, previewOptions.LinkBiliUrl, "pictureBox4");
            ApplyPreviewLinkGroup(linkLabel1, pictureBox3, ref previewLinkXUrl,
                previewOptions.LinkXText, previewOptions.LinkXUrl, "pictureBox3");
            ApplyPreviewLinkGroup(linkLabel3, pictureBox5, ref previewLinkDownloadUrl,
                previewOptions.LinkDownloadText, previewOptions.LinkDownloadUrl, "pictureBox5");
        }


        /// <summary>
        /// A group is shown only when HasPreviewLinkData finds text, a URL and an icon file. The
        /// label and icon are shown or hidden together, and a hidden icon has its image reference
        /// cleared.
        /// </summary>
        private void ApplyPreviewLinkGroup(LinkLabel label, PictureBox icon, ref string targetUrl,
            string text, string url, string iconSlotName)
        {
            bool hasData = HasPreviewLinkData(text, url, iconSlotName);
            if (label != null)
            {
                label.Visible = hasData;
                label.Text = hasData ? text.Trim() : "";
            }

            if (icon != null)
            {
                icon.Visible = hasData;
                if (!hasData)
                {
                    icon.Image = null;
                }
                else
                {
                    // Only reached for a visible group, so the icon file is known to be selected
                    // at this point.
                    ApplyPreviewLinkIcon(icon, iconSlotName);
                }
            }

            if (hasData)
            {
                // The URL is trimmed the same way as the label text, so surrounding spaces in the
                // options never reach the stored link.
                targetUrl = url.Trim();
            }
        }

        /// <summary>
        /// Loads the slot's selected file as a static image and, when possible, swaps it for a
        /// pixel-style icon sized to the picture box. Math.Max(1, ...) keeps a zero-sized box from
        /// asking for a zero-sized icon. Each early return leaves whatever image the box already
        /// had.
        /// </summary>
        private void ApplyPreviewLinkIcon(PictureBox icon, string iconSlotName)
        {
            if (icon == null)
            {
                return;
            }

            string iconPath;
            if (!TryGetPreviewSelectedFile(iconSlotName, out iconPath))
            {
                return;
            }

            Image iconImage = LoadPreviewStaticImageFromPath(iconSlotName, iconPath);
            if (iconImage == null)
            {
                return;
            }

            // If the pixel conversion returns null, the unconverted image is shown instead, still
            // stretched to fill the box.
            Image pixelIcon = CreatePixelIconImage(iconImage,
                Math.Max(1, icon.Width), Math.Max(1, icon.Height));
            if (pixelIcon != null)
            {
                iconImage = pixelIcon;
            }

            icon.SizeMode = PictureBoxSizeMode.StretchImage;
            icon.Image = iconImage;
        }


        /// <summary>
        /// All three conditions are required. The icon file only has to be present; its path is
        /// read into a local and then discarded.
        /// </summary>
        private bool HasPreviewLinkData(string text, string url, string iconSlotName)
        {
            string iconPath;
            return !string.IsNullOrWhiteSpace(text)
                && !string.IsNullOrWhiteSpace(url)
                && TryGetPreviewSelectedFile(iconSlotName, out iconPath);
        }


        /// <summary>
        /// Replaces label1 with a black panel that holds an auto-sized copy of the text and a
        /// custom scroll bar made of a track panel and a thumb panel. It is skipped for the
        /// cursor-only loader and when label1 is missing. The recursive Find by name means a second
        /// call finds the panel from the first call and returns, so the box is built at most once.
        /// </summary>
        private void SetupPreviewDescriptionScrollBox()
        {
            if (IsCursorOnlyLoader())
            {
                return;
            }

            if (label1 == null)
            {
                return;
            }

            var existingPanels = this.Controls.Find("GeneratedDescriptionPanel", true);
            if (existingPanels != null && existingPanels.Length > 0)
            {
                return;
            }

            // The panel goes into label1's parent and takes label1's location, so both sit in the
            // same coordinate space and overlap exactly.
            Control host = label1.Parent ?? this;
            Panel descPanel = new Panel();
            descPanel.Name = "GeneratedDescriptionPanel";
            descPanel.Location = label1.Location;
            descPanel.Size = label1.Size;
            descPanel.BackColor = Color.Black;
            descPanel.TabStop = true;
            descPanel.Parent = host;

            Label descText = new Label();
            descText.Name = "GeneratedDescriptionText";
            // The text is copied once here; changing label1.Text afterwards does not update the
            // panel.
            descText.Text = label1.Text;
            descText.Font = label1.Font;
            descText.ForeColor = label1.ForeColor;
            descText.BackColor = Color.Black;
            descText.AutoSize = true;
            // A maximum width of 196 with a height of 0 makes the AutoSize label wrap at 196
            // pixels and grow downward without limit. Its resulting height is what the scroll
            // range is measured from.
            descText.MaximumSize = new Size(196, 0);
            descText.Location = new Point(0, 0);
            descText.Parent = descPanel;

            Panel scrollTrack = new Panel();
            scrollTrack.Name = "GeneratedDescriptionScrollTrack";
            scrollTrack.BackColor = Color.Black;
            scrollTrack.Width = 10;
            scrollTrack.Height = descPanel.Height;
            // The track sits at the panel's right edge, and its anchors keep it there and stretch
            // it if the panel is resized.
            scrollTrack.Location = new Point(descPanel.Width - scrollTrack.Width, 0);
            scrollTrack.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            scrollTrack.Parent = descPanel;

            // The 6-pixel thumb with a 2-pixel left offset sits centred in the 10-pixel track. Its
            // height of 24 is only a starting value that updateScroll replaces.
            Panel scrollThumb = new Panel();
            scrollThumb.Name = "GeneratedDescriptionScrollThumb";
            scrollThumb.BackColor = Color.FromArgb(55, 55, 55);
            scrollThumb.Width = 6;
            scrollThumb.Left = 2;
            scrollThumb.Top = 0;
            scrollThumb.Height = 24;
            scrollThumb.Parent = scrollTrack;

            // These locals are captured by the lambdas below, so the scroll position and drag
            // state of the box live in those closures rather than in form fields.
            int scrollY = 0;
            bool dragging = false;
            int dragStartMouseY = 0;
            int dragStartScrollY = 0;
            // Content height is the text height plus 4 pixels of padding, and at least the panel
            // height. For example, with a 90-pixel panel and 176-pixel text: content 180,
            // maxScroll 90, and the thumb height is 90*90/180 = 45 (if that is above the minimum).
            // At scrollY 90 the thumb top is 90*(90-45)/90 = 45, so its bottom meets the end of
            // the track.
            Action updateScroll = () =>
            {
                int contentHeight = Math.Max(descPanel.Height, descText.Height + 4);
                int maxScroll = Math.Max(0, contentHeight - descPanel.Height);
                // Every handler may push scrollY out of range; this clamp is the only place it is
                // brought back between 0 and maxScroll before the text is moved.
                scrollY = Math.Max(0, Math.Min(maxScroll, scrollY));
                descText.Top = -scrollY;

                bool needsScroll = maxScroll > 0;
                scrollTrack.Visible = needsScroll;
                scrollThumb.Visible = needsScroll;
                if (!needsScroll)
                {
                    // With nothing to scroll, scrollY has just been clamped to 0, so the text
                    // stays at the top and the bar stays hidden.
                    return;
                }

                int thumbHeight = Math.Max(DescriptionScrollBoxConstants.MinimumScrollThumbHeight,
                    descPanel.Height * descPanel.Height / contentHeight);
                int trackHeight = Math.Max(1, scrollTrack.Height);
                int thumbTop = maxScroll == 0 ? 0 : scrollY * Math.Max(0, trackHeight - thumbHeight) / maxScroll;
                scrollThumb.Height = thumbHeight;
                scrollThumb.Top = thumbTop;
            };

            // Wheel up (positive delta) lowers scrollY by one step and wheel down raises it. Any
            // delta size moves exactly one DescriptionScrollWheelStep. The handler is attached to
            // all four parts so the wheel works wherever the pointer is over the box.
            MouseEventHandler wheelScroll = (sender, e) =>
            {
                scrollY -= e.Delta > 0 ? DescriptionScrollWheelStep : -DescriptionScrollWheelStep;
                updateScroll();
            };
            descPanel.MouseWheel += wheelScroll;
            descText.MouseWheel += wheelScroll;
            scrollTrack.MouseWheel += wheelScroll;
            scrollThumb.MouseWheel += wheelScroll;
            // Entering the panel or the text asks for focus on the panel, because WinForms sends
            // wheel messages to the focused control.
            descPanel.MouseEnter += (sender, e) => descPanel.Focus();
            descText.MouseEnter += (sender, e) => descPanel.Focus();

            scrollThumb.MouseDown += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left || !scrollThumb.Visible)
                {
                    return;
                }

                dragging = true;
                // Screen coordinates are used because the thumb itself moves during the drag,
                // which would shift its own client coordinates under the pointer.
                dragStartMouseY = scrollThumb.PointToScreen(new Point(e.X, e.Y)).Y;
                dragStartScrollY = scrollY;
            };
            scrollThumb.MouseMove += (sender, e) =>
            {
                if (!dragging || !scrollThumb.Visible)
                {
                    return;
                }

                // Recomputes the same geometry as updateScroll so that pointer movement maps onto
                // content pixels: travel is how far the thumb can move. With maxScroll 90 and
                // travel 45, dragging 10 pixels scrolls the text by 20.
                int contentHeight = Math.Max(descPanel.Height, descText.Height + 4);
                int maxScroll = Math.Max(0, contentHeight - descPanel.Height);
                int thumbHeight = Math.Max(DescriptionScrollBoxConstants.MinimumScrollThumbHeight,
                    descPanel.Height * descPanel.Height / Math.Max(1, contentHeight));
                int travel = Math.Max(1, scrollTrack.Height - thumbHeight);
                int nowScreenY = scrollThumb.PointToScreen(new Point(e.X, e.Y)).Y;
                scrollY = dragStartScrollY + (nowScreenY - dragStartMouseY) * maxScroll / travel;
                updateScroll();
            };
            // Releasing the button ends the drag; further moves are then ignored until the next
            // left press on the thumb.
            scrollThumb.MouseUp += (sender, e) => dragging = false;
            // A left click on the track jumps in proportion to the click height. With a 90-pixel
            // track, a click at y 45 and maxScroll 90, scrollY becomes 45 before updateScroll
            // clamps and places the thumb.
            scrollTrack.MouseDown += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left || !scrollTrack.Visible)
                {
                    return;
                }

                int contentHeight = Math.Max(descPanel.Height, descText.Height + 4);
                int maxScroll = Math.Max(0, contentHeight - descPanel.Height);
                scrollY = maxScroll * e.Y / Math.Max(1, scrollTrack.Height);
                updateScroll();
            };

            // label1 stays on the form but hidden, sized like the panel, while the panel is
            // brought to the front in its place.
            label1.Visible = false;
            label1.AutoSize = false;
            label1.Size = descPanel.Size;
            descPanel.BringToFront();
            // This first call sets the bar's visibility and the thumb size for the initial text.
            updateScroll();
        }

        /// <summary>
        /// Each BringToFront puts a control on top of its parent's z-order, so a control raised
        /// later ends up above one raised earlier in the same parent. The order of this method is
        /// therefore the stacking order, with the last entries on top. It runs again after every
        /// rescale through RefreshLoaderScaleDynamicControls.
        /// </summary>
        private void BringLoaderControlsToFront()
        {
            if (picenable != null)
            {
                picenable.BringToFront();
            }

            if (btnPendantSwitch != null)
            {
                btnPendantSwitch.BringToFront();
            }

            if (textBox1 != null)
            {
                textBox1.BringToFront();
            }

            if (lblBackgroundRunHint != null)
            {
                lblBackgroundRunHint.BringToFront();
            }

            if (textBox2 != null)
            {
                textBox2.BringToFront();
            }

            if (textBox5 != null)
            {
                textBox5.BringToFront();
            }

            // The size and rope sliders stay above the description, where the designer put them.
            foreach (Control slider in new Control[] { trackBarSize, imagesizenub, pictureBox6, trackBarRope, ropeLengthLabel, pictureBox7 })
            {
                if (slider != null)
                {
                    slider.BringToFront();
                }
            }

            if (pictureBox4 != null)
            {
                pictureBox4.BringToFront();
            }

            if (linkLabel2 != null)
            {
                linkLabel2.BringToFront();
            }

            if (pictureBox3 != null)
            {
                pictureBox3.BringToFront();
            }

            if (linkLabel1 != null)
            {
                linkLabel1.BringToFront();
            }

            if (pictureBox5 != null)
            {
                pictureBox5.BringToFront();
            }

            if (linkLabel3 != null)
            {
                linkLabel3.BringToFront();
            }

            if (btnInstallCursorPack != null)
            {
                btnInstallCursorPack.BringToFront();
            }

            if (cursorSizeSliderSurface != null)
            {
                cursorSizeSliderSurface.BringToFront();
            }

            if (cursorSizeMarkerSurface != null)
            {
                cursorSizeMarkerSurface.BringToFront();
            }

            // The designer put the restore button above the cursor size slider; the slider
            // surface drawn over the slider must not cover it.
            if (btnRestoreDefaultCursor != null)
            {
                btnRestoreDefaultCursor.BringToFront();
            }

            if (lblCursorSizeValue != null)
            {
                lblCursorSizeValue.BringToFront();
            }

            if (lblCursorSizeBase != null)
            {
                lblCursorSizeBase.BringToFront();
            }

            // These controls are raised only while visible; hidden ones keep their place in the
            // z-order.
            if (Chit2 != null && Chit2.Visible)
            {
                Chit2.BringToFront();
            }

            if (RecordButton != null && RecordButton.Visible)
            {
                RecordButton.BringToFront();
            }

            if (Cursorpoint2 != null && Cursorpoint2.Visible)
            {
                Cursorpoint2.BringToFront();
            }

            if (picLoaderScale != null && picLoaderScale.Visible)
            {
                picLoaderScale.BringToFront();
            }

            if (picCursorAutoRepair != null && picCursorAutoRepair.Visible)
            {
                picCursorAutoRepair.BringToFront();
            }

            // This picture box is checked for disposal rather than visibility, so it is raised
            // even while it is hidden.
            if (picCursorSizeText != null && !picCursorSizeText.IsDisposed)
            {
                picCursorSizeText.BringToFront();
            }
        }

        /// <summary>
        /// Does nothing in preview mode, or when picno is missing, since picno's parent is where
        /// the button goes. The button and its mouse handlers are created once. Later calls,
        /// including the one after each rescale, only reparent, resize, re-place and redraw it from
        /// CursorOnlyLoaderScaleButtonBounds at the current scale.
        /// </summary>
        private void ConfigureLoaderScaleButton()
        {
            if (previewMode || picno == null)
            {
                return;
            }

            if (loaderScaleSprite == null)
            {
                loaderScaleSprite = LoadLoaderScaleSprite();
            }

            if (picLoaderScale == null)
            {
                picLoaderScale = new PictureBox();
                picLoaderScale.Name = "picLoaderScale";
                picLoaderScale.BackColor = Color.Transparent;
                picLoaderScale.SizeMode = PictureBoxSizeMode.StretchImage;
                picLoaderScale.TabStop = false;
                picLoaderScale.Cursor = AppCursors.Hand;
                picLoaderScale.MouseClick += new MouseEventHandler(picLoaderScale_MouseClick);
                picLoaderScale.MouseDown += new MouseEventHandler(picLoaderScale_MouseDown);
                picLoaderScale.MouseUp += new MouseEventHandler(picLoaderScale_MouseUp);
            }

            Control parent = picno.Parent ?? this;
            // If the button is in a different parent, it is removed from there first, so it is
            // never held by two parents.
            if (!ReferenceEquals(picLoaderScale.Parent, parent))
            {
                if (picLoaderScale.Parent != null)
                {
                    picLoaderScale.Parent.Controls.Remove(picLoaderScale);
                }

                parent.Controls.Add(picLoaderScale);
            }

            picLoaderScale.Size = ScaleLoaderSize(CursorOnlyLoaderScaleButtonBounds.Size, loaderUiScale);
            picLoaderScale.Location = new Point(
                ScaleLoaderValue(CursorOnlyLoaderScaleButtonBounds.Left),
                ScaleLoaderValue(CursorOnlyLoaderScaleButtonBounds.Top));
            // Removing the Tick handler before adding it leaves exactly one subscription however
            // often this method runs. Each tick is 50 milliseconds.
            loaderScaleTimer.Interval = 50;
            loaderScaleTimer.Tick -= LoaderScaleTimer_Tick;
            loaderScaleTimer.Tick += LoaderScaleTimer_Tick;
            // Shows the current frame of a three-frame sprite, so a redraw after rescaling keeps
            // the press animation's current frame.
            SetPictureBoxImage(picLoaderScale, GetFrame(loaderScaleSprite, 3, loaderScaleFrame));
            picLoaderScale.BringToFront();
        }

        /// <summary>
        /// Copies the "Double" resource into a new Bitmap owned by the form. A missing resource, a
        /// resource that is not a Bitmap, or any exception gives null.
        /// </summary>
        private Bitmap LoadLoaderScaleSprite()
        {
            try
            {
                object resource = Properties.Resources.ResourceManager.GetObject("Double");
                Bitmap source = resource as Bitmap;
                if (source != null)
                {
                    return new Bitmap(source);
                }
            }
            catch
            {
            }

            return null;
        }

        private void LoaderScaleTimer_Tick(object sender, EventArgs e)
        {
            // Advances the press animation one frame. The frame index is passed by ref, so
            // StepPressSprite updates loaderScaleFrame directly, guided by the pressing flag.
            StepPressSprite(ref loaderScaleFrame, loaderScaleIsPressing, picLoaderScale, loaderScaleSprite, loaderScaleTimer);
        }

        private void picLoaderScale_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Pressing sets the flag and starts the timer, so the animation steps in its pressed
            // direction.
            loaderScaleIsPressing = true;
            loaderScaleTimer.Start();
        }

        private void picLoaderScale_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Release clears the flag and starts the timer again, so the following steps run in
            // the released state.
            loaderScaleIsPressing = false;
            loaderScaleTimer.Start();
        }

        private void picLoaderScale_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // The click is converted to screen and form-client coordinates so the window can be
            // rescaled around the point that was clicked.
            Point screenPoint = picLoaderScale.PointToScreen(e.Location);
            Point clientPoint = PointToClient(screenPoint);
            ApplyLoaderUiScale(GetNextLoaderUiScale(), screenPoint, clientPoint);
        }

        private void ApplyLoaderUiScale(float nextScale)
        {
            // An empty anchor selects the branch that keeps the window centre where it was.
            ApplyLoaderUiScale(nextScale, Point.Empty, Point.Empty);
        }

        private void ApplyLoaderUiScale(float nextScale, Point screenAnchor, Point clientAnchor)
        {
            // A non-positive scale, or one within 0.001 of the current scale, is ignored, so
            // repeated clicks at the same scale do no work.
            if (nextScale <= 0f || Math.Abs(nextScale - loaderUiScale) < 0.001f)
            {
                return;
            }

            Point oldCenter = new Point(Left + Width / 2, Top + Height / 2);
            bool anchorWindow = !screenAnchor.IsEmpty;
            float anchorX = 0.5f;
            float anchorY = 0.5f;
            // The anchor is the click's relative position in the window, clamped to 0..1. Example:
            // a 200x100 window clicked at client (50, 25), screen (350, 225), gives 0.25 and 0.25.
            // After doubling to 400x200, Left becomes 350 - 100 = 250 and Top 225 - 50 = 175, so
            // the clicked point stays under the pointer.
            if (anchorWindow && Width > 0 && Height > 0)
            {
                anchorX = Math.Max(0f, Math.Min(1f, (float)clientAnchor.X / Width));
                anchorY = Math.Max(0f, Math.Min(1f, (float)clientAnchor.Y / Height));
            }

            // Layout is suspended while many bounds change and resumed with a layout pass at the
            // end.
            SuspendLayout();
            // The base layout is captured only once. Every later rescale is computed from that
            // same base, so switching between 1x and 2x repeatedly does not pile up rounding
            // errors.
            if (loaderScaleStates.Count == 0 || loaderScaleBaseFormSize.IsEmpty)
            {
                CaptureLoaderScaleBaseLayout();
            }

            Size = ScaleLoaderSize(loaderScaleBaseFormSize, nextScale);
            // Iterates over a copied array of the entries, so the dictionary can change during the
            // loop without breaking the enumeration.
            foreach (KeyValuePair<Control, LoaderScaleState> pair in loaderScaleStates.ToArray())
            {
                Control control = pair.Key;
                if (control == null || control.IsDisposed)
                {
                    continue;
                }

                LoaderScaleState state = pair.Value;
                // At any scale other than 1, pictures are stretched and background images use
                // Stretch. At 1, the captured modes come back. The two text pictures are always
                // Zoom so their aspect ratio is kept.
                bool useFixedPixelIconScale = Math.Abs(nextScale - 1f) >= 0.001f;
                PictureBox picture = control as PictureBox;
                // Minimum and maximum sizes are set before Bounds, so the new bounds are not
                // clipped by constraints from the previous scale.
                control.MinimumSize = ScaleLoaderConstraintSize(state.MinimumSize, nextScale);
                control.MaximumSize = ScaleLoaderConstraintSize(state.MaximumSize, nextScale);
                if (picture != null)
                {
                    bool alwaysZoom = ReferenceEquals(picture, picInstallCursorPackText)
                        || ReferenceEquals(picture, picCursorSizeText);
                    picture.SizeMode = alwaysZoom
                        ? PictureBoxSizeMode.Zoom
                        : (useFixedPixelIconScale ? PictureBoxSizeMode.StretchImage : state.PictureBoxSizeMode);
                }
                control.Bounds = ScaleLoaderRectangle(state.Bounds, nextScale);
                if (state.Font != null)
                {
                    ApplyScaledLoaderControlFont(control, state.Font, nextScale);
                }
                Button buttonControl = control as Button;
                if (buttonControl != null && buttonControl.BackgroundImage != null)
                {
                    buttonControl.BackgroundImageLayout = ImageLayout.Stretch;
                }

                if (control.BackgroundImage != null)
                {
                    control.BackgroundImageLayout = useFixedPixelIconScale
                        ? ImageLayout.Stretch
                        : state.BackgroundImageLayout;
                }
            }

            // The new scale is stored before the helpers run, because ApplyLoaderFixedPixelUi,
            // ScaleLoaderValue and the toggle size and location methods read loaderUiScale.
            loaderUiScale = nextScale;
            ApplyLoaderFixedPixelUi();
            RefreshLoaderScaleDynamicControls();
            if (anchorWindow)
            {
                Left = screenAnchor.X - (int)Math.Round(Width * anchorX);
                Top = screenAnchor.Y - (int)Math.Round(Height * anchorY);
                // After the window is placed around the anchor, it is pulled back so that part of
                // it stays on the anchor's screen.
                KeepLoaderScaleWindowReachable(screenAnchor);
            }
            else
            {
                // Without an anchor, the window keeps its centre. With the centre at (500, 400)
                // and a new width of 400, Left becomes 300.
                Left = oldCenter.X - Width / 2;
                Top = oldCenter.Y - Height / 2;
            }

            ResumeLayout(true);
            Refresh();
        }

        /// <summary>
        /// Keeps at least 80 pixels across and 60 down (or the whole window, if it is smaller)
        /// inside the working area of the screen that holds the anchor. Example: with the work
        /// area's right edge at 1920 and Left at 1900, Left moves to 1840. A window pushed past the
        /// left edge gets Left = areaLeft + 80 - Width, leaving its right 80 pixels visible.
        /// </summary>
        private void KeepLoaderScaleWindowReachable(Point screenAnchor)
        {
            var workingArea = Screen.FromPoint(screenAnchor).WorkingArea;
            int keepVisibleX = Math.Min(80, Math.Max(1, Width));
            int keepVisibleY = Math.Min(60, Math.Max(1, Height));
            if (Left > workingArea.Right - keepVisibleX)
            {
                Left = workingArea.Right - keepVisibleX;
            }

            if (Top > workingArea.Bottom - keepVisibleY)
            {
                Top = workingArea.Bottom - keepVisibleY;
            }

            if (Right < workingArea.Left + keepVisibleX)
            {
                Left = workingArea.Left + keepVisibleX - Width;
            }

            if (Bottom < workingArea.Top + keepVisibleY)
            {
                Top = workingArea.Top + keepVisibleY - Height;
            }
        }

        /// <summary>
        /// Controls created or placed in code are not driven by the snapshot's scaling, so each is
        /// re-placed here from the current scale. BringLoaderControlsToFront runs last so the final
        /// z-order includes them.
        /// </summary>
        private void RefreshLoaderScaleDynamicControls()
        {
            ConfigureHitInputToggle();
            ConfigureCursorPointToggle();
            ConfigureLoaderScaleButton();
            ApplyCursorOnlyPictureIcon();
            RenderCursorSizeSlider();
            BringLoaderControlsToFront();
        }

        /// <summary>
        /// Records the form size and every control in the tree, replacing any earlier snapshot.
        /// ApplyLoaderUiScale calls it only when no snapshot exists.
        /// </summary>
        private void CaptureLoaderScaleBaseLayout()
        {
            loaderScaleBaseFormSize = Size;
            loaderScaleStates.Clear();
            CaptureLoaderScaleBaseLayout(Controls);
        }

        private void CaptureLoaderScaleBaseLayout(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                PictureBox picture = control as PictureBox;
                // The indexer overwrites any entry for the same control. Non-picture controls
                // store Normal as a placeholder size mode that is only read for PictureBox. The
                // stored font is the control's Font reference at capture time, and it is reused as
                // the base font whenever the scale returns to 1.
                loaderScaleStates[control] = new LoaderScaleState(control.Bounds, control.Font,
                    picture == null ? PictureBoxSizeMode.Normal : picture.SizeMode,
                    control.BackgroundImageLayout, control.MinimumSize, control.MaximumSize);
                if (control.HasChildren)
                {
                    CaptureLoaderScaleBaseLayout(control.Controls);
                }
            }
        }

        /// <summary>
        /// Position is rounded and may be 0, while width and height are kept at least 1. Math.Round
        /// rounds halves to even, so a width of 33 at scale 0.5 (16.5) becomes 16; at scale 2, (10,
        /// 5, 33, 1) becomes (20, 10, 66, 2).
        /// </summary>
        private static Rectangle ScaleLoaderRectangle(Rectangle value, float scale)
        {
            return new Rectangle(
                (int)Math.Round(value.X * scale),
                (int)Math.Round(value.Y * scale),
                Math.Max(1, (int)Math.Round(value.Width * scale)),
                Math.Max(1, (int)Math.Round(value.Height * scale)));
        }

        private static Size ScaleLoaderSize(Size value, float scale)
        {
            return new Size(
                Math.Max(1, (int)Math.Round(value.Width * scale)),
                Math.Max(1, (int)Math.Round(value.Height * scale)));
        }

        /// <summary>
        /// In WinForms a 0 component of MinimumSize or MaximumSize means no limit, so zeros stay
        /// zero and a non-zero limit never rounds down to 0.
        /// </summary>
        private static Size ScaleLoaderConstraintSize(Size value, float scale)
        {
            if (value.IsEmpty)
            {
                return Size.Empty;
            }

            return new Size(
                value.Width == 0 ? 0 : Math.Max(1, (int)Math.Round(value.Width * scale)),
                value.Height == 0 ? 0 : Math.Max(1, (int)Math.Round(value.Height * scale)));
        }

        /// <summary>
        /// Scales one length by the current UI scale, with a floor of 1; for example, 16 at scale 2
        /// becomes 32, and 0 becomes 1.
        /// </summary>
        private int ScaleLoaderValue(int value)
        {
            return Math.Max(1, (int)Math.Round(value * loaderUiScale));
        }

        private float GetNextLoaderUiScale()
        {
            // This toggles between 1x and 2x. Any scale under 1.5 goes to 2, and anything else
            // goes back to 1.
            return loaderUiScale < 1.5f ? 2f : 1f;
        }

        /// <summary>
        /// A 10x12 top-row toggle at scale 1 becomes 20x24 at scale 2.
        /// </summary>
        private Size GetLoaderTopToggleSize()
        {
            return ScaleLoaderSize(new Size(10, 12), loaderUiScale);
        }

        /// <summary>
        /// An 18x18 bottom toggle at scale 1 becomes 36x36 at scale 2.
        /// </summary>
        private Size GetLoaderBottomToggleSize()
        {
            return ScaleLoaderSize(new Size(18, 18), loaderUiScale);
        }

        /// <summary>
        /// The top row starts 16 scaled pixels right of Main, and each toggle steps by its width
        /// plus a 6-pixel gap. At scale 1, index 1 lands at Main.Left + 16 + 16; at scale 2 it
        /// lands at Main.Left + 32 + (20 + 12). Without Main, the origin is 0, and negative results
        /// are clamped to 0.
        /// </summary>
        private Point GetLoaderTopToggleLocation(int index)
        {
            Size size = GetLoaderTopToggleSize();
            int mainLeft = Main != null ? Main.Left : 0;
            int mainTop = Main != null ? Main.Top : 0;
            int x = mainLeft + ScaleLoaderValue(16) + index * (size.Width + ScaleLoaderValue(6));
            int y = mainTop + ScaleLoaderValue(LoaderTopToggleY);
            return new Point(Math.Max(0, x), Math.Max(0, y));
        }

        /// <summary>
        /// Places a control 16 scaled pixels in from Main's right and bottom edges, or from the
        /// client area when Main is missing. With Main.Right at 300, a 36-pixel-wide control at
        /// scale 2 gets x = 300 - 36 - 32 = 232.
        /// </summary>
        private Point GetLoaderBottomRightToggleLocation(Size controlSize)
        {
            int areaWidth = Main != null ? Main.Right : ClientSize.Width;
            int areaBottom = Main != null ? Main.Bottom : ClientSize.Height;
            int x = areaWidth - controlSize.Width - ScaleLoaderValue(16);
            int y = areaBottom - controlSize.Height - ScaleLoaderValue(16);
            return new Point(Math.Max(0, x), Math.Max(0, y));
        }

        private void ApplyScaledLoaderControlFont(Control control, Font baseFont, float scale)
        {
            if (control == null || baseFont == null)
            {
                return;
            }

            // The previous font is disposed only if it is not the captured base font. The base
            // instance is reused every time the scale returns to 1. A font read from the parent is
            // not the control's own, and the parent still draws with it.
            Font oldFont = control.Font != null && !ReferenceEquals(control.Font, baseFont)
                && (control.Parent == null || !ReferenceEquals(control.Font, control.Parent.Font))
                ? control.Font
                : null;
            // At scale 1 the captured base font instance itself is restored instead of a copy of
            // it.
            if (Math.Abs(scale - 1f) < 0.001f)
            {
                control.Font = baseFont;
            }
            else
            {
                // The new size is set in pixels: the base font's pixel size times the scale, at
                // least 1. A 12-pixel font at scale 2 becomes 24 pixels, keeping the family, style
                // and character set.
                float pixelSize = Math.Max(1f, ConvertFontSizeToPixels(baseFont) * scale);
                control.Font = new Font(baseFont.FontFamily, pixelSize, baseFont.Style,
                    GraphicsUnit.Pixel, baseFont.GdiCharSet, baseFont.GdiVerticalFont);
            }
            if (oldFont != null)
            {
                oldFont.Dispose();
            }
        }

        /// <summary>
        /// The text is kept in a dictionary and shown by this class's own timer. SetToolTip with an
        /// empty string keeps the ToolTip from showing anything on its own. The handlers are
        /// removed before being added, so registering again after a rescale or a text change leaves
        /// one subscription and the latest text. Null or empty text is ignored, and any earlier
        /// text stays.
        /// </summary>
        private void RegisterLoaderToolTip(Control control, string text)
        {
            if (control == null || string.IsNullOrEmpty(text))
            {
                return;
            }

            EnsureLoaderToolTip();
            loaderToolTipTexts[control] = text;
            loaderToolTip.SetToolTip(control, "");
            control.MouseEnter -= LoaderToolTipTarget_MouseEnter;
            control.MouseLeave -= LoaderToolTipTarget_MouseLeave;
            control.MouseEnter += LoaderToolTipTarget_MouseEnter;
            control.MouseLeave += LoaderToolTipTarget_MouseLeave;
        }

        /// <summary>
        /// The ToolTip and the timer are created lazily. Each call stops the timer, so a tooltip
        /// that was waiting to appear is cancelled, then sets the delay and wires the Tick handler
        /// exactly once.
        /// </summary>
        private void EnsureLoaderToolTip()
        {
            if (loaderToolTip == null)
            {
                loaderToolTip = new ToolTip();
                loaderToolTip.AutoPopDelay = 5000;
                loaderToolTip.InitialDelay = 0;
                loaderToolTip.ReshowDelay = 100;
                loaderToolTip.ShowAlways = true;
            }

            if (loaderToolTipTimer == null)
            {
                loaderToolTipTimer = new Timer();
            }

            loaderToolTipTimer.Stop();
            loaderToolTipTimer.Interval = LoaderToolTipDelayMilliseconds;
            loaderToolTipTimer.Tick -= LoaderToolTipTimer_Tick;
            loaderToolTipTimer.Tick += LoaderToolTipTimer_Tick;
        }

        private void LoaderToolTipTarget_MouseEnter(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control == null || loaderToolTipTimer == null)
            {
                return;
            }

            // Stop followed by Start resets the countdown, so the delay always runs from the most
            // recent enter.
            pendingLoaderToolTipControl = control;
            loaderToolTipTimer.Stop();
            loaderToolTipTimer.Start();
        }

        private void LoaderToolTipTarget_MouseLeave(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (loaderToolTipTimer != null)
            {
                loaderToolTipTimer.Stop();
            }
            if (loaderToolTip != null && control != null)
            {
                loaderToolTip.Hide(control);
            }
            // The pending control is cleared only when it is the one being left, so a late leave
            // from another control cannot cancel a newer wait.
            if (ReferenceEquals(pendingLoaderToolTipControl, control))
            {
                pendingLoaderToolTipControl = null;
            }
        }

        private void LoaderToolTipTimer_Tick(object sender, EventArgs e)
        {
            // The timer is used one shot at a time: it stops on its first tick.
            loaderToolTipTimer.Stop();
            Control control = pendingLoaderToolTipControl;
            if (control == null || loaderToolTip == null)
            {
                return;
            }

            string text;
            if (!loaderToolTipTexts.TryGetValue(control, out text) || string.IsNullOrEmpty(text))
            {
                return;
            }

            // The tooltip appears only if the pointer is still inside the control when the delay
            // ends. It is shown 34 pixels above the pointer for 5 seconds.
            Point location = control.PointToClient(Cursor.Position);
            if (!control.ClientRectangle.Contains(location))
            {
                return;
            }

            loaderToolTip.Show(text, control, location.X, location.Y - 34, 5000);
        }

        /// <summary>
        /// The mouse handlers stay attached to their controls, but they return early once the timer
        /// is null. The next RegisterLoaderToolTip builds a new ToolTip and timer.
        /// </summary>
        private void DisposeLoaderToolTip()
        {
            if (loaderToolTipTimer != null)
            {
                loaderToolTipTimer.Stop();
                loaderToolTipTimer.Dispose();
                loaderToolTipTimer = null;
            }

            if (loaderToolTip != null)
            {
                loaderToolTip.Dispose();
                loaderToolTip = null;
            }

            loaderToolTipTexts.Clear();
            pendingLoaderToolTipControl = null;
        }

        /// <summary>
        /// Places the middle-click toggle first in the top row. It runs again on every rescale,
        /// so the control and its handler are made only once.
        /// </summary>
        private void ConfigureHitInputToggle()
        {
            if (Chit2 == null)
            {
                // Created only on the first call; later calls reuse the same picture box and its
                // click handler.
                Chit2 = CreateLoaderTopToggle("Chit2", Chit2_Click);
            }

            Chit2.Bounds = new Rectangle(GetLoaderTopToggleLocation(0), GetLoaderTopToggleSize());
            RegisterLoaderToolTip(Chit2, Localization.Text("loader.tooltip.disableMiddleClick", "禁用中键"));
            // The image follows hitInputEnabled, so a redraw after rescaling shows the current
            // state.
            UpdateHitInputToggleVisual();
            Chit2.BringToFront();
        }

        /// <summary>
        /// Places the common-anchor toggle second in the top row, the same way as the
        /// middle-click toggle.
        /// </summary>
        private void ConfigureCursorPointToggle()
        {
            if (Cursorpoint2 == null)
            {
                // The click handler is a lambda that toggles the anchor coordinate mode; the
                // visual update comes from UpdateCursorPointToggleVisual.
                Cursorpoint2 = CreateLoaderTopToggle("Cursorpoint2",
                    (sender, e) => ToggleCursorAnchorCoordinateMode());
            }

            Cursorpoint2.Bounds = new Rectangle(GetLoaderTopToggleLocation(1), GetLoaderTopToggleSize());
            RegisterLoaderToolTip(Cursorpoint2, Localization.Text("loader.tooltip.anchorPreset", "切换通用挂点"));
            UpdateCursorPointToggleVisual();
            Cursorpoint2.BringToFront();
        }

        /// <summary>
        /// The top-row toggles live on the form itself, because GetLoaderTopToggleLocation gives
        /// form coordinates.
        /// </summary>
        private PictureBox CreateLoaderTopToggle(string name, EventHandler clickHandler)
        {
            PictureBox toggle = new PictureBox();
            toggle.Name = name;
            toggle.BackColor = Color.Transparent;
            toggle.SizeMode = PictureBoxSizeMode.StretchImage;
            toggle.TabStop = false;
            toggle.Cursor = AppCursors.Hand;
            toggle.Click += clickHandler;
            // The toggle is added to the form's own Controls. If that happens after the scale
            // snapshot was taken, it is not in the snapshot, and its size comes only from the
            // Configure methods.
            Controls.Add(toggle);
            return toggle;
        }

        private void UpdateCursorPointToggleVisual()
        {
            if (Cursorpoint2 == null)
            {
                return;
            }

            // There is no sprite of its own for this toggle, so it shares the two-frame on/off
            // sprite of the middle-click toggle next to it. Frame 0 shows the common anchors on.
            SetPictureBoxImage(Cursorpoint2,
                GetFrame(Properties.Resources.Chit2, 2, useCursorImagePresetAnchorCoordinates ? 0 : 1));
        }

        private void Chit2_Click(object sender, EventArgs e)
        {
            // When input is turned back on, _wasMouseDown is set from the current middle-button
            // state, so the next comparison starts from the button's real state.
            hitInputEnabled = !hitInputEnabled;
            if (hitInputEnabled)
            {
                _wasMouseDown = (Control.MouseButtons & MouseButtons.Middle) == MouseButtons.Middle;
            }

            UpdateHitInputToggleVisual();
        }

        private void UpdateHitInputToggleVisual()
        {
            if (Chit2 == null)
            {
                return;
            }

            // Frame 0 of the two-frame sprite shows the enabled state and frame 1 shows disabled.
            SetPictureBoxImage(Chit2,
                GetFrame(Properties.Resources.Chit2, 2, hitInputEnabled ? 0 : 1));
        }

        private void ConfigureObsCaptureToggle()
        {
            // Both the record and smooth-overlay buttons are hidden here through
            // HideCursorOnlyControl.
            HideCursorOnlyControl(RecordButton);
            HideCursorOnlyControl(SmoothButton);
        }

        private void RecordButton_Click(object sender, EventArgs e)
        {
            SetGameCaptureOutputEnabled(!obsCaptureEnabled);
        }

        private void UpdateObsCaptureToggleVisual()
        {
            if (RecordButton == null)
            {
                return;
            }

            // This sprite uses the opposite order to the middle-click toggle: frame 1 means
            // capture is on.
            SetPictureBoxImage(RecordButton,
                GetFrame(Properties.Resources.Record, 2, obsCaptureEnabled ? 1 : 0));
        }

        private void SetGameCaptureOutputEnabled(bool enabled)
        {
            // The early return for an unchanged value also stops the mutual calls between this
            // method and SetSmoothOverlayEnabled from looping.
            if (obsCaptureEnabled == enabled)
            {
                return;
            }

            // The overlay is turned on before the capture flag is set, because capture output
            // depends on it.
            if (enabled && !smoothOverlayEnabled)
            {
                SetSmoothOverlayEnabled(true);
            }

            obsCaptureEnabled = enabled;
            // The last-frame timestamp is cleared, so frame timing starts fresh after each switch.
            lastObsCaptureFrameTimestamp = 0;
            if (enabled)
            {
                EnsureObsCaptureWindow();
                RenderOverlayFrame();
            }
            else
            {
                CloseObsCaptureWindow();
            }

            UpdateObsCaptureToggleVisual();
        }

        private void ConfigureSmoothOverlayToggle()
        {
            HideCursorOnlyControl(SmoothButton);
        }

        private void SmoothButton_Click(object sender, EventArgs e)
        {
            SetSmoothOverlayEnabled(!smoothOverlayEnabled);
        }

        private void UpdateSmoothOverlayToggleVisual()
        {
            if (SmoothButton == null)
            {
                return;
            }

            SetPictureBoxImage(SmoothButton,
                GetFrame(Properties.Resources.DisplayMode, 2, smoothOverlayEnabled ? 0 : 1));
            RegisterLoaderToolTip(SmoothButton, smoothOverlayEnabled
                ? Localization.Text("loader.tooltip.windowMode", "切换为窗口模式")
                : Localization.Text("loader.tooltip.fullscreenMode", "切换到全屏模式"));
        }

        private void SetSmoothOverlayEnabled(bool enabled)
        {
            // This early return ends the mutual calls with SetGameCaptureOutputEnabled.
            if (smoothOverlayEnabled == enabled)
            {
                return;
            }

            smoothOverlayEnabled = enabled;
            if (enabled)
            {
                EnsureSmoothOverlayWindow();
                // The pendant is started only when neither the overlay form nor the pendant timer
                // exists yet.
                if (_overlayForm == null && _pendantTimer == null)
                {
                    StartMousePendant();
                }
                // Starting the loop pauses the pendant timer, and the WinForms overlay form is
                // hidden while the WPF window draws the pendant.
                StartSmoothRenderingLoop();
                if (_overlayForm != null && _overlayForm.Visible)
                {
                    _overlayForm.Hide();
                }
                RenderOverlayFrame();
            }
            else
            {
                // Capture is switched off first, while the overlay window it depends on still
                // exists.
                if (obsCaptureEnabled)
                {
                    SetGameCaptureOutputEnabled(false);
                }

                // The frame loop is stopped before the window is closed, then the timer-driven
                // overlay is resumed and redrawn.
                StopSmoothRenderingLoop();
                CloseSmoothOverlayWindow();
                ResumePendantTimerIfNeeded();
                RestoreOverlayAfterCursorVisible();
                RenderOverlayFrame();
            }

            UpdateSmoothOverlayToggleVisual();
        }

        /// <summary>
        /// At most one WPF overlay window exists. Its Closed event is watched, so a close that does
        /// not come through CloseSmoothOverlayWindow is noticed.
        /// </summary>
        private void EnsureSmoothOverlayWindow()
        {
            if (_smoothOverlayWindow != null)
            {
                return;
            }

            _smoothOverlayWindow = new WpfPendantOverlayWindow();
            _smoothOverlayWindow.Closed += SmoothOverlayWindow_Closed;
            _smoothOverlayWindow.Show();
        }

        private void SmoothOverlayWindow_Closed(object sender, EventArgs e)
        {
            // The field is cleared only if the closed window is the current one.
            if (ReferenceEquals(sender, _smoothOverlayWindow))
            {
                _smoothOverlayWindow = null;
            }

            // Rolls back the overlay state when its window closes while the overlay is still
            // marked enabled, except while the form itself is being torn down.
            if (smoothOverlayEnabled && !IsDisposed && !Disposing)
            {
                // Capture output depends on the overlay, as when the overlay is turned off.
                if (obsCaptureEnabled)
                {
                    SetGameCaptureOutputEnabled(false);
                }

                StopSmoothRenderingLoop();
                // The flag is set directly because the window is already closed; calling
                // SetSmoothOverlayEnabled(false) would try to close it again and render a frame.
                smoothOverlayEnabled = false;
                UpdateSmoothOverlayToggleVisual();
                ResumePendantTimerIfNeeded();
                RestoreOverlayAfterCursorVisible();
            }
        }

        private void CloseSmoothOverlayWindow()
        {
            // The field is cleared and the Closed handler removed before Close, so closing here
            // does not trigger the rollback in SmoothOverlayWindow_Closed.
            WpfPendantOverlayWindow window = _smoothOverlayWindow;
            _smoothOverlayWindow = null;
            if (window == null)
            {
                return;
            }

            window.Closed -= SmoothOverlayWindow_Closed;
            window.Close();
        }

        private void StartSmoothRenderingLoop()
        {
            // The timer is paused on every call, even when the loop is already attached, so the
            // two never drive the pendant at the same time.
            PausePendantTimerForSmoothRendering();
            if (_smoothRenderingAttached)
            {
                return;
            }

            // CompositionTarget.Rendering is a static WPF event raised once per rendered frame;
            // the flag prevents a second subscription.
            CompositionTarget.Rendering += SmoothCompositionTarget_Rendering;
            _smoothRenderingAttached = true;
        }

        private void StopSmoothRenderingLoop()
        {
            if (!_smoothRenderingAttached)
            {
                return;
            }

            CompositionTarget.Rendering -= SmoothCompositionTarget_Rendering;
            _smoothRenderingAttached = false;
        }

        private void SmoothCompositionTarget_Rendering(object sender, EventArgs e)
        {
            // If the overlay has been turned off, the handler removes itself on the next frame
            // instead of updating the pendant.
            if (!smoothOverlayEnabled)
            {
                StopSmoothRenderingLoop();
                return;
            }

            UpdatePendantFrame();
        }

        private void PausePendantTimerForSmoothRendering()
        {
            if (_pendantTimer != null && _pendantTimer.Enabled)
            {
                _pendantTimer.Stop();
            }

            DisableHighResolutionTimer();
            // The physics clock restarts and the accumulator is zeroed, so time from before the
            // handover is not counted as one large step.
            physicsClock.Restart();
            lastPhysicsTimestamp = physicsClock.ElapsedTicks;
            accumulator = 0f;
        }

        private void ResumePendantTimerIfNeeded()
        {
            // Only a timer that exists and is stopped is resumed. The high-resolution timer and
            // physics clock are reset the same way as when pausing.
            if (_pendantTimer == null || _pendantTimer.Enabled)
            {
                return;
            }

            EnableHighResolutionTimer();
            physicsClock.Restart();
            lastPhysicsTimestamp = physicsClock.ElapsedTicks;
            accumulator = 0f;
            _pendantTimer.Start();
        }
    }
}
