/*
 * Implements the form's cursor-pack toggle. One button installs the pack archive, taken from a
 * preview file path or an embedded resource, into per-user local app data, makes it the current
 * Windows cursor scheme and sets the cursor base size; later presses either only resize or put
 * back the saved earlier settings. Before the first install it captures the user's scheme, cursor
 * paths and size into a persisted snapshot, and it reuses that snapshot so restore returns what
 * was there before. loaderCursorPackApplied, lastAppliedLoaderCursorBaseSize and
 * previousCursorSystemSnapshot are set at start-up by InitializePersistentCursorPackState and kept
 * in step by every toggle. A short button animation and a 2-second cooldown keep the button
 * disabled between toggles, and the size label shows the size as rendered on the cursor's monitor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO.Compression;
using System.Globalization;
using IoPath = System.IO.Path;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        // Loader fonts are made in pixels, not points, so titles, buttons and the extraction hint
        // don't grow with the form's AutoScale at 125% / 175% DPI. Only the unit is set here; the
        // look, the shadow and the text size stay the same.
        private Font CreateLoaderPixelFont(Font sourceFont)
        {
            FontFamily family = sourceFont != null ? sourceFont.FontFamily : FontFamily.GenericSansSerif;
            FontStyle style = sourceFont != null ? sourceFont.Style : FontStyle.Regular;
            // With no source font the size falls back to 12 pixels, the same value
            // ConvertFontSizeToPixels uses for a null or non-positive size.
            float sizeInPixels = sourceFont != null
                ? ConvertFontSizeToPixels(sourceFont)
                : 12f;

            return new Font(family, sizeInPixels, style, GraphicsUnit.Pixel);
        }

        private float ConvertFontSizeToPixels(Font font)
        {
            if (font == null || font.Size <= 0f)
            {
                return 12f;
            }

            // Pixel fonts are already in the target unit. Any unit other than Pixel or Point is
            // returned as its raw Size without conversion.
            if (font.Unit == GraphicsUnit.Pixel)
            {
                return font.Size;
            }

            // Points are 1/72 inch, so pixels = points × DefaultDpi / 72. For instance, at 96 DPI
            // a 9pt font gives 9 × 96 / 72 = 12 pixels.
            if (font.Unit == GraphicsUnit.Point)
            {
                return font.SizeInPoints * DefaultDpi / 72f;
            }

            return font.Size;
        }

        private void ApplyCursorSizeLabelStyle()
        {
            if (lblCursorSizeValue == null)
            {
                return;
            }

            // Both labels sit on the slider surface and take its back colour. The value label is
            // white and the base label a dimmer grey, so the rendered size stands out over the
            // base size.
            Color cursorSizeBackColor = GetCursorSizeSurfaceBackColor();
            lblCursorSizeValue.BackColor = cursorSizeBackColor;
            lblCursorSizeValue.ForeColor = Color.White;
            lblCursorSizeValue.TextAlign = ContentAlignment.MiddleLeft;
            // Each label gets its own new Font from CreateLoaderButtonFont rather than sharing one
            // instance.
            lblCursorSizeValue.Font = CreateLoaderButtonFont();
            if (lblCursorSizeBase != null)
            {
                lblCursorSizeBase.BackColor = cursorSizeBackColor;
                lblCursorSizeBase.ForeColor = Color.FromArgb(150, 150, 160);
                lblCursorSizeBase.TextAlign = ContentAlignment.MiddleLeft;
                lblCursorSizeBase.Font = CreateLoaderButtonFont();
            }
        }

        private void SetCursorPackControlsVisible(bool visible)
        {
            if (btnInstallCursorPack != null)
            {
                btnInstallCursorPack.Visible = visible;
            }

            if (trackBarCursorSize != null)
            {
                // The track bar is hidden in both states. It only holds the value, and the slider
                // and marker surfaces below draw it, so it is not toggled with the rest.
                trackBarCursorSize.Visible = false;
            }

            if (cursorSizeSliderSurface != null)
            {
                cursorSizeSliderSurface.Visible = visible;
            }

            if (lblCursorSizeValue != null)
            {
                lblCursorSizeValue.Visible = visible;
            }

            if (lblCursorSizeBase != null)
            {
                lblCursorSizeBase.Visible = visible;
            }

            if (cursorSizeMarkerSurface != null)
            {
                cursorSizeMarkerSurface.Visible = visible;
                // The marker surface is repositioned and raised above the slider only when shown,
                // so its markers draw on top and match the current layout.
                if (visible)
                {
                    UpdateCursorSizeMarkerBounds();
                    cursorSizeMarkerSurface.BringToFront();
                    RenderCursorSizeMarkers();
                }
            }
        }

        private void InitializeCursorSizeControlValue()
        {
            if (trackBarCursorSize == null)
            {
                return;
            }

            // The slider starts from the live registry size, clamped to the allowed range. A
            // registry value outside that range is therefore shown at the nearest end.
            trackBarCursorSize.Value = ClampCursorBaseSize(ReadSystemCursorBaseSize());
            UpdateCursorSizeLabel();
        }

        private void trackBarCursorSize_ValueChanged(object sender, EventArgs e)
        {
            // The slider is redrawn before the label, so the surface and the text reflect the same
            // value.
            RenderCursorSizeSlider();
            UpdateCursorSizeLabel();
        }

        private void UpdateCursorSizeLabel()
        {
            if (trackBarCursorSize == null || lblCursorSizeValue == null)
            {
                return;
            }

            int baseSize = trackBarCursorSize.Value;
            int renderedSize = GetRenderedCursorSize(baseSize);
            lblCursorSizeValue.Text = renderedSize.ToString(CultureInfo.InvariantCulture)
                + "px";
            if (lblCursorSizeBase != null)
            {
                // The base label follows the value label's visibility, so hiding the controls
                // hides both.
                lblCursorSizeBase.Visible = lblCursorSizeValue.Visible;
                lblCursorSizeBase.Text = baseSize.ToString(CultureInfo.InvariantCulture)
                    + "px";
            }

            // The tooltip is re-registered only when the rendered size changes. Moving the slider
            // across values that render the same size does not rebuild it.
            if (renderedSize == lastRenderedCursorSize)
            {
                return;
            }

            lastRenderedCursorSize = renderedSize;
            // The scaled template names the base value and the scaling. When rendered equals base,
            // the simpler template is used and its {1} argument is ignored.
            string tooltipTextTemplate = renderedSize == baseSize
                ? Localization.Text("loader.cursorSizeTooltipActual", "实际显示尺寸 {0}px\n可用小键盘 ↑↓←→ 微调")
                : Localization.Text("loader.cursorSizeTooltipScaled", "实际显示尺寸 {0}px\n基准值 {1}px × 当前缩放\n可用小键盘 ↑↓←→ 微调");
            string tooltipText = string.Format(CultureInfo.InvariantCulture, tooltipTextTemplate, renderedSize, baseSize);
            RegisterLoaderToolTip(lblCursorSizeValue, tooltipText);
        }

        private int GetRenderedCursorSize(int cursorBaseSize)
        {
            try
            {
                // Rendered size = base × (cursor metric at the monitor's DPI) / (cursor metric at
                // 96 DPI). If the metric is 32 at 96 DPI and 48 on the cursor's monitor, a base of
                // 32 gives round(32 × 48 / 32) = 48.
                int cursorWidthAt96Dpi = GetSystemMetricsForDpi(SM_CXCURSOR, 96u);
                if (cursorWidthAt96Dpi <= 0)
                {
                    return cursorBaseSize;
                }

                Point cursorPoint = Point.Empty;
                // The DPI is taken from the monitor under the pointer, so on mixed-DPI setups the
                // label shows the size as seen where the cursor currently is.
                GetCursorPos(ref cursorPoint);
                uint dpiX;
                uint dpiY;
                GetCursorMonitorDpi(cursorPoint, out dpiX, out dpiY);

                int cursorWidthOnCursorMonitor = GetSystemMetricsForDpi(SM_CXCURSOR, dpiX);
                if (cursorWidthOnCursorMonitor <= 0)
                {
                    return cursorBaseSize;
                }

                int renderedSize = (int)Math.Round(cursorBaseSize * (double)cursorWidthOnCursorMonitor / cursorWidthAt96Dpi);
                // Rounding can reach 0 for tiny ratios, so the result is held at least 1. Any
                // failure, or a non-positive metric, falls back to the unscaled base size.
                return Math.Max(1, renderedSize);
            }
            catch
            {
                return cursorBaseSize;
            }
        }

        private Font CreateLoaderButtonFont()
        {
            // The button font borrows textBox5's family when available, else the form's, at a
            // fixed 12 pixels bold that AutoScale does not enlarge.
            Font sourceFont = textBox5 != null && textBox5.Font != null ? textBox5.Font : this.Font;
            FontFamily family = sourceFont != null ? sourceFont.FontFamily : FontFamily.GenericSansSerif;
            return new Font(family, 12f, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        private bool HasEmbeddedCursorPack()
        {
            // Opens the pack only to test that one exists and disposes it at once. Callers that
            // need the data open it again.
            using (Stream stream = OpenEmbeddedCursorPackStream())
            {
                return stream != null;
            }
        }

        private Stream OpenEmbeddedCursorPackStream()
        {
            // A preview archive path, when set and present on disk, takes priority over the
            // embedded resource.
            if (previewOptions != null
                && !string.IsNullOrWhiteSpace(previewOptions.CursorPackArchivePath)
                && File.Exists(previewOptions.CursorPackArchivePath))
            {
                return File.OpenRead(previewOptions.CursorPackArchivePath);
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            // Resource names carry a namespace prefix, so the match is by case-insensitive suffix,
            // and the first matching resource wins. The caller owns and must dispose the returned
            // stream; null means no pack.
            for (int i = 0; i < resourceNames.Length; i++)
            {
                if (resourceNames[i].EndsWith(EmbeddedCursorPackResourceName, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly.GetManifestResourceStream(resourceNames[i]);
                }
            }

            return null;
        }

        private void btnInstallCursorPack_Click(object sender, EventArgs e)
        {
            // Presses are ignored while the button animation runs or within 2 seconds of the last
            // toggle, so rapid clicks cannot interleave installs and restores.
            if (cursorSwitchAnimationRunning)
            {
                return;
            }

            if (IsCursorPackToggleCoolingDown())
            {
                return;
            }

            // The animation starts before the toggle runs. The WinForms timer ticks on the UI
            // thread, so frames advance only once the message loop runs again, after the toggle
            // returns or while an error box is open.
            BeginCursorSwitchAnimation();

            try
            {
                ToggleEmbeddedCursorPack(GetSelectedCursorBaseSize());
            }
            catch (Exception ex)
            {
                // Any failure from installing, resizing or restoring is shown as a message box.
                // The animation still ends through its own timer.
                MessageBox.Show(ex.Message, Localization.Text("loader.cursorPackInstallFailedTitle", "安装光标包失败"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool IsCursorPackToggleCoolingDown()
        {
            // A zero timestamp means no toggle has happened yet in this session, so there is no
            // cooldown.
            if (cursorPackToggleLastTimestamp == 0)
            {
                return false;
            }

            long now = Stopwatch.GetTimestamp();
            // Stopwatch ticks are converted to milliseconds: elapsed ticks × 1000 / Frequency.
            // With a 10 MHz frequency, 15,000,000 ticks give 1500 ms, which is still inside the
            // 2000 ms window.
            long elapsedMilliseconds = (now - cursorPackToggleLastTimestamp) * 1000 / Stopwatch.Frequency;
            return elapsedMilliseconds < 2000;
        }

        private void BeginCursorSwitchAnimation()
        {
            // A running animation is not restarted, and without the button there is nothing to
            // animate.
            if (btnInstallCursorPack == null || cursorSwitchAnimationRunning)
            {
                return;
            }

            cursorSwitchAnimationRunning = true;
            cursorSwitchAnimationFrame = 0;
            // The button stays disabled for the whole animation and is re-enabled only by
            // EndCursorSwitchAnimation or the cooldown timer.
            btnInstallCursorPack.Enabled = false;
            btnInstallCursorPack.BackgroundImage = GetCursorSwitchAnimationFrame(cursorSwitchAnimationFrame);
            cursorSwitchAnimationTimer.Stop();
            cursorSwitchAnimationTimer.Interval = 60;
            // Removing the handler before adding it keeps exactly one subscription even though
            // this method runs on every toggle with the same timer.
            cursorSwitchAnimationTimer.Tick -= CursorSwitchAnimationTimer_Tick;
            cursorSwitchAnimationTimer.Tick += CursorSwitchAnimationTimer_Tick;
            cursorSwitchAnimationTimer.Start();
        }

        private void CursorSwitchAnimationTimer_Tick(object sender, EventArgs e)
        {
            if (btnInstallCursorPack == null || btnInstallCursorPack.IsDisposed)
            {
                EndCursorSwitchAnimation();
                return;
            }

            // Frame 0 is shown at start, and ticks show frames 1 to 6. The seventh tick ends the
            // animation, so it lasts about 7 × 60 ms = 420 ms.
            cursorSwitchAnimationFrame++;
            if (cursorSwitchAnimationFrame >= 7)
            {
                EndCursorSwitchAnimation();
                return;
            }

            btnInstallCursorPack.BackgroundImage = GetCursorSwitchAnimationFrame(cursorSwitchAnimationFrame);
        }

        private Image GetCursorSwitchAnimationFrame(int index)
        {
            // Without a sprite sheet every frame is the normal button image, so the timing and
            // disabling still apply.
            if (cursorSwitchAnimationSprite == null)
            {
                return GetNormalCursorButtonImage(btnInstallCursorPack);
            }

            // The sprite is split into 7 frames, matching the frame count used by the tick
            // handler.
            return GetFrame(cursorSwitchAnimationSprite, 7, index);
        }

        private void EndCursorSwitchAnimation()
        {
            cursorSwitchAnimationTimer.Stop();
            cursorSwitchAnimationRunning = false;
            cursorSwitchAnimationFrame = 0;

            if (btnInstallCursorPack != null && !btnInstallCursorPack.IsDisposed)
            {
                btnInstallCursorPack.BackgroundImage = GetNormalCursorButtonImage(btnInstallCursorPack);
                // If the 2-second cooldown has not passed when the animation ends, the button
                // stays disabled and a one-shot timer re-enables it when the window closes.
                if (IsCursorPackToggleCoolingDown())
                {
                    btnInstallCursorPack.Enabled = false;
                    ScheduleCursorPackToggleCooldownEnd();
                    return;
                }

                btnInstallCursorPack.Enabled = true;
            }
        }

        private void ScheduleCursorPackToggleCooldownEnd()
        {
            // The cooldown timer is created lazily and keeps one handler. It is reused across
            // toggles and released by DisposeCursorPackCooldownTimer.
            if (cursorPackCooldownTimer == null)
            {
                cursorPackCooldownTimer = new System.Windows.Forms.Timer();
                cursorPackCooldownTimer.Tick += CursorPackCooldownTimer_Tick;
            }

            cursorPackCooldownTimer.Stop();
            // A WinForms Timer needs an interval above zero, so the remaining time is held at
            // least 100 ms. For example, 1500 ms elapsed leaves 500 ms; 2100 ms elapsed gives 0,
            // which becomes 100.
            cursorPackCooldownTimer.Interval = Math.Max(100, RemainingCursorPackCooldownMilliseconds());
            cursorPackCooldownTimer.Start();
        }

        private int RemainingCursorPackCooldownMilliseconds()
        {
            if (cursorPackToggleLastTimestamp == 0)
            {
                return 0;
            }

            long now = Stopwatch.GetTimestamp();
            long elapsedMilliseconds = (now - cursorPackToggleLastTimestamp) * 1000 / Stopwatch.Frequency;
            // The result is 2000 ms minus elapsed time, floored at 0. Before any toggle it is 0.
            int remaining = (int)(2000 - elapsedMilliseconds);
            return remaining > 0 ? remaining : 0;
        }

        private void CursorPackCooldownTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped at once, so it acts as a one-shot. If an animation is running,
            // re-enabling is left to EndCursorSwitchAnimation.
            cursorPackCooldownTimer.Stop();
            if (btnInstallCursorPack != null
                && !btnInstallCursorPack.IsDisposed
                && !cursorSwitchAnimationRunning)
            {
                btnInstallCursorPack.Enabled = true;
            }
        }

        private void DisposeCursorPackCooldownTimer()
        {
            if (cursorPackCooldownTimer == null)
            {
                return;
            }

            cursorPackCooldownTimer.Stop();
            cursorPackCooldownTimer.Dispose();
            // The field is cleared so a later ScheduleCursorPackToggleCooldownEnd creates a fresh
            // timer.
            cursorPackCooldownTimer = null;
        }

        private void btnRestoreDefaultCursor_Click(object sender, EventArgs e)
        {
            try
            {
                // Resets the scheme and size to the Windows defaults, then re-reads the registry
                // so the slider shows the default size. The applied flag is left as is; the next
                // toggle finds that the pack scheme is no longer current and clears it.
                RestoreDefaultCursorSettings();
                InitializeCursorSizeControlValue();

                MessageBox.Show(Localization.Text("loader.cursorRestoreSuccess", "已恢复默认光标大小和样式。"), Localization.Text("loader.restoreDefaultCursor", "恢复默认"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Localization.Text("loader.cursorRestoreFailedTitle", "恢复默认光标失败"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ToggleEmbeddedCursorPack(int cursorSize)
        {
            // The in-progress flag blocks re-entry while a toggle runs. The timestamp is set
            // before the work, so the cooldown applies even when the toggle throws.
            if (cursorPackToggleInProgress)
            {
                return;
            }

            cursorPackToggleInProgress = true;
            cursorPackToggleLastTimestamp = Stopwatch.GetTimestamp();
            try
            {
                ToggleEmbeddedCursorPackCore(cursorSize);
            }
            finally
            {
                cursorPackToggleInProgress = false;
            }
        }

        private void ToggleEmbeddedCursorPackCore(int cursorSize)
        {
            // The toggle has three outcomes. If the pack is not applied, it installs; if it is
            // applied at another size, it only changes the size; if it is applied at the same
            // size, it restores the earlier cursors.
            cursorSize = ClampCursorBaseSize(cursorSize);
            // The flag can be stale if the user switched schemes elsewhere. Checking the live
            // registry state makes the next press install again rather than restore.
            if (loaderCursorPackApplied && !IsCurrentLoaderCursorPackActive())
            {
                loaderCursorPackApplied = false;
                lastAppliedLoaderCursorBaseSize = 0;
            }

            if (!loaderCursorPackApplied)
            {
                // An existing snapshot is reused so it keeps the pre-pack settings. Capturing anew
                // while the pack is present would record the pack's own paths as the ones to
                // restore.
                CursorSystemSnapshot originalSnapshot = previousCursorSystemSnapshot
                    ?? CaptureCurrentCursorSystemSnapshot();
                originalSnapshot.ActiveCursorPackIdentity = GetEmbeddedCursorPackIdentity();
                originalSnapshot.LastAppliedCursorBaseSize = cursorSize;
                InstallEmbeddedCursorPack(cursorSize);
                // The snapshot and flags are committed only after InstallEmbeddedCursorPack
                // returns. If it throws, the state still reads as not applied.
                previousCursorSystemSnapshot = originalSnapshot;
                loaderCursorPackApplied = true;
                lastAppliedLoaderCursorBaseSize = cursorSize;
                SavePreviousCursorSystemSnapshot(originalSnapshot);
                return;
            }

            if (cursorSize != lastAppliedLoaderCursorBaseSize)
            {
                // Changing the size while the pack is applied writes only the new size and updates
                // the snapshot's last size; the cursor files and original values are untouched.
                SetSystemCursorBaseSize(cursorSize);
                lastAppliedLoaderCursorBaseSize = cursorSize;
                UpdateActiveCursorSnapshotSize(cursorSize);
                return;
            }

            // Pressing again at the size already applied undoes the pack, then re-reads the
            // restored size into the slider.
            RestorePreviousCursorSystemSnapshot();

            loaderCursorPackApplied = false;
            lastAppliedLoaderCursorBaseSize = 0;
            InitializeCursorSizeControlValue();
        }

        private void InitializePersistentCursorPackState()
        {
            // Preview mode and builds without a pack skip all persistent state handling.
            if (previewMode || !HasEmbeddedCursorPack())
            {
                return;
            }

            // Runs at every start, so a loader started at sign-in reloads the registry cursors
            // that affected Windows builds show faded.
            RepairCurrentSystemCursorsForAffectedBuild();

            // When the pack scheme is not current, any saved snapshot is stale and is deleted, and
            // every flag is reset to not applied.
            if (!IsCurrentCursorScheme(CursorPackSchemeName))
            {
                DeletePreviousCursorSystemSnapshot();
                loaderCursorPackApplied = false;
                lastAppliedLoaderCursorBaseSize = 0;
                previousCursorSystemSnapshot = null;
                return;
            }

            previousCursorSystemSnapshot = LoadPreviousCursorSystemSnapshot();
            // This runs before the null check. With no snapshot,
            // GetSnapshotLastAppliedCursorBaseSize falls back to the current registry size.
            lastAppliedLoaderCursorBaseSize = GetSnapshotLastAppliedCursorBaseSize(previousCursorSystemSnapshot);
            if (previousCursorSystemSnapshot == null)
            {
                // The pack scheme is current but no snapshot exists, so the pack counts as
                // applied. A later restore then takes the default-settings path in
                // RestorePreviousCursorSystemSnapshot.
                loaderCursorPackApplied = true;
                return;
            }

            loaderCursorPackApplied = IsCurrentLoaderCursorPackActive();
        }

        private CursorSystemSnapshot CaptureCurrentCursorSystemSnapshot()
        {
            CursorSystemSnapshot snapshot = new CursorSystemSnapshot();
            // The size is clamped on capture, so a restore never writes an out-of-range base size.
            snapshot.CursorBaseSize = ClampCursorBaseSize(ReadSystemCursorBaseSize());

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Cursors", false))
            {
                // A missing key records every value as empty too, or restoring would leave the
                // pack's paths in place (a fresh per-user registry has no Cursors key).
                object schemeValue = key == null ? null : key.GetValue("");
                snapshot.SchemeName = schemeValue == null ? "" : schemeValue.ToString();
                // Only the value names in CursorPackRegistryMaps are saved. A restore rewrites
                // exactly these plus the scheme name, and a missing value is stored as an empty
                // string.
                for (int i = 0; i < CursorPackRegistryMaps.Length; i++)
                {
                    string valueName = CursorPackRegistryMaps[i].RegistryValueName;
                    object cursorValue = key == null ? null : key.GetValue(valueName);
                    snapshot.CursorValues[valueName] = cursorValue == null ? "" : cursorValue.ToString();
                }
            }

            return snapshot;
        }

        private void RestorePreviousCursorSystemSnapshot()
        {
            CursorSystemSnapshot snapshot = previousCursorSystemSnapshot;
            // With no snapshot there is nothing to return to, so Windows defaults are written and
            // any leftover snapshot file is removed.
            if (snapshot == null)
            {
                RestoreDefaultCursorSettings();
                DeletePreviousCursorSystemSnapshot();
                return;
            }

            // The scheme name and every saved path are written back as strings, including empty
            // ones, which overwrite the pack's entries.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Control Panel\\Cursors"))
            {
                if (key == null)
                {
                    throw new InvalidOperationException(Localization.Text("loader.cursorPackInstallRegistryFailed", "无法写入 Windows 光标方案。"));
                }

                key.SetValue("", snapshot.SchemeName ?? "", RegistryValueKind.String);
                foreach (KeyValuePair<string, string> pair in snapshot.CursorValues)
                {
                    key.SetValue(pair.Key, pair.Value ?? "", RegistryValueKind.String);
                }
            }

            // Cursors are reloaded from the just-written registry values before the size is set,
            // so both take effect.
            RefreshSystemCursors();
            SetSystemCursorBaseSize(snapshot.CursorBaseSize);
            // The loader's own record of an applied size and its scale cache are cleared, so later
            // scale lookups read the restored system values. The snapshot itself stays until
            // InitializePersistentCursorPackState sees the pack scheme is gone.
            _loaderAppliedCursorBaseSize = null;
            InvalidateCursorScaleCache();
        }

        private void UpdateActiveCursorSnapshotSize(int cursorSize)
        {
            // Only the pack identity and last size change. The captured pre-pack values are kept
            // for a later restore, and with no snapshot at all nothing is saved.
            CursorSystemSnapshot snapshot = previousCursorSystemSnapshot
                ?? LoadPreviousCursorSystemSnapshot();
            if (snapshot == null)
            {
                return;
            }

            snapshot.ActiveCursorPackIdentity = GetEmbeddedCursorPackIdentity();
            snapshot.LastAppliedCursorBaseSize = ClampCursorBaseSize(cursorSize);
            previousCursorSystemSnapshot = snapshot;
            SavePreviousCursorSystemSnapshot(snapshot);
        }

        private void InstallEmbeddedCursorPack(int cursorSize)
        {
            using (Stream packStream = OpenEmbeddedCursorPackStream())
            {
                // The pack stream is held open for the whole install, and the archive reads
                // directly from it.
                if (packStream == null)
                {
                    throw new InvalidOperationException(Localization.Text("loader.cursorPackInstallMissing", "加载器中没有找到内置光标包。"));
                }

                string installDirectory = GetCursorPackInstallDirectory();
                Directory.CreateDirectory(installDirectory);

                Dictionary<string, string> installedPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (ZipArchive archive = new ZipArchive(packStream, ZipArchiveMode.Read))
                {
                    // Entries are looked up per name in CursorPackSchemeOrder, and names without
                    // an entry are skipped.
                    for (int i = 0; i < CursorPackSchemeOrder.Length; i++)
                    {
                        string semanticName = CursorPackSchemeOrder[i];
                        ZipArchiveEntry entry = FindEmbeddedCursorEntry(archive, semanticName);
                        if (entry == null)
                        {
                            continue;
                        }

                        string extension = IoPath.GetExtension(entry.Name).ToLowerInvariant();
                        // Files are named after the scheme slot plus the entry's lowercased
                        // extension, for example "Arrow" with "ARROW.ANI" gives Arrow.ani.
                        // FileMode.Create overwrites a previous install.
                        string outputPath = IoPath.Combine(installDirectory, semanticName + extension);
                        using (Stream entryStream = entry.Open())
                        using (FileStream outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            entryStream.CopyTo(outputStream);
                        }

                        installedPaths[semanticName] = outputPath;
                    }
                }

                // An archive with none of the expected entries is rejected before any registry
                // change is made.
                if (installedPaths.Count == 0)
                {
                    throw new InvalidOperationException(Localization.Text("loader.cursorPackInstallEmpty", "内置光标包里没有找到可安装的 .cur / .ani 文件。"));
                }

                FillMissingCursorPackFiles(installedPaths);
                // The scheme is registered before SPI_SETCURSORS runs, so the reload picks up the
                // new paths. The size is applied last.
                RegisterEmbeddedCursorScheme(installedPaths);
                RefreshSystemCursors();
                SetSystemCursorBaseSize(cursorSize);
            }
        }

        private int GetSelectedCursorBaseSize()
        {
            if (trackBarCursorSize == null)
            {
                return ClampCursorBaseSize(ReadSystemCursorBaseSize());
            }

            return ClampCursorBaseSize(trackBarCursorSize.Value);
        }

        private int ClampCursorBaseSize(int value)
        {
            // Sizes are held between 16 and MaximumCursorBaseSize. For example, 8 becomes 16 and
            // values above the maximum become the maximum.
            return Math.Max(16, Math.Min(MaximumCursorBaseSize, value));
        }

        private int GetCursorSizeTierFromBaseSize(int cursorBaseSize)
        {
            // Each 16 pixels above CursorBaseSizeTierOrigin is one tier, counted from 1. A base 32
            // above the origin gives round(32 / 16) + 1 = 3, and the result is held in
            // 1..MaximumCursorSizeTier.
            int tier = (int)Math.Round((cursorBaseSize - CursorBaseSizeTierOrigin) / 16.0) + 1;
            return Math.Max(1, Math.Min(MaximumCursorSizeTier, tier));
        }

        private bool WriteSystemCursorSizeTier(int tier)
        {
            tier = Math.Max(1, Math.Min(MaximumCursorSizeTier, tier));

            try
            {
                // The tier is written as a DWORD under the accessibility cursor key. Any registry
                // failure returns false and does not throw.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AccessibilityCursorRegistryPath))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    key.SetValue(AccessibilityCursorSizeValueName, tier, RegistryValueKind.DWord);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private int ReadSystemCursorBaseSize()
        {
            try
            {
                // Registry.GetValue returns the supplied default when the value is missing and
                // null when the key is missing; null matches neither branch and ends at
                // DefaultCursorBaseSize.
                object value = Registry.GetValue(
                    "HKEY_CURRENT_USER\\Control Panel\\Cursors",
                    "CursorBaseSize",
                    DefaultCursorBaseSize);

                // A DWORD comes back as int and is returned unclamped. String values are parsed as
                // invariant integers, and callers clamp the result.
                if (value is int)
                {
                    return (int)value;
                }

                int parsed;
                if (value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                {
                    return parsed;
                }
            }
            catch
            {
            }

            return DefaultCursorBaseSize;
        }

        private bool SetSystemCursorBaseSize(int cursorSize)
        {
            cursorSize = ClampCursorBaseSize(cursorSize);

            // The size goes to three places: the Cursors key, the accessibility tier and the live
            // SystemParametersInfo call. Each step is tried on its own, and the call reports
            // success if any of them worked.
            bool wroteRegistryCursorSize = false;
            bool appliedRuntimeCursorSize = false;

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Control Panel\\Cursors"))
                {
                    if (key != null)
                    {
                        key.SetValue("CursorBaseSize", cursorSize, RegistryValueKind.DWord);
                        wroteRegistryCursorSize = true;
                    }
                }
            }
            catch
            {
            }

            if (WriteSystemCursorSizeTier(GetCursorSizeTierFromBaseSize(cursorSize)))
            {
                wroteRegistryCursorSize = true;
            }

            try
            {
                // SPI_SETCURSORBASESIZE takes the size in the pointer argument itself rather than
                // through a buffer, so the integer is wrapped in an IntPtr.
                appliedRuntimeCursorSize = SystemParametersInfo(SPI_SETCURSORBASESIZE, 0, new IntPtr(cursorSize), SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            }
            catch
            {
            }

            if (wroteRegistryCursorSize || appliedRuntimeCursorSize)
            {
                // The loader's anchor scaling is updated only when at least one write took effect.
                ApplyLoaderCursorBaseSizeForAnchorScale(cursorSize);
            }

            return wroteRegistryCursorSize || appliedRuntimeCursorSize;
        }

        private void RestoreDefaultCursorSettings()
        {
            // The scheme is written first, then cursors reload, then the size; without the reload,
            // the registry change would not show until sign-in.
            RegisterDefaultCursorScheme();
            RefreshSystemCursors();
            SetSystemCursorBaseSize(DefaultCursorBaseSize);
        }

        private bool RefreshSystemCursors()
        {
            // SPI_SETCURSORS reloads the system cursors from the current registry values. The
            // flags persist the change and broadcast it to other windows.
            return SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }

        private static void RepairCurrentSystemCursorsForAffectedBuild()
        {
            if (!IsAffectedWindowsCursorBuild())
            {
                return;
            }

            string error;
            // Repair failures are ignored here because this runs silently at start-up.
            TryRepairCurrentSystemCursors(out error);
        }

        private static bool IsAffectedWindowsCursorBuild()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // The build number is read from CurrentBuildNumber, or CurrentBuild when that
                    // is missing, and the update revision from UBR. If either is missing or not an
                    // integer, the build is treated as unaffected.
                    object buildValue = key.GetValue("CurrentBuildNumber") ?? key.GetValue("CurrentBuild");
                    object ubrValue = key.GetValue("UBR");
                    int build;
                    int ubr;
                    if (buildValue == null || !int.TryParse(buildValue.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out build))
                    {
                        return false;
                    }

                    if (ubrValue == null || !int.TryParse(ubrValue.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ubr))
                    {
                        return false;
                    }

                    // The build and the revision are each compared to their own minimum, and both
                    // must reach it.
                    return build >= AffectedCursorMinimumBuild
                        && ubr >= AffectedCursorMinimumUbr;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool TryRepairCurrentSystemCursors(out string error)
        {
            error = string.Empty;
            int repairedCount = 0;
            List<string> failures = new List<string>();

            try
            {
                using (RegistryKey schemeKey = Registry.CurrentUser.OpenSubKey("Control Panel\\Cursors", false))
                {
                    if (schemeKey == null)
                    {
                        error = "Unable to read HKEY_CURRENT_USER\\Control Panel\\Cursors.";
                        return false;
                    }

                    for (int i = 0; i < SystemCursorRepairMaps.Length; i++)
                    {
                        SystemCursorRepairMap map = SystemCursorRepairMaps[i];
                        // Values are read unexpanded, then trimmed of spaces and surrounding
                        // quotes and expanded, so paths stored as %SystemRoot%\... or in quotes
                        // resolve to real files.
                        object rawValue = schemeKey.GetValue(map.RegistryValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        string rawPath = rawValue == null ? string.Empty : rawValue.ToString();
                        // Empty values are skipped without counting as failures, so a scheme with
                        // some blank slots can still report success.
                        if (string.IsNullOrWhiteSpace(rawPath))
                        {
                            continue;
                        }

                        string cursorPath = Environment.ExpandEnvironmentVariables(rawPath.Trim().Trim('"'));
                        if (!File.Exists(cursorPath))
                        {
                            failures.Add(map.RegistryValueName + ": file not found");
                            continue;
                        }

                        IntPtr loadedCursor = LoadCursorFromFileW(cursorPath);
                        if (loadedCursor == IntPtr.Zero)
                        {
                            failures.Add(map.RegistryValueName + ": LoadCursorFromFileW error " + Marshal.GetLastWin32Error().ToString(CultureInfo.InvariantCulture));
                            continue;
                        }

                        // Each readable file is applied to its system cursor id. Per-cursor
                        // failures are collected and the loop continues.
                        if (SetSystemCursor(loadedCursor, map.CursorId))
                        {
                            repairedCount++;
                            // SetSystemCursor destroys the passed handle on success.
                            continue;
                        }

                        int setError = Marshal.GetLastWin32Error();
                        // On failure the handle was not taken by the system, so it is destroyed
                        // here.
                        DestroyCursor(loadedCursor);
                        failures.Add(map.RegistryValueName + ": SetSystemCursor error " + setError.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (Exception ex)
            {
                failures.Add(ex.Message);
            }

            error = string.Join(Environment.NewLine, failures.ToArray());
            // Success requires at least one repaired cursor and no failures; a key with only empty
            // values returns false with an empty error.
            return repairedCount > 0 && failures.Count == 0;
        }

        private void RegisterDefaultCursorScheme()
        {
            using (RegistryKey schemesKey = Registry.CurrentUser.CreateSubKey("Control Panel\\Cursors\\Schemes"))
            using (RegistryKey cursorKey = Registry.CurrentUser.CreateSubKey("Control Panel\\Cursors"))
            {
                if (schemesKey == null || cursorKey == null)
                {
                    throw new InvalidOperationException(Localization.Text("loader.cursorPackInstallRegistryFailed", "无法写入 Windows 光标方案。"));
                }

                string cursorFolder = GetWindowsCursorFolder();
                string[] schemePaths = BuildDefaultCursorSchemePaths(cursorFolder);
                // The default scheme is saved under Schemes as a comma-joined list of paths, and
                // then its name and each cursor path are made current.
                schemesKey.SetValue(DefaultCursorSchemeName, string.Join(",", schemePaths), RegistryValueKind.String);

                cursorKey.SetValue("", DefaultCursorSchemeName, RegistryValueKind.String);
                for (int i = 0; i < DefaultCursorRegistryMaps.Length; i++)
                {
                    DefaultCursorRegistryMap item = DefaultCursorRegistryMaps[i];
                    cursorKey.SetValue(item.RegistryValueName, ResolveDefaultCursorPath(cursorFolder, item.FileName), RegistryValueKind.String);
                }
            }
        }

        private string[] BuildDefaultCursorSchemePaths(string cursorFolder)
        {
            // The list has one slot per pack scheme position. Slots beyond
            // DefaultCursorRegistryMaps stay null, and string.Join writes them as empty entries
            // between commas.
            string[] paths = new string[CursorPackSchemeOrder.Length];
            for (int i = 0; i < DefaultCursorRegistryMaps.Length && i < paths.Length; i++)
            {
                paths[i] = ResolveDefaultCursorPath(cursorFolder, DefaultCursorRegistryMaps[i].FileName);
            }

            return paths;
        }

        private string ResolveDefaultCursorPath(string cursorFolder, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // A blank file name becomes an empty path, which leaves that cursor at the system
                // default.
                return "";
            }

            return IoPath.Combine(cursorFolder, fileName);
        }

        private string GetWindowsCursorFolder()
        {
            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrWhiteSpace(windowsFolder))
            {
                // If the Windows folder cannot be resolved, %SystemRoot% is expanded instead.
                windowsFolder = Environment.ExpandEnvironmentVariables("%SystemRoot%");
            }

            return IoPath.Combine(windowsFolder, "Cursors");
        }

        private string GetCursorPackInstallDirectory()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(localAppData))
            {
                // Without a local app data folder, files go under the application's start-up
                // folder. The same fallback is used for the state directory.
                localAppData = Application.StartupPath;
            }

            // The resulting path is
            // <LocalAppData>\SimpleCursorPendantLoader\CursorPacks\<scheme>\Cursors. The shared
            // snapshot lives two levels up, in CursorPacks.
            return IoPath.Combine(localAppData, "SimpleCursorPendantLoader", "CursorPacks", CursorPackSchemeName, "Cursors");
        }

        private string GetCursorPackStateDirectory()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(localAppData))
            {
                localAppData = Application.StartupPath;
            }

            return IoPath.Combine(localAppData, "SimpleCursorPendantLoader", "CursorPacks");
        }

        private string GetPreviousCursorSnapshotPath()
        {
            // One snapshot file is kept in the CursorPacks folder, shared by every scheme.
            return IoPath.Combine(GetCursorPackStateDirectory(), SharedCursorSnapshotFileName);
        }

        /// <summary>
        /// Points to the per-scheme folder above the pack install directory, one level below
        /// GetCursorPackStateDirectory.
        /// </summary>
        private string GetLegacyPreviousCursorSnapshotPath()
        {
            string packDirectory = GetCursorPackInstallDirectory();
            // GetDirectoryName yields null or empty only for a root path, in which case the
            // start-up folder is used.
            string appDirectory = IoPath.GetDirectoryName(packDirectory);
            if (string.IsNullOrWhiteSpace(appDirectory))
            {
                appDirectory = Application.StartupPath;
            }

            return IoPath.Combine(appDirectory, LegacyCursorSnapshotFileName);
        }

        private string GetEmbeddedCursorPackIdentity()
        {
            using (Stream stream = OpenEmbeddedCursorPackStream())
            {
                if (stream == null)
                {
                    // Without a pack the scheme name stands in as identity. Otherwise the whole
                    // archive is hashed, so any change to the pack yields a different identity.
                    return CursorPackSchemeName;
                }

                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(stream);
                    // The identity is the SHA-256 as 64 lowercase hex characters, with
                    // BitConverter's dashes removed.
                    return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        private int GetSnapshotLastAppliedCursorBaseSize(CursorSystemSnapshot snapshot)
        {
            // A last size of zero or less counts as unset, and the registry size is used instead.
            if (snapshot != null && snapshot.LastAppliedCursorBaseSize > 0)
            {
                return ClampCursorBaseSize(snapshot.LastAppliedCursorBaseSize);
            }

            return ClampCursorBaseSize(ReadSystemCursorBaseSize());
        }

        private bool IsCurrentCursorScheme(string schemeName)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Cursors", false))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // The scheme name is the Cursors key's default value, compared
                    // case-insensitively. A missing key or any read error counts as not current.
                    object currentScheme = key.GetValue("");
                    return string.Equals(currentScheme == null ? "" : currentScheme.ToString(), schemeName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                return false;
            }
        }

        private bool IsCurrentLoaderCursorPackActive()
        {
            if (!IsCurrentCursorScheme(CursorPackSchemeName))
            {
                return false;
            }

            // If this user's installed pack still matches the embedded pack, its visible scheme
            // state is ours even when the previous-cursor snapshot is missing.
            if (IsInstalledCursorPackContentCurrent())
            {
                return true;
            }

            // A missing snapshot, or one without an identity, still counts as the loader's pack.
            // Otherwise the saved identity must match the hash of the pack in use now.
            CursorSystemSnapshot snapshot = LoadPreviousCursorSystemSnapshot();
            if (snapshot == null || string.IsNullOrWhiteSpace(snapshot.ActiveCursorPackIdentity))
            {
                return true;
            }

            return string.Equals(
                snapshot.ActiveCursorPackIdentity,
                GetEmbeddedCursorPackIdentity(),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
