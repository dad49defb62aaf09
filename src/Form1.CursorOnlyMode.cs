/*
 * Adapts the loader window for a loader that carries a cursor pack and is not a preview. It hides
 * window-mode controls and swaps the description label for a read-only scrolling text box. It
 * fills three link rows from the preview options and lays hint images over the install button and
 * the size slider, which hide once the user clicks the button or moves the slider. Hint images
 * come first from a language folder under Resources, then from Resources itself, then from base64
 * PNGs in the code chosen by UI culture. Link clicks read the URL back from the control's Tag and
 * open it only if it is an absolute http or https address.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{

    public partial class Form1
    {
        /// <summary>
        /// The English install and size hint images are missing. Blank strings make
        /// SelectCursorOnlyLocalizedBase64 fall back to the Chinese image.
        /// </summary>
        private const string CursorOnlyInstallTextEnImageBase64 = "";
        private const string CursorOnlySizeTextEnImageBase64 = "";

        /// <summary>
        /// A loader that is not a preview and carries a cursor pack. It shows the cursor pack
        /// controls (see ConfigureCursorPackInstallButton), so it gets the layout built around
        /// them: the hint images that point at the install button and the size slider, the text
        /// box description and the plain link rows.
        /// </summary>
        private bool IsCursorOnlyLoader()
        {
            return !previewMode && HasEmbeddedCursorPack();
        }

        /// <summary>
        /// Runs once from the constructor, after the cursor pack controls exist and before the
        /// base layout for UI scaling is captured, so the controls made here scale with the rest.
        /// </summary>
        private void ApplyCursorOnlyLoaderMode()
        {
            // When this check fails the designer layout is left as it is, and nothing in this
            // method creates the description box or the hint pictures.
            if (!IsCursorOnlyLoader())
            {
                return;
            }

            // The window-mode scan matches on control text, so it runs before the description
            // and link texts are set: a text that mentions "fullscreen" must not hide them.
            HideCursorOnlyWindowModeControls();
            ConfigureObsCaptureToggle();
            ConfigureSmoothOverlayToggle();

            // A loader without options (a pack built into the executable) keeps the designer
            // description and has no link URLs, so its link rows are hidden.
            Form1PreviewOptions options = previewOptions ?? new Form1PreviewOptions();
            EnsureCursorOnlyDescriptionBox(previewOptions != null ? previewOptions.Description : label1.Text);
            // Each row takes two steps: SetCursorOnlyLinkText writes the caption and stores the
            // URL in Tag, then ApplyCursorOnlyLinkRow shows or hides the label and its icon by
            // whether the URL is blank. The pairs are linkLabel2 with pictureBox4, linkLabel1 with
            // pictureBox3 and linkLabel3 with pictureBox5.
            SetCursorOnlyLinkText(linkLabel2, options.LinkBiliText, options.LinkBiliUrl);
            ApplyCursorOnlyLinkRow(linkLabel2, pictureBox4, options.LinkBiliUrl);
            SetCursorOnlyLinkText(linkLabel1, options.LinkXText, options.LinkXUrl);
            ApplyCursorOnlyLinkRow(linkLabel1, pictureBox3, options.LinkXUrl);
            SetCursorOnlyLinkText(linkLabel3, options.LinkDownloadText, options.LinkDownloadUrl);
            ApplyCursorOnlyLinkRow(linkLabel3, pictureBox5, options.LinkDownloadUrl);

            // The hint pictures are placed after the description and link rows so that their
            // BringToFront calls leave them on top. ApplyCursorOnlyIcons comes last and touches
            // only the window and picture icons.
            EnsureCursorOnlyInstallText();
            EnsureCursorOnlySizeText();
            ApplyCursorOnlyIcons();
        }

        /// <summary>
        /// Puts a read-only multiline TextBox in place of label1 at the same bounds, with a scroll
        /// bar strip on its right edge, so that long descriptions can scroll. On a later call both
        /// controls are reused unless disposed, and their parent changes only if the host changed.
        /// </summary>
        private void EnsureCursorOnlyDescriptionBox(string description)
        {
            if (label1 == null)
            {
                return;
            }

            // AutoSize is turned off and MaximumSize cleared before Bounds is set, so the label
            // does not size itself to its text. The text box and bar are cut from these bounds
            // further down.
            label1.AutoSize = false;
            label1.MaximumSize = Size.Empty;
            label1.Bounds = CursorOnlyDescriptionBounds;

            // ReadOnly, no border, no tab stop, no shortcuts and the arrow cursor make the box
            // look like the label it replaces while still letting it scroll.
            if (txtCursorOnlyDescription == null || txtCursorOnlyDescription.IsDisposed)
            {
                txtCursorOnlyDescription = new TextBox();
                txtCursorOnlyDescription.Name = "txtCursorOnlyDescription";
                txtCursorOnlyDescription.Multiline = true;
                txtCursorOnlyDescription.ReadOnly = true;
                txtCursorOnlyDescription.BorderStyle = BorderStyle.None;
                txtCursorOnlyDescription.ScrollBars = ScrollBars.None;
                txtCursorOnlyDescription.WordWrap = true;
                txtCursorOnlyDescription.TabStop = false;
                txtCursorOnlyDescription.ShortcutsEnabled = false;
                txtCursorOnlyDescription.Cursor = Cursors.Default;
            }

            if (cursorOnlyDescriptionScrollBar == null || cursorOnlyDescriptionScrollBar.IsDisposed)
            {
                cursorOnlyDescriptionScrollBar = new CursorOnlyDescriptionScrollBar();
                cursorOnlyDescriptionScrollBar.Name = "cursorOnlyDescriptionScrollBar";
            }

            // The box and bar go into label1's own container, so the bounds copied from label1 are
            // in the right coordinates. The form is used only when label1 has no parent.
            var host = label1.Parent ?? this;

            if (txtCursorOnlyDescription.Parent != host)
            {
                if (txtCursorOnlyDescription.Parent != null)
                {
                    txtCursorOnlyDescription.Parent.Controls.Remove(txtCursorOnlyDescription);
                }

                host.Controls.Add(txtCursorOnlyDescription);
            }

            if (cursorOnlyDescriptionScrollBar.Parent != host)
            {
                if (cursorOnlyDescriptionScrollBar.Parent != null)
                {
                    cursorOnlyDescriptionScrollBar.Parent.Controls.Remove(cursorOnlyDescriptionScrollBar);
                }

                host.Controls.Add(cursorOnlyDescriptionScrollBar);
            }

            Rectangle bounds = label1.Bounds;
            // The bar is a third of the width, at most 12 and at least 0. A 240-wide label gives a
            // 12-wide bar and a 228-wide text box, and a 30-wide label gives 10 and 20. A 2-wide
            // label gives a 0-wide bar, so the text box keeps the full width. The floor of 1 on
            // the text width applies only to a 0-wide label.
            int scrollBarWidth = Math.Min(12, Math.Max(0, bounds.Width / 3));
            txtCursorOnlyDescription.Bounds = new Rectangle(
                bounds.Left,
                bounds.Top,
                Math.Max(1, bounds.Width - scrollBarWidth),
                bounds.Height);
            // The bar is flush with the right edge, so the text box and the bar together fill the
            // label's rectangle with no gap.
            cursorOnlyDescriptionScrollBar.Bounds = new Rectangle(
                bounds.Right - scrollBarWidth,
                bounds.Top,
                scrollBarWidth,
                bounds.Height);
            // Font and colors are copied so the box reads like the label's designer styling.
            txtCursorOnlyDescription.Font = label1.Font;
            txtCursorOnlyDescription.BackColor = label1.BackColor;
            txtCursorOnlyDescription.ForeColor = label1.ForeColor;
            txtCursorOnlyDescription.Text = description ?? string.Empty;
            txtCursorOnlyDescription.Visible = true;
            txtCursorOnlyDescription.Enabled = true;
            cursorOnlyDescriptionScrollBar.Visible = true;
            cursorOnlyDescriptionScrollBar.Enabled = true;
            cursorOnlyDescriptionScrollBar.Attach(txtCursorOnlyDescription);
            // label1 is hidden and disabled but kept, because its Bounds are what the text box and
            // bar are sized from on every call.
            label1.Visible = false;
            label1.Enabled = false;
            txtCursorOnlyDescription.BringToFront();
            cursorOnlyDescriptionScrollBar.BringToFront();
        }

        /// <summary>
        /// Shows the hint image that points at the install button, at CursorOnlyInstallTextBounds
        /// scaled by loaderUiScale, and hooks the button so that a click hides the hint.
        /// </summary>
        private void EnsureCursorOnlyInstallText()
        {
            if (picInstallCursorPackText == null || picInstallCursorPackText.IsDisposed)
            {
                picInstallCursorPackText = new PictureBox();
                picInstallCursorPackText.Name = "picInstallCursorPackText";
                // The transparent back color lets the PNG's clear areas show the host behind it.
                // The picture is disabled and out of the tab order because it only shows an image.
                picInstallCursorPackText.BackColor = Color.Transparent;
                picInstallCursorPackText.SizeMode = PictureBoxSizeMode.Zoom;
                picInstallCursorPackText.TabStop = false;
                picInstallCursorPackText.Enabled = false;
            }

            // The picture goes inside Main when Main exists, and into the form otherwise.
            Control host = Main != null ? (Control)Main : this;
            if (picInstallCursorPackText.Parent != host)
            {
                if (picInstallCursorPackText.Parent != null)
                {
                    picInstallCursorPackText.Parent.Controls.Remove(picInstallCursorPackText);
                }

                host.Controls.Add(picInstallCursorPackText);
            }

            // The stored bounds are scaled first. When Main is the host, Main's Left and Top are
            // subtracted to move them into Main's coordinates. Example: scaled bounds at (300,
            // 320) with Main at (20, 40) end up at (280, 280) inside Main.
            Rectangle bounds = ScaleLoaderRectangle(CursorOnlyInstallTextBounds, loaderUiScale);
            if (host == Main)
            {
                bounds.Location = new Point(bounds.X - Main.Left, bounds.Y - Main.Top);
            }

            picInstallCursorPackText.Bounds = bounds;
            // The image is loaded only once and then kept on the control. A PNG found under
            // Resources is used before the embedded image.
            if (picInstallCursorPackText.Image == null)
            {
                picInstallCursorPackText.Image =
                    LoadCursorOnlyLanguageImageFile("CursorSwitchText.png") ??
                    LoadCursorOnlyEmbeddedInstallTextImage();
            }

            picInstallCursorPackText.Visible = true;
            picInstallCursorPackText.BringToFront();

            // The -= then += pair keeps one subscription however often this runs. The button is
            // then raised above the hint picture.
            if (btnInstallCursorPack != null)
            {
                btnInstallCursorPack.Click -= btnInstallCursorPack_HideInstallText;
                btnInstallCursorPack.Click += btnInstallCursorPack_HideInstallText;
                btnInstallCursorPack.BringToFront();
            }
        }

        /// <summary>
        /// Shows the hint image over the cursor size slider unless cursorSizeTextDismissed is set,
        /// hooks the slider so that moving it dismisses the hint, and restacks the slider parts so
        /// the hint ends on top while it is visible.
        /// </summary>
        private void EnsureCursorOnlySizeText()
        {
            if (picCursorSizeText == null || picCursorSizeText.IsDisposed)
            {
                picCursorSizeText = new PictureBox();
                picCursorSizeText.Name = "picCursorSizeText";
                // The back color is taken from GetCursorSizeSurfaceBackColor on creation and again
                // on every later call, so it follows that color if it changes between calls.
                picCursorSizeText.BackColor = GetCursorSizeSurfaceBackColor();
                picCursorSizeText.SizeMode = PictureBoxSizeMode.Zoom;
                picCursorSizeText.TabStop = false;
                picCursorSizeText.Enabled = false;
            }
            else
            {
                picCursorSizeText.BackColor = GetCursorSizeSurfaceBackColor();
            }

            // The host is always the form, so CursorOnlySizeTextBounds needs scaling but no
            // offset, unlike the install hint inside Main.
            Control host = this;
            if (picCursorSizeText.Parent != host)
            {
                if (picCursorSizeText.Parent != null)
                {
                    picCursorSizeText.Parent.Controls.Remove(picCursorSizeText);
                }

                host.Controls.Add(picCursorSizeText);
            }

            picCursorSizeText.Bounds = ScaleLoaderRectangle(CursorOnlySizeTextBounds, loaderUiScale);
            if (picCursorSizeText.Image == null)
            {
                picCursorSizeText.Image =
                    LoadCursorOnlyLanguageImageFile("CursorSizeText.png") ??
                    LoadCursorOnlyEmbeddedSizeTextImage();
            }

            // Once the hint has been dismissed, later calls keep it hidden. Nothing in this code
            // clears the flag again.
            picCursorSizeText.Visible = !cursorSizeTextDismissed;

            // The slider is looked up by name through all nested containers, so whichever control
            // carries that name is the one hooked, provided it is a TrackBar.
            TrackBar trackBar = FindCursorOnlyCursorSizeTrackBar();
            if (trackBar != null)
            {
                // ValueChanged and Scroll both dismiss the hint, so a value change from code also
                // hides it. Each handler is removed before it is added, so repeated calls leave
                // one handler per event.
                trackBar.ValueChanged -= trackBarCursorSize_HideSizeText;
                trackBar.ValueChanged += trackBarCursorSize_HideSizeText;
                trackBar.Scroll -= trackBarCursorSize_HideSizeText;
                trackBar.Scroll += trackBarCursorSize_HideSizeText;
                // The slider surface is raised first, then the value label, the base label and the
                // marker, and the hint picture last. From the top down, the order ends up as hint,
                // marker, base label, value label, surface.
                if (cursorSizeSliderSurface != null)
                {
                    cursorSizeSliderSurface.BringToFront();
                }
            }

            // Controls.Find searches nested containers as well, and only the first match is
            // raised.
            Control[] cursorSizeValueLabels = Controls.Find("lblCursorSizeValue", true);
            if (cursorSizeValueLabels != null && cursorSizeValueLabels.Length > 0)
            {
                cursorSizeValueLabels[0].BringToFront();
            }

            Control[] cursorSizeBaseLabels = Controls.Find("lblCursorSizeBase", true);
            if (cursorSizeBaseLabels != null && cursorSizeBaseLabels.Length > 0)
            {
                cursorSizeBaseLabels[0].BringToFront();
            }

            Control[] cursorSizeMarkers = Controls.Find("cursorSizeMarker", true);
            if (cursorSizeMarkers != null && cursorSizeMarkers.Length > 0)
            {
                cursorSizeMarkers[0].BringToFront();
            }

            // The hint is raised only while it is visible, so a dismissed hint stays below the
            // slider parts.
            if (picCursorSizeText != null && !picCursorSizeText.IsDisposed && picCursorSizeText.Visible)
            {
                picCursorSizeText.BringToFront();
            }
        }

        /// <summary>
        /// Returns null when no control has that name or when the first match is not a TrackBar.
        /// </summary>
        private TrackBar FindCursorOnlyCursorSizeTrackBar()
        {
            Control[] trackBars = Controls.Find("trackBarCursorSize", true);
            return trackBars != null && trackBars.Length > 0 ? trackBars[0] as TrackBar : null;
        }

        private void trackBarCursorSize_HideSizeText(object sender, EventArgs e)
        {
            DismissCursorOnlySizeText();
        }

        /// <summary>
        /// The flag outlives this call: EnsureCursorOnlySizeText reads it to keep the hint hidden
        /// when it runs again.
        /// </summary>
        private void DismissCursorOnlySizeText()
        {
            cursorSizeTextDismissed = true;
            if (picCursorSizeText != null)
            {
                picCursorSizeText.Visible = false;
            }
        }

        private void btnInstallCursorPack_HideInstallText(object sender, EventArgs e)
        {
            DismissCursorOnlyInstallText();
        }

        /// <summary>
        /// No flag is set here, so the install hint is shown again whenever
        /// EnsureCursorOnlyInstallText runs again.
        /// </summary>
        private void DismissCursorOnlyInstallText()
        {
            if (picInstallCursorPackText != null)
            {
                picInstallCursorPackText.Visible = false;
            }
        }

        /// <summary>
        /// Picks one embedded base64 PNG by UI culture through SelectCursorOnlyLocalizedBase64 and
        /// decodes it. The result is null if the chosen string is blank or is not valid image data.
        /// </summary>
        private static Image LoadCursorOnlyEmbeddedInstallTextImage()
        {
            return LoadCursorOnlyEmbeddedImage(SelectCursorOnlyLocalizedBase64(
                "iVBORw0KGgoAAAANSUhEUgAAAGAAAABgCAYAAADimHc4AAAAAXNSR0IArs4c6QAAAjJJREFUeJzt3F1vgzAMheEy9f//ZXaVaqLKYid2jmnf525CQFZywAkfjwcAAAAAAAAAfIND3QCV8zzPv38fx+H6LVbXb35mVkIcDoAYB0Dsmb2DqHNlFdf/ZxUJEEtPgJe1h+1O0qhdo+W99pIAsXIJsOr1uNlktO3tThYJENuegFFV1OuBq9VHdPXSXNvr3Q8JEAtPQHRPGyXmujzqXD66xrTls9VPQwLEZFXQ7mrDem3JSjDjgKJuOw5orufkbKMeTRV0M+EJyKrjo3jnmrxzQN5EkgCxMteAKvcNeiPzrGqJBIiVScCnoAq6GXMCsubfd/POXma3kwSIDRNQpX73Ut3haqz7JQFi26og6wix2nND3pG9t/0kQKybgN09tbc96352zYpa75T1ll+RALG3BGT3oOxzvHf7q+1ZXZ8EiL2OXtVnMj8dCRAzjwNmnwAjMf8jAWLH3aueuyMBYhwAMQ6AWNhsaNS5fvfTEd79ea+ZPB1d3HN2FnH12wpR27l7lUUCxN56T1YSrPcXspM4ahdvSX6ZtyrI2xOtTx+svk1YxWy7uSNWlPl8p5r9jP6y1azVe84koCh3b519WkI16xqdAOv2rU9JkAAx91zQ7rcSV61WX9bqbvb3IAFi2+dRvNeQqJHqamJ7Pd16ru+tRwLEyrwjljVSrnKtYhxQlDwBqvsKo3Oz12w1RALEtiegyneCora3eo0hAWLya0BP9a+uRCEBAAAAAAAAAAAAyX4BLjloyRKjI7AAAAAASUVORK5CYII=",
                CursorOnlyInstallTextEnImageBase64,
                "iVBORw0KGgoAAAANSUhEUgAAAGAAAABgCAYAAADimHc4AAAAAXNSR0IArs4c6QAAAjJJREFUeJzt3F1vgzAMheEy9f//ZXaVaqLKYid2jmnf525CQFZywAkfjwcAAAAAAAAAfIND3QCV8zzPv38fx+H6LVbXb35mVkIcDoAYB0Dsmb2DqHNlFdf/ZxUJEEtPgJe1h+1O0qhdo+W99pIAsXIJsOr1uNlktO3tThYJENuegFFV1OuBq9VHdPXSXNvr3Q8JEAtPQHRPGyXmujzqXD66xrTls9VPQwLEZFXQ7mrDem3JSjDjgKJuOw5orufkbKMeTRV0M+EJyKrjo3jnmrxzQN5EkgCxMteAKvcNeiPzrGqJBIiVScCnoAq6GXMCsubfd/POXma3kwSIDRNQpX73Ut3haqz7JQFi26og6wix2nND3pG9t/0kQKybgN09tbc96352zYpa75T1ll+RALG3BGT3oOxzvHf7q+1ZXZ8EiL2OXtVnMj8dCRAzjwNmnwAjMf8jAWLH3aueuyMBYhwAMQ6AWNhsaNS5fvfTEd79ea+ZPB1d3HN2FnH12wpR27l7lUUCxN56T1YSrPcXspM4ahdvSX6ZtyrI2xOtTx+svk1YxWy7uSNWlPl8p5r9jP6y1azVe84koCh3b519WkI16xqdAOv2rU9JkAAx91zQ7rcSV61WX9bqbvb3IAFi2+dRvNeQqJHqamJ7Pd16ru+tRwLEyrwjljVSrnKtYhxQlDwBqvsKo3Oz12w1RALEtiegyneCora3eo0hAWLya0BP9a+uRCEBAAAAAAAAAAAAyX4BLjloyRKjI7AAAAAASUVORK5CYII="));
        }

        /// <summary>
        /// Uses the same culture choice and decoding as the install hint, applied to the size
        /// slider hint.
        /// </summary>
        private static Image LoadCursorOnlyEmbeddedSizeTextImage()
        {
            return LoadCursorOnlyEmbeddedImage(SelectCursorOnlyLocalizedBase64(
                "iVBORw0KGgoAAAANSUhEUgAAAIAAAABACAYAAADS1n9/AAAAAXNSR0IArs4c6QAAAfRJREFUeJztnMFuxCAMBTdV//+X09OuKlSKAdtA3sxtpU2ACE8McfJ6AQAAAACAFtfqDkRz3/f9+/d1Xalj7m2//H+L2fF8zRwM5/O9ugOj1CKlNyJWG2I1GECcYw1Q4x3RtUjuvcdmk20gDCCO2QDWyMmawWU7u0e2ldFxjF53DCCOedZkz8wovLN+L/O8+4EBIJVwAzQ7MDhzo+/51n55G8B6/pYxrP3HAOI0VwFPya6jmF2NtCJ1NjdogQHEcd8JzNqBs0ZGK0K9Vimj4yt3Lq39ax1nBQOIUzXAaPZZ24vP3g/I2incJUdiHwCGGM4BorPTUWbrAUbPUzveK+eIut4YQByzAWozd7UJVj9r8G4/+yknBhAnrCKoVZmTzakVQtFgAHHcojMqm4ZYMIA47tGpXmd/GhhAnHADfBrqXN96m4Mc5W8wgDhh9QBlxKmvt0t2yZUwgDjbvBu4ul5AFQwgTpgBvOrWZyH3+B8MIE54DhAd6dnf1HkaGECcbVYBWUTnJKtznl4wgDjHG8Crhm52Zy7rvQNvk2AAcY43wO5EPdX0Oi8GEEfeAF6RZK063m01gAHE2Wo2zjD6NnPt/9H96m03yiQYQJzjDTD7hRDrcaPs9oXVEgwgzmNXAa23md9kf29wt/oEDAAAAAAAACDFDyijHLgtLUYTAAAAAElFTkSuQmCC",
                CursorOnlySizeTextEnImageBase64,
                "iVBORw0KGgoAAAANSUhEUgAAAIAAAABACAYAAADS1n9/AAAAAXNSR0IArs4c6QAAAfRJREFUeJztnMFuxCAMBTdV//+X09OuKlSKAdtA3sxtpU2ACE8McfJ6AQAAAACAFtfqDkRz3/f9+/d1Xalj7m2//H+L2fF8zRwM5/O9ugOj1CKlNyJWG2I1GECcYw1Q4x3RtUjuvcdmk20gDCCO2QDWyMmawWU7u0e2ldFxjF53DCCOedZkz8wovLN+L/O8+4EBIJVwAzQ7MDhzo+/51n55G8B6/pYxrP3HAOI0VwFPya6jmF2NtCJ1NjdogQHEcd8JzNqBs0ZGK0K9Vimj4yt3Lq39ax1nBQOIUzXAaPZZ24vP3g/I2incJUdiHwCGGM4BorPTUWbrAUbPUzveK+eIut4YQByzAWozd7UJVj9r8G4/+yknBhAnrCKoVZmTzakVQtFgAHHcojMqm4ZYMIA47tGpXmd/GhhAnHADfBrqXN96m4Mc5W8wgDhh9QBlxKmvt0t2yZUwgDjbvBu4ul5AFQwgTpgBvOrWZyH3+B8MIE54DhAd6dnf1HkaGECcbVYBWUTnJKtznl4wgDjHG8Crhm52Zy7rvQNvk2AAcY43wO5EPdX0Oi8GEEfeAF6RZK063m01gAHE2Wo2zjD6NnPt/9H96m03yiQYQJzjDTD7hRDrcaPs9oXVEgwgzmNXAa23md9kf29wt/oEDAAAAAAAACDFDyijHLgtLUYTAAAAAElFTkSuQmCC"));
        }

        /// <summary>
        /// A culture starting with zh gets zhBase64 if that is not blank. Otherwise a non-blank
        /// enBase64 wins. After that comes zhBase64, or fallbackBase64 when zhBase64 is blank too.
        /// Example: with the blank English constants passed by both callers, en-US skips the first
        /// two tests and gets zhBase64. zh-TW passes the first test as well, because only the
        /// prefix is checked.
        /// </summary>
        private static string SelectCursorOnlyLocalizedBase64(string zhBase64, string enBase64, string fallbackBase64)
        {
            string culture = GetCursorOnlySystemLanguage();
            if (culture.StartsWith("zh", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(zhBase64))
            {
                return zhBase64;
            }

            if (!string.IsNullOrWhiteSpace(enBase64))
            {
                return enBase64;
            }

            return string.IsNullOrWhiteSpace(zhBase64) ? fallbackBase64 : zhBase64;
        }

        /// <summary>
        /// The invariant culture's name is empty, so a blank name and any exception both give
        /// en-US.
        /// </summary>
        private static string GetCursorOnlySystemLanguage()
        {
            try
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return string.IsNullOrWhiteSpace(name) ? "en-US" : name;
            }
            catch
            {
                return "en-US";
            }
        }

        /// <summary>
        /// The decoded image is copied into a new Bitmap before the stream is disposed. GDI+ needs
        /// the stream of an image loaded with FromStream to stay open, and the copy does not.
        /// Invalid base64 or image data returns null instead of throwing.
        /// </summary>
        private static Image LoadCursorOnlyEmbeddedImage(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
            {
                return null;
            }

            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                using (MemoryStream ms = new MemoryStream(bytes))
                using (Image source = Image.FromStream(ms))
                {
                    return new Bitmap(source);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks in the Resources folder under Application.StartupPath, then under the app domain's
        /// base directory. Returns null when neither has the file or loading fails. Copying into a
        /// new Bitmap frees the file, which Image.FromFile keeps locked until the image is
        /// disposed.
        /// </summary>
        private static Image LoadCursorOnlyImageFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            try
            {
                string path = Path.Combine(Application.StartupPath, "Resources", fileName);
                if (!File.Exists(path))
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", fileName);
                }

                if (!File.Exists(path))
                {
                    return null;
                }

                using (Image source = Image.FromFile(path))
                {
                    return new Bitmap(source);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any zh culture tries Resources/lang_pic/zh-CN, every other culture tries
        /// Resources/lang_pic/en-US, and then Resources itself is tried. Example: fr-FR with
        /// CursorSizeText.png tries lang_pic/en-US/CursorSizeText.png and then CursorSizeText.png.
        /// </summary>
        private static Image LoadCursorOnlyLanguageImageFile(string fileName)
        {
            string culture = GetCursorOnlySystemLanguage();
            Image image = null;
            if (culture.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                image = LoadCursorOnlyImageFile(Path.Combine("lang_pic", "zh-CN", fileName));
            }
            else
            {
                image = LoadCursorOnlyImageFile(Path.Combine("lang_pic", "en-US", fileName));
            }

            return image ?? LoadCursorOnlyImageFile(fileName);
        }

        /// <summary>
        /// A blank caption falls back to the URL itself. The URL is stored in Tag because the click
        /// handler reads it from there. The -= then += pair keeps one click handler per label.
        /// </summary>
        private void SetCursorOnlyLinkText(LinkLabel label, string text, string url)
        {
            if (label == null)
            {
                return;
            }

            label.Text = !string.IsNullOrWhiteSpace(text) ? text : (url ?? string.Empty);
            label.Tag = url ?? string.Empty;
            label.LinkClicked -= CursorOnlyLinkLabel_LinkClicked;
            label.LinkClicked += CursorOnlyLinkLabel_LinkClicked;
        }

        /// <summary>
        /// A blank URL hides and disables both the label and its icon. The icon still gets the
        /// shared click handler, whose open step ignores anything that is not http or https.
        /// </summary>
        private void ApplyCursorOnlyLinkRow(LinkLabel label, PictureBox icon, string url)
        {
            bool hasLink = !string.IsNullOrWhiteSpace(url);

            if (label != null)
            {
                label.Visible = hasLink;
                label.Enabled = hasLink;
            }

            if (icon != null)
            {
                icon.Visible = hasLink;
                icon.Enabled = hasLink;
                icon.Tag = url ?? string.Empty;
                icon.Cursor = hasLink ? Cursors.Hand : Cursors.Default;
                icon.Click -= CursorOnlyLinkIcon_Click;
                icon.Click += CursorOnlyLinkIcon_Click;
            }
        }

        /// <summary>
        /// The URL comes from Tag, not from the LinkLabel's Links, so the caption can differ from
        /// the address it opens.
        /// </summary>
        private void CursorOnlyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel label = sender as LinkLabel;
            OpenCursorOnlyLink(label == null ? string.Empty : label.Tag as string);
        }

        private void CursorOnlyLinkIcon_Click(object sender, EventArgs e)
        {
            Control control = sender as Control;
            OpenCursorOnlyLink(control == null ? string.Empty : control.Tag as string);
        }

        /// <summary>
        /// Only absolute http or https URLs are started. The shell opens them with the system's
        /// handler for that scheme. A failure to start is swallowed, so the click does nothing.
        /// </summary>
        private void OpenCursorOnlyLink(string url)
        {
            if (!IsCursorOnlyWebUrl(url))
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// The value is trimmed before parsing. A value without a scheme is not absolute and
        /// returns false, and so does any scheme other than http and https, such as file or mailto.
        /// </summary>
        private static bool IsCursorOnlyWebUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
            {
                return false;
            }

            return string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }

        private void HideCursorOnlyControl(Control control)
        {
            if (control == null)
            {
                return;
            }

            control.Visible = false;
            control.Enabled = false;
        }

        /// <summary>
        /// Every control with this name in any nested container is hidden and disabled, and a name
        /// with no match does nothing.
        /// </summary>
        private void HideCursorOnlyControlByName(string controlName)
        {
            if (string.IsNullOrWhiteSpace(controlName))
            {
                return;
            }

            Control[] controls = Controls.Find(controlName, true);
            if (controls == null)
            {
                return;
            }

            foreach (Control control in controls)
            {
                HideCursorOnlyControl(control);
            }
        }

        /// <summary>
        /// Works in two passes: first a fixed list of names, then a recursive scan of text,
        /// accessible name and name under the whole form.
        /// </summary>
        private void HideCursorOnlyWindowModeControls()
        {
            string[] possibleNames =
            {
                "btnWindowMode", "btnFullscreenMode", "btnFullScreenMode",
                "btnToggleWindowMode", "btnToggleFullscreen", "btnToggleFullScreen",
                "picWindowMode", "picFullscreenMode", "picFullScreenMode",
                "picToggleWindowMode", "picToggleFullscreen", "picToggleFullScreen",
                "windowModeButton", "fullscreenModeButton", "fullScreenModeButton"
            };

            foreach (string name in possibleNames)
            {
                HideCursorOnlyControlByName(name);
            }

            HideCursorOnlyWindowModeControls(this);
        }

        /// <summary>
        /// For each child, Text, AccessibleName and Name are joined into one lower-case string, and
        /// the child is hidden if that string contains any marker. Example: a button named
        /// btnFullscreen with the text "Switch" gives "switch  btnfullscreen", which contains
        /// "fullscreen". Children are scanned even when their parent was just hidden, so every
        /// level is checked.
        /// </summary>
        private void HideCursorOnlyWindowModeControls(Control root)
        {
            if (root == null)
            {
                return;
            }

            foreach (Control child in root.Controls)
            {
                string marker = ((child.Text ?? string.Empty) + " " +
                    (child.AccessibleName ?? string.Empty) + " " +
                    child.Name).ToLowerInvariant();
                if (marker.IndexOf("fullscreen", StringComparison.Ordinal) >= 0 ||
                    marker.IndexOf("full screen", StringComparison.Ordinal) >= 0 ||
                    marker.IndexOf("windowmode", StringComparison.Ordinal) >= 0 ||
                    marker.IndexOf("window mode", StringComparison.Ordinal) >= 0 ||
                    marker.IndexOf("鍏ㄥ睆", StringComparison.Ordinal) >= 0 ||
                    marker.IndexOf("绐楀彛妯″紡", StringComparison.Ordinal) >= 0)
                {
                    HideCursorOnlyControl(child);
                }

                if (child.HasChildren)
                {
                    HideCursorOnlyWindowModeControls(child);
                }
            }
        }

        /// <summary>
        /// The window icon comes from the options' ApplicationIconPath when that file exists,
        /// otherwise from the icon of the running executable, and cursorloader gets the same icon.
        /// Any failure leaves the current icons as they are, and the picture icon step still runs
        /// afterwards.
        /// </summary>
        private void ApplyCursorOnlyIcons()
        {
            try
            {
                Icon applicationIcon = null;
                if (previewOptions != null &&
                    !string.IsNullOrWhiteSpace(previewOptions.ApplicationIconPath) &&
                    File.Exists(previewOptions.ApplicationIconPath))
                {
                    applicationIcon = new Icon(previewOptions.ApplicationIconPath);
                }

                if (applicationIcon == null)
                {
                    applicationIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                }

                if (applicationIcon != null)
                {
                    Icon = applicationIcon;
                    if (cursorloader != null)
                    {
                        cursorloader.Icon = applicationIcon;
                    }
                }
            }
            catch
            {
            }

            ApplyCursorOnlyPictureIcon();
        }

        /// <summary>
        /// Runs only when preview options exist. Sources are tried in order: a file selected under
        /// CursorOnlyPicIcon, then the preview image LoadPreviewImage returns for o6aaaaa, then
        /// ApplicationIconPath. The result is redrawn to 96x96 scaled by loaderUiScale. If every
        /// source fails, the built-in o6aaaaa resource is shown.
        /// </summary>
        private void ApplyCursorOnlyPictureIcon()
        {
            if (picicon == null || previewOptions == null)
            {
                return;
            }

            Image picIconSource = LoadCursorOnlyRuntimePicIcon();
            if (picIconSource == null)
            {
                picIconSource = LoadPreviewImage("o6aaaaa");
            }
            if (picIconSource == null &&
                !string.IsNullOrWhiteSpace(previewOptions.ApplicationIconPath) &&
                File.Exists(previewOptions.ApplicationIconPath))
            {
                picIconSource = LoadPreviewStaticImageFromPath("ApplicationIcon", previewOptions.ApplicationIconPath);
            }

            Size runtimePicIconSize = ScaleLoaderSize(new Size(96, 96), loaderUiScale);
            Image fittedImage = picIconSource == null
                ? null
                : CreateCrispPictureIcon(picIconSource, runtimePicIconSize);
            picicon.Image = fittedImage ?? picIconSource ?? Properties.Resources.o6aaaaa;
            // CenterImage draws the bitmap at its own pixel size without stretching, so the size
            // set on the image is the size shown. Clearing the maximum and minimum sizes stops
            // them from limiting the box.
            picicon.SizeMode = PictureBoxSizeMode.CenterImage;
            picicon.MaximumSize = Size.Empty;
            picicon.MinimumSize = Size.Empty;
        }

        private Image LoadCursorOnlyRuntimePicIcon()
        {
            string sourcePath;
            if (!TryGetPreviewSelectedFile("CursorOnlyPicIcon", out sourcePath))
            {
                return null;
            }

            return LoadPreviewStaticImageFromPath("CursorOnlyPicIcon", sourcePath);
        }

        /// <summary>
        /// Fits the source into targetSize, keeping its aspect ratio, centered on a transparent
        /// canvas. Nearest-neighbor sampling keeps hard edges sharp when the image is enlarged.
        /// Example: a 32x16 source into 96x96 gives scale = min(3, 6) = 3, drawn at 96x48 at (0,
        /// 24).
        /// </summary>
        private static Bitmap CreateCrispPictureIcon(Image source, Size targetSize)
        {
            if (source == null)
            {
                return null;
            }

            // A zero or negative target returns a plain copy at the source size.
            if (targetSize.Width <= 0 || targetSize.Height <= 0)
            {
                return new Bitmap(source);
            }

            Bitmap canvas = new Bitmap(targetSize.Width, targetSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                graphics.Clear(Color.Transparent);
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                // A half-pixel offset with nearest-neighbor sampling keeps the edge rows and
                // columns from being cut by half a pixel when the image is enlarged.
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                float scale = Math.Min(
                    (float)targetSize.Width / source.Width,
                    (float)targetSize.Height / source.Height);
                // Sizes are rounded and kept at least 1, so a very thin source still draws. The
                // leftover space is split with integer division, so an odd remainder puts the
                // extra pixel on the right or bottom.
                int drawWidth = Math.Max(1, (int)Math.Round(source.Width * scale));
                int drawHeight = Math.Max(1, (int)Math.Round(source.Height * scale));
                int x = (targetSize.Width - drawWidth) / 2;
                int y = (targetSize.Height - drawHeight) / 2;
                graphics.DrawImage(
                    source,
                    new Rectangle(x, y, drawWidth, drawHeight),
                    new Rectangle(0, 0, source.Width, source.Height),
                    GraphicsUnit.Pixel);
            }

            return canvas;
        }

        /// <summary>
        /// Creates the pack controls in every mode and hides them. They are shown again only
        /// outside preview mode when a pack is embedded, the same two checks IsCursorOnlyLoader
        /// makes.
        /// </summary>
        private void ConfigureCursorPackInstallButton()
        {
            EnsureCursorPackControls();
            SetCursorPackControlsVisible(false);

            if (previewMode)
            {
                return;
            }

            if (!HasEmbeddedCursorPack())
            {
                return;
            }

            InitializeCursorSizeControlValue();
            // The button shows no caption. Its meaning comes from the tooltip registered in
            // EnsureCursorPackControls and from the install hint picture.
            btnInstallCursorPack.Text = "";
            SetCursorPackControlsVisible(true);
            BringLoaderControlsToFront();
        }

        /// <summary>
        /// Creates the button, the slider and the two labels only when their fields are null, at
        /// fixed positions with no scaling, and reapplies their styles on every call. The slider's
        /// ValueChanged handler is added only when the slider is created, so it is never attached
        /// twice.
        /// </summary>
        private void EnsureCursorPackControls()
        {
            if (btnInstallCursorPack == null)
            {
                btnInstallCursorPack = CreateCursorPackButton(
                    "btnInstallCursorPack",
                    new Point(255, 326),
                    new Size(40, 22),
                    new EventHandler(btnInstallCursorPack_Click));
                Controls.Add(btnInstallCursorPack);
            }

            ApplyCursorPackButtonStyle(btnInstallCursorPack);
            RegisterLoaderToolTip(btnInstallCursorPack, Localization.Text("loader.tooltip.switchCursor", "切换光标"));

            if (trackBarCursorSize == null)
            {
                trackBarCursorSize = new TrackBar();
                trackBarCursorSize.Name = "trackBarCursorSize";
                trackBarCursorSize.Location = new Point(255, 356);
                trackBarCursorSize.Size = new Size(100, 24);
                trackBarCursorSize.ValueChanged += trackBarCursorSize_ValueChanged;
                Controls.Add(trackBarCursorSize);
            }

            ApplyCursorSizeTrackBarStyle();
            EnsureCursorSizeSlider();

            if (lblCursorSizeValue == null)
            {
                lblCursorSizeValue = new Label();
                lblCursorSizeValue.Name = "lblCursorSizeValue";
                lblCursorSizeValue.Location = new Point(289, 392);
                lblCursorSizeValue.Size = new Size(60, 16);
                Controls.Add(lblCursorSizeValue);
            }

            if (lblCursorSizeBase == null)
            {
                lblCursorSizeBase = new Label();
                lblCursorSizeBase.Name = "lblCursorSizeBase";
                lblCursorSizeBase.Location = new Point(289, 406);
                lblCursorSizeBase.Size = new Size(60, 16);
                Controls.Add(lblCursorSizeBase);
            }

            ApplyCursorSizeLabelStyle();
        }
    }
}
