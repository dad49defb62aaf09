using System.Drawing;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    /// <summary>
    /// The game-capture window that ObsCaptureHost runs on its own thread: an ordinary top-level
    /// window, not click-through, so window and game capture can grab it. The images in a state are
    /// borrowed from the sender and are never disposed here.
    /// </summary>
    internal sealed class ObsCaptureForm : Form
    {
        private ObsPendantRenderState renderState;

        public ObsCaptureForm()
        {
            Text = "Game Capture Output";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.Black;
            ClientSize = new Size(512, 512);
            DoubleBuffered = true;
        }

        public void SetRenderState(ObsPendantRenderState renderState)
        {
            this.renderState = renderState;
            if (renderState.CanvasSize.Width > 0 && renderState.CanvasSize.Height > 0 && ClientSize != renderState.CanvasSize)
            {
                ClientSize = renderState.CanvasSize;
            }

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ObsPendantRenderer.Draw(e.Graphics, renderState, renderState == null ? Point.Empty : renderState.ScreenLocation, BackColor, true);
        }
    }
}
