using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        private int closeFrame = 0;
        private bool closeIsPressing = false;
        private Point dragPanelMouseOffset = Point.Empty;

        /// <summary>
        /// A start hidden to the tray keeps the window invisible, whatever Application.Run asks,
        /// until the tray shows it. The handle is still made so the form can be closed from the
        /// tray before it was ever shown.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!allowMainWindowVisible)
            {
                value = false;
                if (!IsHandleCreated)
                {
                    CreateHandle();
                    // Mono fires no timer until the main form has loaded, which happens in
                    // OnCreateControl; .NET raises Load there only once the form is shown.
                    OnCreateControl();
                }
            }

            base.SetVisibleCore(value);
        }

        // Ctrl+Alt+H, shown under the show-pendant switch, clicks that switch from anywhere, the
        // window hidden in the tray included. The hotkey belongs to the form's handle.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RegisterHotKey(Handle, PendantHotKeyId, MOD_CONTROL | MOD_ALT, (uint)Keys.H);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            UnregisterHotKey(Handle, PendantHotKeyId);
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == PendantHotKeyId)
            {
                btnPendantSwitch_Click(this, EventArgs.Empty);
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// True when any argument after the executable is "hidden", written as --hidden, -hidden
        /// or /hidden.
        /// </summary>
        private bool HasStartupHiddenArgument()
        {
            return Environment.GetCommandLineArgs().Skip(1).Any(arg =>
                string.Equals(arg.TrimStart('-', '/'), "hidden", StringComparison.OrdinalIgnoreCase));
        }

        private void DisableBackgroundRunInPreview()
        {
            // A preview never goes to the tray, so its run-in-background switch stays off.
            picenable.Enabled = false;
            textBox1.Enabled = false;
            lblBackgroundRunHint.Enabled = false;
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Closing disposes the form, which stops the pendant and removes the tray icon.
            Close();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void Main_Click(object sender, EventArgs e)
        {
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {
        }

        private void textBox5_TextChanged(object sender, EventArgs e)
        {
        }

        private void imagesizenub_Click(object sender, EventArgs e)
        {
        }

        // The size and rope sliders do their work in trackBarSize_ValueChanged and
        // trackBarRope_ValueChanged.
        private void trackBarSize_Scroll(object sender, EventArgs e)
        {
        }

        private void trackBarRope_Scroll(object sender, EventArgs e)
        {
        }

        // The code gives the loader's icon picture nothing to open.
        private void picicon_Click(object sender, EventArgs e)
        {
        }

        // A cursor-only link row keeps its URL in Tag and opens it through its own handler, so
        // these open the preview URLs only when no Tag is set, and a click opens a link once.
        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!(linkLabel1.Tag is string))
            {
                OpenCursorOnlyLink(previewLinkXUrl);
            }
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!(linkLabel2.Tag is string))
            {
                OpenCursorOnlyLink(previewLinkBiliUrl);
            }
        }

        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!(linkLabel3.Tag is string))
            {
                OpenCursorOnlyLink(previewLinkDownloadUrl);
            }
        }

        private void pictureBox5_Click(object sender, EventArgs e)
        {
            if (!(pictureBox5.Tag is string))
            {
                OpenCursorOnlyLink(previewLinkDownloadUrl);
            }
        }

        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
        }

        private void contextMenuStrip1_Click(object sender, EventArgs e)
        {
        }

        private void mainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            allowMainWindowVisible = true;
            Show();
            Activate();
        }

        private void cursorloader_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            mainToolStripMenuItem_Click(sender, e);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void picenable_Click(object sender, EventArgs e)
        {
            switchOn = !switchOn;
            Properties.Settings.Default.SwitchState = switchOn;
            Properties.Settings.Default.Save();
            btnTimerEnable.Start();
        }

        private void BtnTimerEnable_Tick(object sender, EventArgs e)
        {
            StepSwitchSprite(ref animFrameEnable, switchOn, picenable, enableSprite, btnTimerEnable);
        }

        private void btnPendantSwitch_Click(object sender, EventArgs e)
        {
            pendantVisible = !pendantVisible;
            if (pendantVisible)
            {
                StartMousePendant();
            }
            else
            {
                StopMousePendant();
            }

            btnTimerPendant.Start();
        }

        private void BtnTimerPendant_Tick(object sender, EventArgs e)
        {
            StepSwitchSprite(ref animFramePendant, pendantVisible, btnPendantSwitch, pendantSwitchSprite, btnTimerPendant);
        }

        /// <summary>
        /// Steps a 4-frame switch sprite one frame toward 0 (on) or 3 (off) and stops its timer
        /// there.
        /// </summary>
        private void StepSwitchSprite(ref int frame, bool on, PictureBox box, Bitmap sprite, Timer timer)
        {
            int targetFrame = on ? 0 : 3;
            if (frame != targetFrame)
            {
                frame += frame < targetFrame ? 1 : -1;
                SetPictureBoxImage(box, GetFrame(sprite, 4, frame));
            }

            if (frame == targetFrame)
            {
                timer.Stop();
            }
        }

        private void BtnTimerClose_Tick(object sender, EventArgs e)
        {
            StepPressSprite(ref closeFrame, closeIsPressing, picno, closeSprite, btnTimerClose);
        }

        /// <summary>
        /// Steps a 3-frame button sprite: pressing animates 0 to 2, and releasing animates back to
        /// 0. The timer stops at either end.
        /// </summary>
        private void StepPressSprite(ref int frame, bool pressing, PictureBox box, Bitmap sprite, Timer timer)
        {
            if (pressing)
            {
                if (frame < 2)
                {
                    frame++;
                }
                else
                {
                    timer.Stop();
                }
            }
            else if (frame > 0)
            {
                frame--;
            }
            else
            {
                timer.Stop();
            }

            SetPictureBoxImage(box, GetFrame(sprite, 3, frame));
        }

        // The close action runs in MouseClick alone, so one click acts once.
        private void picno_Click(object sender, EventArgs e)
        {
        }

        private void picno_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            closeIsPressing = true;
            btnTimerClose.Start();
        }

        private void picno_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            closeIsPressing = false;
            btnTimerClose.Start();
        }

        /// <summary>
        /// With the run-in-background switch on, the window hides to the tray and the pendant
        /// keeps running; otherwise the loader closes.
        /// </summary>
        private void picno_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (switchOn)
            {
                Hide();
            }
            else
            {
                Close();
            }
        }

        private void Drag_Panel_Click(object sender, EventArgs e)
        {
        }

        // The borderless window is dragged by its title strip. The pointer's offset from the
        // window corner is kept from the press, so the window moves with the pointer.
        private void Drag_Panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            dragPanelMouseOffset = new Point(Cursor.Position.X - Left, Cursor.Position.Y - Top);
        }

        private void Drag_Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            Location = new Point(Cursor.Position.X - dragPanelMouseOffset.X, Cursor.Position.Y - dragPanelMouseOffset.Y);
        }
    }
}
