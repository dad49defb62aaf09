using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        // Cursor sizes: Windows' default base size is 32, its range is up to 256, and the
        // Accessibility "CursorSize" tiers run 1..15 (tier(256) = round((256 - 32) / 16) + 1).
        private const float BaseCursorSize = 32f;
        private const int CursorBaseSizeTierOrigin = 32;
        private const int MaximumCursorBaseSize = 256;
        private const int MaximumCursorSizeTier = 15;
        private const string AccessibilityCursorSizeValueName = "CursorSize";

        // The faded-cursor repair targets Windows 11 24H2 (build 26100) and later. No update
        // revision is singled out, so every revision of those builds counts.
        private const int AffectedCursorMinimumBuild = 26100;
        private const int AffectedCursorMinimumUbr = 0;

        // The name Windows itself gives the Aero scheme that DefaultCursorRegistryMaps lists.
        private const string DefaultCursorSchemeName = "Windows Default";
        // Same file name as the exporter's "cursor/EmbeddedCursorPack.zip" entry.
        private const string EmbeddedCursorPackResourceName = "EmbeddedCursorPack.zip";
        // Named after the snapshot's XML root. The shared file sits in the CursorPacks folder, the
        // legacy one in the per-scheme folder, so the two never collide.
        private const string SharedCursorSnapshotFileName = "PreviousCursorSnapshot.xml";
        private const string LegacyCursorSnapshotFileName = "PreviousCursorSnapshot.xml";

        // RGB distance for near-white rope backgrounds, half the chroma-key radius of 96 so light
        // rope pixels survive.
        private const int RopeBackgroundTolerance = 48;

        // The I-beam is narrow and centred on its hotspot like the SizeNS arrow; its serifs reach
        // about 4 px to the side.
        private float OffsetIBeam = 4f;

        private bool cursorSwitchAnimationRunning = false;
        private int cursorSwitchAnimationFrame = 0;
        // Stopwatch ticks of the last toggle start; 0 means no toggle yet.
        private long cursorPackToggleLastTimestamp = 0;
        private Timer cursorPackCooldownTimer = null;
        private bool cursorPackToggleInProgress = false;
        private bool loaderCursorPackApplied = false;
        private int lastAppliedLoaderCursorBaseSize = 0;
        private CursorSystemSnapshot previousCursorSystemSnapshot = null;

        // Cache keys of UpdateCurrentCursorScale; 32 is SM_CXCURSOR/SM_CYCURSOR at 96 DPI.
        private int _cursorScaleMetricWidth = 32;
        private int _cursorScaleMetricHeight = 32;
        private bool useCursorImagePresetAnchorCoordinates = false;

        // One cursor snapshot per pendant frame: CaptureCursorSnapshot fills it, and the frame
        // driver clears _cursorSnapshotValid when the frame ends.
        private CURSORINFO _cursorSnapshot;
        private bool _cursorSnapshotValid = false;
        private string _frameCursorGifKey = null;

        private int _escCount = 0;
        private bool _wasMouseDown = false;
    }
}
