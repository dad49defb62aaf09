using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    /// <summary>
    /// Sizes shared by the generated description box.
    /// </summary>
    internal static class DescriptionScrollBoxConstants
    {
        /// <summary>
        /// The shortest the description scroll thumb gets, so it stays grabbable on long text.
        /// </summary>
        public const int MinimumScrollThumbHeight = 18;
    }

    public partial class Form1 : Form
    {
        /// <summary>
        /// The top offset of the small top-row toggles inside Main (they sit between Drag_Panel,
        /// which ends at 59, and picicon at 85).
        /// </summary>
        private const int LoaderTopToggleY = 70;

        /// <summary>
        /// The channel limit below which a rope texture pixel counts as black foreground.
        /// </summary>
        private const int RopeForegroundBlackGuard = 24;

        /// <summary>
        /// Pixels the preview description moves per wheel notch.
        /// </summary>
        private const int DescriptionScrollWheelStep = 40;

        /// <summary>
        /// How long the pointer rests on a control before its loader tooltip shows.
        /// </summary>
        private const int LoaderToolTipDelayMilliseconds = 500;

        private Bitmap loaderScaleSprite;
        private int loaderScaleFrame = 0;
        private bool loaderScaleIsPressing = false;
        private ToolTip loaderToolTip;
        private Control pendingLoaderToolTipControl;
        private bool cursorSizeTextDismissed = false;
        private bool cursorSizeSliderDragging = false;

        // Controls made in code rather than by the designer. They stay null until their
        // Configure/Ensure method runs; RecordButton, SmoothButton and picCursorAutoRepair are
        // never shown by this loader.
        private PictureBox picLoaderScale;
        private PictureBox Chit2;
        private PictureBox Cursorpoint2;
        private PictureBox RecordButton;
        private PictureBox SmoothButton;
        private PictureBox picCursorAutoRepair;
        private TextBox txtCursorOnlyDescription;
        private CursorOnlyDescriptionScrollBar cursorOnlyDescriptionScrollBar;
        private PictureBox picInstallCursorPackText;
        private PictureBox picCursorSizeText;
        private PictureBox cursorSizeSliderSurface;
        private PictureBox cursorSizeMarkerSurface;

        /// <summary>
        /// Images that SetPictureBoxImage put on screen. Only these are disposed when replaced.
        /// </summary>
        private readonly HashSet<Image> formMadePictureBoxImages = new HashSet<Image>();

        /// <summary>
        /// Cuts one frame out of a sheet whose frames are stacked top to bottom. A null sprite (a
        /// missing resource) gives null, which leaves the picture empty. The caller owns the
        /// returned bitmap.
        /// </summary>
        private static Image GetFrame(Bitmap sprite, int frameCount, int index)
        {
            if (sprite == null)
            {
                return null;
            }

            return UiImageTrimmer.CreateTrimmedSpriteFrame(sprite, frameCount, index);
        }

        /// <summary>
        /// Shows an image the form made (a sprite frame or a drawn surface) and disposes the one it
        /// replaces if that also came through here. Designer and resource images were never
        /// recorded, so they are never disposed.
        /// </summary>
        private void SetPictureBoxImage(PictureBox box, Image image)
        {
            Image oldImage = box.Image;
            box.Image = image;
            if (image != null)
            {
                formMadePictureBoxImages.Add(image);
            }

            if (oldImage != null && !ReferenceEquals(oldImage, image) && formMadePictureBoxImages.Remove(oldImage))
            {
                oldImage.Dispose();
            }
        }
    }
}
