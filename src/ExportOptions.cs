using System.Collections.Generic;

namespace SimpleMousePendantLoader
{
    /// <summary>
    /// What the maker chose for an exported loader; ExportedLoaderPackage.CreateRuntimeOptions turns
    /// it into the options the packaged loader starts with.
    /// </summary>
    internal sealed class ExportOptions
    {
        /// <summary>
        /// Slot name to chosen file. Program fills "_1" for the pendant, "pictureBox3" for the X
        /// link's icon and any --slot name, always with full paths.
        /// </summary>
        public Dictionary<string, string> SelectedFiles { get; set; }
        public string WindowTitle { get; set; }
        public string Description { get; set; }
        public string LinkBiliText { get; set; }
        public string LinkBiliUrl { get; set; }
        public string LinkXText { get; set; }
        public string LinkXUrl { get; set; }
        public string LinkDownloadText { get; set; }
        public string LinkDownloadUrl { get; set; }
        public string CursorPackArchivePath { get; set; }
        public int ImageSize { get; set; }
        public int RopeLength { get; set; }
        public int RopeSegments { get; set; }
        /// <summary>
        /// Six hex digits RRGGBB without a '#', as the usage text and the default "464646" show.
        /// </summary>
        public string RopeColorHex { get; set; }
        public int RopeAnchorOffsetX { get; set; }
        public int RopeAnchorOffsetY { get; set; }
        public float CursorAnchorRatioX { get; set; }
        public float CursorAnchorRatioY { get; set; }
        /// <summary>
        /// Program never sets this, so exported loaders keep false here while UsePendantAnchorRatio
        /// is true.
        /// </summary>
        public bool UseCursorAnchorRatio { get; set; }
        public string CursorAnchorSettingsXml { get; set; }
        public int PendantAnchorOffsetX { get; set; }
        public int PendantAnchorOffsetY { get; set; }
        public float PendantAnchorRatioX { get; set; }
        public float PendantAnchorRatioY { get; set; }
        public bool UsePendantAnchorRatio { get; set; }
        public bool AnimationLoopEnabled { get; set; }
        public string AnimationLoopSettingsXml { get; set; }
        /// <summary>
        /// The physics values are decimal, and Program parses them with the invariant culture.
        /// </summary>
        public decimal Gravity { get; set; }
        public decimal SpringK { get; set; }
        public decimal SpringDamp { get; set; }
        public decimal MassBall { get; set; }
    }
}
