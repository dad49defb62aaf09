/*
 * Drives Form1's main window as Program.Main builds it, or from preview options. The form's
 * protected event methods, such as OnClick, OnMouseClick and WndProc, and its private handlers are
 * invoked through Reflect, and private fields are read back to check the result. Several handlers
 * save Settings.Default, so the fields snapshot the switch, image size and rope length before each
 * test. Dispose writes them back and saves, so the stored user settings end as they began. Tests
 * that need a preview build options from an element-less file in this instance's temp folder
 * through the animation tests' helper.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Settings = SimpleMousePendantLoader.Properties.Settings;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// The main window's jobs through the form as Program.Main builds it; touched settings are put back.
    /// </summary>
    public sealed class Form1WindowTests : IDisposable
    {
        /// <summary>
        /// Initializers run for each test instance, before the constructor and the test body, so
        /// these hold the values stored before the test changed anything.
        /// </summary>
        private readonly bool savedSwitchState = Settings.Default.SwitchState;
        private readonly int savedImageSize = Settings.Default.ImageSize;
        private readonly int savedRopeLength = Settings.Default.RopeLength;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SmplTests_" + Guid.NewGuid().ToString("N"));

        public Form1WindowTests()
        {
            Localization.InitializeForLoader();
        }

        public void Dispose()
        {
            Settings.Default.SwitchState = savedSwitchState;
            Settings.Default.ImageSize = savedImageSize;
            Settings.Default.RopeLength = savedRopeLength;
            // Save persists the restored values; setting them alone would leave on disk the copy a
            // test saved.
            Settings.Default.Save();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Construction_SizesTheWindowFromItsImageAndLocalizesItsTexts()
        {
            using (Form1 form = new Form1())
            {
                // The expected size is fixed in pixels, so any change to the window's image or
                // layout shows up here.
                Assert.Equal(new Size(416, 442), form.Size);
                // The designer leaves the title empty; only Localization.ApplyForm1 fills it.
                Assert.Equal(Localization.Text("loader.windowTitle"), form.Text);
                // The texts come from Localization keys, so the test holds for whatever language
                // InitializeForLoader chose.
                Assert.Equal(Localization.Text("loader.backgroundRun.zh"), Reflect.Get<Control>(form, "textBox1").Text);
                Assert.Equal(Localization.Text("loader.showPendant.zh"), Reflect.Get<Control>(form, "textBox2").Text);
                Assert.Equal(Localization.Text("loader.menu.main"), Reflect.Get<ToolStripItem>(form, "mainToolStripMenuItem").Text);
                Assert.Equal(Localization.Text("loader.menu.exit"), Reflect.Get<ToolStripItem>(form, "exitToolStripMenuItem").Text);
                ContextMenuStrip menu = Reflect.Get<ContextMenuStrip>(form, "contextMenuStrip1");
                // Assert.Same checks that the tray icon uses this very menu instance.
                Assert.Same(menu, Reflect.Get<NotifyIcon>(form, "cursorloader").ContextMenuStrip);
                // label1 and the menu items have no font of their own: each is scaled once, to its
                // parent's size.
                Assert.Equal(form.Font.Size, Reflect.Get<Control>(form, "label1").Font.Size);
                Assert.Equal(menu.Font.Size, Reflect.Get<ToolStripItem>(form, "exitToolStripMenuItem").Font.Size);
            }
        }

        [Fact]
        public void BackgroundSwitchClick_TogglesAndSavesTheSwitchAndAnimatesToIt()
        {
            // Starting from off makes the first click turn it on.
            Settings.Default.SwitchState = false;
            using (Form1 form = new Form1())
            {
                Control picenable = Reflect.Get<Control>(form, "picenable");

                // OnClick is protected, so it is called through Reflect; it raises the control's
                // Click event as a user's click would.
                Reflect.Call(picenable, "OnClick", EventArgs.Empty);
                // Reload rereads the stored settings, so the asserted value proves the click saved
                // the switch, not just set it in memory.
                Settings.Default.Reload();
                Assert.True(Reflect.Get<bool>(form, "switchOn"));
                Assert.True(Settings.Default.SwitchState);
                // The 4-frame sprite steps from frame 3 (off) to frame 0 (on), one frame a tick.
                for (int i = 0; i < 3; i++)
                {
                    // Three ticks move the sprite through frames 3, 2, 1 and 0, after which the
                    // timer must have stopped itself.
                    Reflect.Call(form, "BtnTimerEnable_Tick", null, EventArgs.Empty);
                }
                Assert.Equal(0, Reflect.Get<int>(form, "animFrameEnable"));
                Assert.False(Reflect.Get<Timer>(form, "btnTimerEnable").Enabled);

                // A second click turns the switch off and saves that as well.
                Reflect.Call(picenable, "OnClick", EventArgs.Empty);
                Settings.Default.Reload();
                Assert.False(Reflect.Get<bool>(form, "switchOn"));
                Assert.False(Settings.Default.SwitchState);
            }
        }

        [Fact]
        public void CloseButton_HidesToTheTrayWhenTheSwitchIsOnAndClosesWhenOff()
        {
            using (Form1 form = new Form1())
            {
                Control picno = Reflect.Get<Control>(form, "picno");
                MouseEventArgs leftClick = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
                // The form is shown first, so that hiding it can be seen as Visible turning false.
                form.Show();

                Reflect.Set(form, "switchOn", true);
                // With the switch on, the close button hides the window and shows the tray icon
                // while the form stays alive.
                Reflect.Call(picno, "OnMouseClick", leftClick);
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
                Assert.True(Reflect.Get<NotifyIcon>(form, "cursorloader").Visible);

                // The tray menu's Main item brings the window back.
                Reflect.Get<ToolStripMenuItem>(form, "mainToolStripMenuItem").PerformClick();
                Assert.True(form.Visible);

                Reflect.Set(form, "switchOn", false);
                // With the switch off, the form closes; closing a shown modeless form disposes it.
                Reflect.Call(picno, "OnMouseClick", leftClick);
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void PendantHotKey_ShowsThePendantAndASecondPressHidesIt()
        {
            using (Form1 form = new Form1())
            {
                // 0x0312 is the Win32 WM_HOTKEY message, whose wParam carries the registered
                // hotkey id; reading Handle creates the window handle the message is addressed to.
                Message hotKey = Message.Create(form.Handle, 0x0312, new IntPtr(Reflect.Get<int>(typeof(Form1), "PendantHotKeyId")), IntPtr.Zero);

                Reflect.Call(form, "WndProc", hotKey);
                Assert.True(Reflect.Get<bool>(form, "pendantVisible"));
                // The first press shows the overlay and starts the pendant button's animation
                // timer.
                Assert.True(Reflect.Get<PendantOverlayForm>(form, "_overlayForm").Visible);
                Assert.True(Reflect.Get<Timer>(form, "btnTimerPendant").Enabled);

                Reflect.Call(form, "WndProc", hotKey);
                Assert.False(Reflect.Get<bool>(form, "pendantVisible"));
                // The second press hides the pendant, and the form drops its overlay, leaving the
                // field null.
                Assert.Null(Reflect.Get<PendantOverlayForm>(form, "_overlayForm"));
            }
        }

        [Fact]
        public void ScaleButton_DoublesTheWindowAndItsControlsAndASecondClickRestoresThem()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Control scale = Reflect.Get<Control>(form, "picLoaderScale");
                Control title = Reflect.Get<Control>(form, "textBox2");
                Size size = form.Size;
                Rectangle bounds = title.Bounds;
                MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);

                // The first click doubles the window and every control's bounds; a textbox at X 10
                // moves to X 20, and so on.
                Reflect.Call(scale, "OnMouseClick", click);
                Assert.Equal(new Size(size.Width * 2, size.Height * 2), form.Size);
                Assert.Equal(new Rectangle(bounds.X * 2, bounds.Y * 2, bounds.Width * 2, bounds.Height * 2), title.Bounds);

                // The second click must restore the exact earlier values, so no rounding may build
                // up over the round trip.
                Reflect.Call(scale, "OnMouseClick", click);
                Assert.Equal(size, form.Size);
                Assert.Equal(bounds, title.Bounds);
            }
        }

        [Fact]
        public void TopRowToggles_TurnOffTheMiddleClickHitAndSwitchToTheCommonAnchors()
        {
            using (Form1 form = new Form1())
            {
                // A hit knocks the pendant out to the right; the first physics step hangs the rope.
                Reflect.Call(form, "UpdatePhysics", 1f / 120f);
                float restX = Reflect.Get<float>(form, "ballX");
                PressMiddleButton(form);
                // The hit must push ballX more than 10 px to the right of rest.
                Assert.True(Reflect.Get<float>(form, "ballX") > restX + 10f);
                float knockedX = Reflect.Get<float>(form, "ballX");
                // Chit2 turns the middle-click hit off. No physics step runs in between, so an
                // unchanged ballX shows that the second press did nothing.
                Reflect.Call(Reflect.Get<Control>(form, "Chit2"), "OnClick", EventArgs.Empty);
                PressMiddleButton(form);
                Assert.Equal(knockedX, Reflect.Get<float>(form, "ballX"));

                Control cursorPoint = Reflect.Get<Control>(form, "Cursorpoint2");
                PointF custom = AnchorFor(form, "cursor_normal");
                // The first click switches to the preset anchors of the cursor images, which
                // differ from the custom anchor captured before.
                Reflect.Call(cursorPoint, "OnClick", EventArgs.Empty);
                Assert.True(Reflect.Get<bool>(form, "useCursorImagePresetAnchorCoordinates"));
                Assert.NotEqual(custom, AnchorFor(form, "cursor_normal"));
                // The second click switches back, giving the custom anchor again.
                Reflect.Call(cursorPoint, "OnClick", EventArgs.Empty);
                Assert.Equal(custom, AnchorFor(form, "cursor_normal"));
            }
        }

        [Fact]
        public void DragPanel_MovesTheWindowByThePointersTravel()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                form.Location = new Point(100, 100);
                Control drag = Reflect.Get<Control>(form, "Drag_Panel");
                MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);

                // The pointer travels from (150, 120) to (230, 90), that is +80 and −30, so the
                // window moves from (100, 100) to (180, 70).
                Cursor.Position = new Point(150, 120);
                Reflect.Call(drag, "OnMouseDown", left);
                Cursor.Position = new Point(230, 90);
                Reflect.Call(drag, "OnMouseMove", left);
                Assert.Equal(new Point(180, 70), form.Location);
            }
        }

        [Fact]
        public void Preview_UsesItsTitleAndLocationKeepsTheTraySwitchOffAndSavesNoSlider()
        {
            // Saved first, so that Reload later gives 48 unless the preview wrote the slider's
            // value.
            Settings.Default.ImageSize = 48;
            Settings.Default.Save();
            Form1PreviewOptions options = LoadDefaultOptions();
            // The spaces around the title are trimmed from the window text.
            options.WindowTitle = " Preview title ";
            options.HasPreviewWindowLocation = true;
            options.PreviewWindowLeft = 123;
            options.PreviewWindowTop = 45;
            using (Form1 form = new Form1(options))
            {
                form.Show();
                Assert.Equal("Preview title", form.Text);
                Assert.Equal(new Point(123, 45), form.Location);
                // The background switch is disabled in a preview, which keeps the tray behaviour
                // off.
                Assert.False(Reflect.Get<Control>(form, "picenable").Enabled);

                // Setting Value raises the track bar's change event, which updates the form's size
                // field.
                Reflect.Get<TrackBar>(form, "trackBarSize").Value = 60;
                Settings.Default.Reload();
                Assert.Equal(60, Reflect.Get<int>(form, "_imageSize"));
                // The stored size is still 48, so the preview saved nothing.
                Assert.Equal(48, Settings.Default.ImageSize);
            }
        }

        [Fact]
        public void Sliders_SetThePendantSizeAndRopeLengthAndSaveThem()
        {
            Settings.Default.ImageSize = 48;
            // These values are set in memory only; after the slider saves, Reload must return the
            // new values, not these.
            Settings.Default.RopeLength = 100;
            using (Form1 form = new Form1())
            {
                Reflect.Get<TrackBar>(form, "trackBarSize").Value = 60;
                Settings.Default.Reload();
                Assert.Equal(60, Reflect.Get<int>(form, "_imageSize"));
                // The numeric label follows the slider.
                Assert.Equal("60", Reflect.Get<Control>(form, "imagesizenub").Text);
                Assert.Equal(60, Settings.Default.ImageSize);
                // The pendant frames are rescaled to fit twice the size: the 48 px placeholder to 120 px.
                object active = Reflect.Get<IDictionary>(form, "_gifConfigs")[Reflect.Get<string>(form, "_activeGifKey")];
                // Twice the new size: 2 × 60 = 120 px.
                Assert.Equal(120, Reflect.Get<int>(active, "ScaledFrameWidth"));

                Reflect.Get<TrackBar>(form, "trackBarRope").Value = 130;
                Settings.Default.Reload();
                // REST_LEN takes the slider's value as the rope's rest length.
                Assert.Equal(130f, Reflect.Get<float>(form, "REST_LEN"));
                Assert.Equal("130", Reflect.Get<Control>(form, "ropeLengthLabel").Text);
                Assert.Equal(130, Settings.Default.RopeLength);
            }
        }

        [Fact]
        public void CursorAnchorXml_OverriddenStateKeepsItsOwnAnchorAndTheOthersFollowNormal()
        {
            Form1PreviewOptions options = LoadDefaultOptions();
            // normal sets ratio anchors; hand overrides them with its own offsets; ibeam has a
            // ratio but Override false, so its values are not used.
            options.CursorAnchorSettingsXml =
                "<CursorAnchors>" +
                "<CursorAnchor State=\"normal\"><UseCursorAnchorRatio>true</UseCursorAnchorRatio>" +
                "<CursorAnchorRatioX>0.25</CursorAnchorRatioX><CursorAnchorRatioY>0.75</CursorAnchorRatioY></CursorAnchor>" +
                "<CursorAnchor State=\"hand\" Override=\"true\"><UseCursorAnchorRatio>false</UseCursorAnchorRatio>" +
                "<RopeAnchorOffsetX>4</RopeAnchorOffsetX><RopeAnchorOffsetY>-2</RopeAnchorOffsetY></CursorAnchor>" +
                "<CursorAnchor State=\"ibeam\" Override=\"false\"><CursorAnchorRatioX>0.9</CursorAnchorRatioX></CursorAnchor>" +
                "</CursorAnchors>";
            using (Form1 form = new Form1(options, false))
            {
                // The expected anchors are multiplied by the form's current cursor scale, so the
                // test holds at any scale.
                float scaleX = (float)Reflect.Call(form, "GetCursorScaleX");
                float scaleY = (float)Reflect.Call(form, "GetCursorScaleY");

                // Ratios of the 32 px base cursor: 0.25 * 32 = 8, 0.75 * 32 = 24.
                Assert.Equal(new PointF(8f * scaleX, 24f * scaleY), AnchorFor(form, "cursor_normal"));
                // ibeam is listed but not overridden, so it hangs where normal does.
                Assert.Equal(new PointF(8f * scaleX, 24f * scaleY), AnchorFor(form, "cursor_ibeam"));
                // hand uses its own offsets from the hand hang point (OffsetHand 22, HangOffsetY 20).
                Assert.Equal(new PointF(26f * scaleX, 18f * scaleY), AnchorFor(form, "cursor_hand"));
            }
        }

        /// <summary>
        /// "A0B0C0" gives 160, 176, 192; a leading # and lower-case digits are accepted; an empty
        /// value, five digits or non-hex letters keep grey 70, 70, 70, the same as the default
        /// "464646" (hex 46 is 70).
        /// </summary>
        [Theory]
        [InlineData("A0B0C0", 160, 176, 192)]
        [InlineData("#0a0B0c", 10, 11, 12)]
        [InlineData("", 70, 70, 70)]
        [InlineData("A0B0C", 70, 70, 70)]
        [InlineData("GG0000", 70, 70, 70)]
        public void RopeColor_ParsesRrggbbAndKeepsTheGreyDefaultOtherwise(string hex, int r, int g, int b)
        {
            Form1PreviewOptions options = LoadDefaultOptions();
            options.RopeColorHex = hex;
            using (Form1 form = new Form1(options, false))
            {
                // The colour is read from the form's field after construction.
                Assert.Equal(Color.FromArgb(r, g, b), Reflect.Get<Color>(form, "defaultRopeColor"));
            }
        }

        // Where the rope hangs from the pointer for a cursor shape, summed as the pendant does.
        private static PointF AnchorFor(Form1 form, string cursorKey)
        {
            // Marks the cursor snapshot valid and sets its key, so the four getters use the given
            // cursor shape rather than the live pointer.
            Reflect.Set(form, "_cursorSnapshotValid", true);
            Reflect.Set(form, "_frameCursorGifKey", cursorKey);
            return new PointF(
                (float)Reflect.Call(form, "GetCursorRopeOffsetXForCurrentState") + (float)Reflect.Call(form, "GetCursorCustomOffsetXForCurrentState"),
                (float)Reflect.Call(form, "GetCursorRopeOffsetYForCurrentState") + (float)Reflect.Call(form, "GetCursorCustomOffsetYForCurrentState"));
        }

        // Mono's X11 driver answers Control.MouseButtons from this field, which its pointer
        // events keep; a test sets it to hold the middle button for one pendant tick.
        private static void PressMiddleButton(Form1 form)
        {
            // The type is looked up by name in the Windows Forms assembly; the setter below writes
            // its static field.
            Type driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            Reflect.Set(driver, "MouseState", MouseButtons.Middle);
            try
            {
                // One check with the middle button held delivers the hit.
                Reflect.Call(form, "CheckMouseHitInput");
            }
            finally
            {
                // The finally clears the button and checks again, even if the first check throws,
                // so the form also sees the release and the next press starts with no buttons
                // down.
                Reflect.Set(driver, "MouseState", MouseButtons.None);
                Reflect.Call(form, "CheckMouseHitInput");
            }
        }

        private Form1PreviewOptions LoadDefaultOptions()
        {
            // Uses the animation tests' helper with this instance's folder.
            return Form1AnimationTests.LoadDefaultOptions(folder);
        }
    }
}
