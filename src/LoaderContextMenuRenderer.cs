/*
 * Paints context menus in a fixed dark theme. The renderer overrides the background, border, item
 * highlight, text colour, image margin and separator drawing. A nested colour table returns the
 * same palette for any parts the base professional renderer still paints itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    internal sealed class LoaderContextMenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Public so that other code can match these menu colours.
        /// </summary>
        public static readonly Color MenuBackColor = Color.FromArgb(26, 23, 45);
        public static readonly Color MenuForeColor = Color.White;

        private static readonly Color BorderColor = Color.FromArgb(70, 70, 90);
        private static readonly Color SelectedBackColor = Color.FromArgb(45, 42, 70);
        private static readonly Color SelectedBorderColor = Color.FromArgb(95, 95, 125);

        public LoaderContextMenuRenderer()
            : base(new LoaderContextMenuColorTable())
        {
            // Square corners keep the base renderer from drawing rounded edges over the one-pixel
            // border drawn below.
            this.RoundedEdges = false;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(MenuBackColor))
            {
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
            }
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            Rectangle rect = new Rectangle(Point.Empty, e.ToolStrip.Size);
            // DrawRectangle draws one pixel past its width and height, so the rectangle is shrunk
            // by 1 to keep the right and bottom edges inside the strip.
            rect.Width -= 1;
            rect.Height -= 1;
            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        /// <summary>
        /// Fills every item with either the highlight or the normal background, so unselected items
        /// also cover whatever the base renderer drew. Only selected items get an outline.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
            Color fill = e.Item.Selected ? SelectedBackColor : MenuBackColor;
            using (SolidBrush brush = new SolidBrush(fill))
            {
                e.Graphics.FillRectangle(brush, bounds);
            }

            if (!e.Item.Selected)
            {
                return;
            }

            bounds.Width -= 1;
            bounds.Height -= 1;
            using (Pen pen = new Pen(SelectedBorderColor))
            {
                e.Graphics.DrawRectangle(pen, bounds);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // The text colour is forced to white for every item, whatever colour the item itself
            // sets.
            e.TextColor = MenuForeColor;
            base.OnRenderItemText(e);
        }

        /// <summary>
        /// Left empty so no separate image-margin band is painted; the background fill already
        /// covers that area.
        /// </summary>
        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            using (Pen pen = new Pen(BorderColor))
            {
                // Draws a line at the item's vertical midpoint, inset 6 pixels from each side.
                e.Graphics.DrawLine(pen, 6, e.Item.Height / 2, e.Item.Width - 6, e.Item.Height / 2);
            }
        }

        /// <summary>
        /// Maps the base renderer's colour slots onto the same palette. The image-margin gradient
        /// uses the plain background colour, so it shows no visible band.
        /// </summary>
        private sealed class LoaderContextMenuColorTable : ProfessionalColorTable
        {
            public override Color ToolStripDropDownBackground { get { return MenuBackColor; } }
            public override Color MenuBorder { get { return BorderColor; } }
            public override Color MenuItemBorder { get { return SelectedBorderColor; } }
            public override Color MenuItemSelected { get { return SelectedBackColor; } }
            public override Color ImageMarginGradientBegin { get { return MenuBackColor; } }
            public override Color ImageMarginGradientMiddle { get { return MenuBackColor; } }
            public override Color ImageMarginGradientEnd { get { return MenuBackColor; } }
        }
    }
}
