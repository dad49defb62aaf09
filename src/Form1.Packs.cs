/*
 * Compares the embedded cursor pack with the files installed on disk, and saves and restores an
 * XML snapshot of the user's previous cursor settings. It writes a Windows cursor scheme into the
 * current user's registry. It also prepares rope textures by keying out a detected background
 * colour, and tells which system cursor shape is showing. Cursor checks in one frame share the
 * snapshot taken by CaptureCursorSnapshot, so they all see the same handle and point. A
 * middle-button press drives the hit animation and pushes the pendant's rope node. GIF and APNG
 * images are registered once per key in _gifConfigs, which holds frame counts, per-frame delays
 * and scaled-frame caches for later playback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns true only when the install directory exists, the embedded package opens as a
        /// zip, and at least one name in CursorPackSchemeOrder has a matching archive entry. Each
        /// matched entry also needs an installed file with byte-identical content. Names with no
        /// archive entry are skipped rather than failing. For example, an archive holding only
        /// Normal.cur and Help.ani needs exactly those two files on disk and gives matchedCount 2,
        /// so true. Any exception, such as a locked file or a corrupt archive, also yields false.
        /// </summary>
        private bool IsInstalledCursorPackContentCurrent()
        {
            try
            {
                string installDir = GetCursorPackInstallDirectory();
                if (!Directory.Exists(installDir))
                {
                    return false;
                }

                // A null package stream leaves the archive null instead of constructing a
                // ZipArchive, and C# using blocks accept null resources, so the check below can
                // return false cleanly.
                using (Stream packageStream = OpenEmbeddedCursorPackStream())
                using (ZipArchive archive = packageStream == null ? null : new ZipArchive(packageStream, ZipArchiveMode.Read))
                {
                    if (archive == null)
                    {
                        return false;
                    }

                    // Counts entries that were actually compared, so an archive in which no scheme
                    // name is found is not reported as installed.
                    int matchedCount = 0;
                    for (int i = 0; i < CursorPackSchemeOrder.Length; i++)
                    {
                        string expectedFileName = CursorPackSchemeOrder[i];
                        ZipArchiveEntry entry = FindEmbeddedCursorEntry(archive, expectedFileName);
                        if (entry == null)
                        {
                            continue;
                        }

                        // The installed path takes the scheme name plus the extension of the entry
                        // that was found, lowercased, so a substring match such as
                        // "Normal_big.CUR" is checked against "Normal.cur".
                        string extension = Path.GetExtension(entry.Name).ToLowerInvariant();
                        string installedPath = Path.Combine(installDir, expectedFileName + extension);
                        if (!File.Exists(installedPath))
                        {
                            return false;
                        }

                        using (Stream entryStream = entry.Open())
                        using (FileStream installedStream = new FileStream(installedPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            if (!StreamsEqual(entryStream, installedStream))
                            {
                                return false;
                            }
                        }

                        matchedCount++;
                    }

                    return matchedCount > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares two streams chunk by chunk in 8192-byte buffers. ReadFull fills each buffer
        /// completely, so a decompressing zip stream and a file stream that return different
        /// partial reads still line up byte for byte. Equal means the same length and the same
        /// content. For example, streams of 10000 and 10001 bytes both give 8192 first, then 1808
        /// against 1809, so the result is false.
        /// </summary>
        private static bool StreamsEqual(Stream left, Stream right)
        {
            byte[] leftBuffer = new byte[8192];
            byte[] rightBuffer = new byte[8192];

            while (true)
            {
                int leftCount = ReadFull(left, leftBuffer);
                int rightCount = ReadFull(right, rightBuffer);
                if (leftCount != rightCount)
                {
                    return false;
                }

                // Both streams reached their end on the same chunk with every earlier byte equal.
                if (leftCount == 0)
                {
                    return true;
                }

                for (int i = 0; i < leftCount; i++)
                {
                    if (leftBuffer[i] != rightBuffer[i])
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than requested before the end of the stream, so this
        /// loops until the buffer is full or Read returns 0. A count below buffer.Length therefore
        /// means the end of the stream was reached.
        /// </summary>
        private static int ReadFull(Stream stream, byte[] buffer)
        {
            int totalRead = 0;
            while (totalRead < buffer.Length)
            {
                int read = stream.Read(buffer, totalRead, buffer.Length - totalRead);
                if (read == 0)
                {
                    break;
                }

                totalRead += read;
            }

            return totalRead;
        }

        /// <summary>
        /// Writes a PreviousCursorSnapshot root with scheme, size and pack-identity attributes,
        /// plus one Cursor child per CursorValues entry. A null snapshot writes nothing. Any I/O or
        /// XML failure is swallowed, so callers carry on without a saved snapshot.
        /// </summary>
        private void SavePreviousCursorSystemSnapshot(CursorSystemSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(GetCursorPackStateDirectory());
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("PreviousCursorSnapshot");
                root.SetAttribute("SchemeName", snapshot.SchemeName ?? "");
                // Sizes are clamped on save as well as on load. Invariant culture keeps the digits
                // parseable by LoadPreviousCursorSystemSnapshot whatever the user's locale is.
                root.SetAttribute("CursorBaseSize", ClampCursorBaseSize(snapshot.CursorBaseSize).ToString(CultureInfo.InvariantCulture));
                root.SetAttribute("ActiveCursorPackIdentity", snapshot.ActiveCursorPackIdentity ?? "");
                root.SetAttribute("LastAppliedCursorBaseSize", ClampCursorBaseSize(snapshot.LastAppliedCursorBaseSize).ToString(CultureInfo.InvariantCulture));
                document.AppendChild(root);

                foreach (KeyValuePair<string, string> cursor in snapshot.CursorValues)
                {
                    XmlElement cursorElement = document.CreateElement("Cursor");
                    cursorElement.SetAttribute("Name", cursor.Key ?? "");
                    cursorElement.SetAttribute("Value", cursor.Value ?? "");
                    root.AppendChild(cursorElement);
                }

                // Saving always targets the current path and never the legacy one; only loading
                // and deleting look at the legacy file.
                document.Save(GetPreviousCursorSnapshotPath());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the current snapshot file, falling back to the legacy path when it is absent.
        /// Returns null when neither file exists, when the root element is not
        /// PreviousCursorSnapshot (compared case-insensitively), or when loading throws, for
        /// example on malformed XML.
        /// </summary>
        private CursorSystemSnapshot LoadPreviousCursorSystemSnapshot()
        {
            try
            {
                string snapshotPath = GetPreviousCursorSnapshotPath();
                if (!File.Exists(snapshotPath))
                {
                    snapshotPath = GetLegacyPreviousCursorSnapshotPath();
                    if (!File.Exists(snapshotPath))
                    {
                        return null;
                    }
                }

                XmlDocument document = new XmlDocument();
                document.Load(snapshotPath);
                XmlElement root = document.DocumentElement;
                if (root == null || !string.Equals(root.Name, "PreviousCursorSnapshot", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                CursorSystemSnapshot snapshot = new CursorSystemSnapshot();
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                // absent attributes become "" here.
                snapshot.SchemeName = root.GetAttribute("SchemeName") ?? "";

                int parsedInt;
                if (int.TryParse(root.GetAttribute("CursorBaseSize"), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedInt))
                {
                    snapshot.CursorBaseSize = ClampCursorBaseSize(parsedInt);
                }
                else
                {
                    // A missing or non-numeric CursorBaseSize falls back to DefaultCursorBaseSize.
                    // LastAppliedCursorBaseSize below instead falls back to an unclamped 0.
                    snapshot.CursorBaseSize = DefaultCursorBaseSize;
                }

                snapshot.ActiveCursorPackIdentity = root.GetAttribute("ActiveCursorPackIdentity") ?? "";
                if (int.TryParse(root.GetAttribute("LastAppliedCursorBaseSize"), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedInt))
                {
                    snapshot.LastAppliedCursorBaseSize = ClampCursorBaseSize(parsedInt);
                }
                else
                {
                    snapshot.LastAppliedCursorBaseSize = 0;
                }

                // SelectNodes("Cursor") matches only direct children of the root. A later element
                // with a duplicate Name overwrites the earlier value, and elements with blank
                // names are skipped.
                XmlNodeList cursorNodes = root.SelectNodes("Cursor");
                if (cursorNodes != null)
                {
                    foreach (XmlNode node in cursorNodes)
                    {
                        XmlElement cursorElement = node as XmlElement;
                        if (cursorElement == null)
                        {
                            continue;
                        }

                        string name = cursorElement.GetAttribute("Name");
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            continue;
                        }

                        snapshot.CursorValues[name] = cursorElement.GetAttribute("Value") ?? "";
                    }
                }

                return snapshot;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes both the current and the legacy snapshot, so a later load cannot fall back to a
        /// stale legacy file. If deleting the first file throws, the catch also skips the legacy
        /// deletion.
        /// </summary>
        private void DeletePreviousCursorSystemSnapshot()
        {
            try
            {
                string snapshotPath = GetPreviousCursorSnapshotPath();
                if (File.Exists(snapshotPath))
                {
                    File.Delete(snapshotPath);
                }

                string legacySnapshotPath = GetLegacyPreviousCursorSnapshotPath();
                if (File.Exists(legacySnapshotPath))
                {
                    File.Delete(legacySnapshotPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only .cur and .ani entries are considered, by their file name without folders. Directory
        /// entries have an empty Name and are skipped. An exact base-name match, ignoring case,
        /// returns at once. Otherwise the first entry in archive order whose base name contains the
        /// expected name is kept as a fallback. For example, for "Hand" with entries
        /// "HandWriting.cur" then "Hand.ani", the first becomes bestMatch but the second is
        /// returned.
        /// </summary>
        private ZipArchiveEntry FindEmbeddedCursorEntry(ZipArchive archive, string expectedFileName)
        {
            if (archive == null || string.IsNullOrWhiteSpace(expectedFileName))
            {
                return null;
            }

            ZipArchiveEntry bestMatch = null;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (entry == null || string.IsNullOrWhiteSpace(entry.Name))
                {
                    continue;
                }

                string extension = Path.GetExtension(entry.Name);
                if (!IsEmbeddedCursorFileExtension(extension))
                {
                    continue;
                }

                string entryName = Path.GetFileNameWithoutExtension(entry.Name);
                if (string.Equals(entryName, expectedFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }

                if (bestMatch == null && entryName.IndexOf(expectedFileName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    bestMatch = entry;
                }
            }

            return bestMatch;
        }

        private bool IsEmbeddedCursorFileExtension(string extension)
        {
            return string.Equals(extension, ".cur", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".ani", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mutates the given dictionary so that every scheme name has a path. Missing names get the
        /// "Normal" path, or else whichever value the dictionary enumerates first. An empty
        /// dictionary, or a blank chosen path, leaves it unchanged.
        /// </summary>
        private void FillMissingCursorPackFiles(Dictionary<string, string> installedFiles)
        {
            string normalPath;
            if (!installedFiles.TryGetValue("Normal", out normalPath))
            {
                normalPath = installedFiles.Values.FirstOrDefault();
            }

            if (string.IsNullOrWhiteSpace(normalPath))
            {
                return;
            }

            for (int i = 0; i < CursorPackSchemeOrder.Length; i++)
            {
                string cursorKey = CursorPackSchemeOrder[i];
                if (installedFiles.ContainsKey(cursorKey))
                {
                    continue;
                }

                installedFiles[cursorKey] = normalPath;
            }
        }

        /// <summary>
        /// Writes the scheme under HKCU Control Panel\Cursors\Schemes as one comma-joined string in
        /// CursorPackSchemeOrder order, with empty strings for absent names so positions stay
        /// aligned. It then makes the scheme the default value of Control Panel\Cursors. Finally it
        /// writes each per-role value listed in CursorPackRegistryMaps for which a path exists;
        /// roles without one keep their current registry value.
        /// </summary>
        private void RegisterEmbeddedCursorScheme(Dictionary<string, string> installedFiles)
        {
            using (RegistryKey schemes = Registry.CurrentUser.CreateSubKey(@"Control Panel\Cursors\Schemes"))
            using (RegistryKey cursors = Registry.CurrentUser.CreateSubKey(@"Control Panel\Cursors"))
            {
                if (schemes == null || cursors == null)
                {
                    throw new InvalidOperationException(Localization.Text("loader.cursorPackInstallRegistryFailed", "无法写入 Windows 光标方案。"));
                }

                string[] orderedValues = new string[CursorPackSchemeOrder.Length];
                for (int i = 0; i < CursorPackSchemeOrder.Length; i++)
                {
                    string path;
                    installedFiles.TryGetValue(CursorPackSchemeOrder[i], out path);
                    orderedValues[i] = path ?? "";
                }

                schemes.SetValue(CursorPackSchemeName, string.Join(",", orderedValues), RegistryValueKind.String);
                cursors.SetValue("", CursorPackSchemeName, RegistryValueKind.String);

                for (int i = 0; i < CursorPackRegistryMaps.Length; i++)
                {
                    CursorPackRegistryMap map = CursorPackRegistryMaps[i];
                    string path;
                    if (installedFiles.TryGetValue(map.CursorKey, out path))
                    {
                        cursors.SetValue(map.RegistryValueName, path, RegistryValueKind.String);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only in preview mode. Scaled GIF frames are invalidated before the owned objects
        /// are disposed. A Dispose that throws is ignored, so the remaining objects are still
        /// disposed, and the list is then cleared.
        /// </summary>
        private void DisposePreviewOwnedObjects()
        {
            if (!previewMode)
            {
                return;
            }

            InvalidateScaledGifFrames();
            foreach (IDisposable owned in previewOwnedObjects)
            {
                try
                {
                    if (owned != null)
                    {
                        owned.Dispose();
                    }
                }
                catch
                {
                }
            }

            previewOwnedObjects.Clear();
        }

        /// <summary>
        /// With a rope texture, the rest length becomes the texture's height (at least 1) times the
        /// pendulum segment count; for example, height 12 with 8 segments gives 96. Without a
        /// texture, REST_LEN is left as it is.
        /// </summary>
        private void ApplyRopeTextureLength()
        {
            if (ropeSegmentImage == null)
            {
                return;
            }

            int singleSegmentLength = Math.Max(1, ropeSegmentImage.Height);
            REST_LEN = singleSegmentLength * GetPendulumSegmentCount();
        }

        /// <summary>
        /// With a texture, the trackbar represents the segment count; otherwise it represents the
        /// rounded-up rest length. The value is clamped into the trackbar's range, because
        /// TrackBar.Value throws when set outside Minimum..Maximum.
        /// </summary>
        private int GetRopeTrackBarValue()
        {
            int value = ropeSegmentImage != null ? Math.Max(0, ropeSegmentCount) : (int)Math.Ceiling(REST_LEN);
            return Math.Max(trackBarRope.Minimum, Math.Min(trackBarRope.Maximum, value));
        }

        /// <summary>
        /// Shows the same quantity the trackbar edits: the segment count when a texture is loaded,
        /// otherwise the raw rest length.
        /// </summary>
        private void UpdateRopeLengthLabel()
        {
            if (ropeLengthLabel == null)
            {
                return;
            }

            ropeLengthLabel.Text = ropeSegmentImage != null ? Math.Max(0, ropeSegmentCount).ToString() : REST_LEN.ToString();
        }

        /// <summary>
        /// Copies the source into a new 32-bit ARGB bitmap, which the caller owns; the source is
        /// not disposed. If a background colour is detected, every pixel IsRopeBackgroundPixel
        /// classifies as background becomes fully transparent. Remaining pure-black pixels with any
        /// alpha are nudged to RGB (1,1,1) with their alpha kept.
        /// </summary>
        private Image PrepareRopeSegmentImage(Image source)
        {
            if (source == null)
            {
                return null;
            }

            Bitmap prepared = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(prepared))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(source, 0, 0, source.Width, source.Height);
            }

            Color backgroundColor;
            bool hasBackground = TryGetRopeBackgroundColor(prepared, out backgroundColor);

            for (int y = 0; y < prepared.Height; y++)
            {
                for (int x = 0; x < prepared.Width; x++)
                {
                    Color pixel = prepared.GetPixel(x, y);
                    if (hasBackground && IsRopeBackgroundPixel(pixel, backgroundColor))
                    {
                        prepared.SetPixel(x, y, Color.Transparent);
                        continue;
                    }

                    if (pixel.A > 0 && pixel.R == 0 && pixel.G == 0 && pixel.B == 0)
                    {
                        prepared.SetPixel(x, y, Color.FromArgb(pixel.A, 1, 1, 1));
                    }
                }
            }

            return prepared;
        }

        /// <summary>
        /// Samples up to nine points (corners, edge midpoints and centre) for images at least 3×3,
        /// four corners for images at least 2×2, and the centre otherwise. Fully transparent
        /// samples are ignored. The most frequent colour becomes the candidate background. It is
        /// rejected when it is near black, is neither chroma-key nor near white, or would leave too
        /// little foreground once removed.
        /// </summary>
        private bool TryGetRopeBackgroundColor(Bitmap bitmap, out Color backgroundColor)
        {
            backgroundColor = Color.Empty;
            if (bitmap == null || bitmap.Width <= 0 || bitmap.Height <= 0)
            {
                return false;
            }

            Dictionary<int, int> colorCounts = new Dictionary<int, int>();
            int sampledPixelCount = 0;
            int centerX = bitmap.Width / 2;
            int centerY = bitmap.Height / 2;
            int maxX = bitmap.Width - 1;
            int maxY = bitmap.Height - 1;

            HashSet<Point> sampledPoints = new HashSet<Point>();
            if (bitmap.Width >= 3 && bitmap.Height >= 3)
            {
                AddRopeSampleColorOnce(bitmap, 0, 0, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, centerX, 0, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, maxX, 0, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, 0, centerY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, centerX, centerY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, maxX, centerY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, 0, maxY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, centerX, maxY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, maxX, maxY, colorCounts, ref sampledPixelCount, sampledPoints);
            }
            else if (bitmap.Width >= 2 && bitmap.Height >= 2)
            {
                AddRopeSampleColorOnce(bitmap, 0, 0, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, maxX, 0, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, 0, maxY, colorCounts, ref sampledPixelCount, sampledPoints);
                AddRopeSampleColorOnce(bitmap, maxX, maxY, colorCounts, ref sampledPixelCount, sampledPoints);
            }
            else
            {
                AddRopeSampleColorOnce(bitmap, centerX, centerY, colorCounts, ref sampledPixelCount, sampledPoints);
            }

            if (sampledPixelCount <= 0 || colorCounts.Count == 0)
            {
                return false;
            }

            KeyValuePair<int, int> dominantColor = colorCounts.OrderByDescending(item => item.Value).First();
            // A lone sample, as in a 1×1 image, may decide by itself; otherwise at least two
            // samples must agree. For example, a 2×2 image with four different corner colours has
            // a dominant count of 1 and reports no background.
            int minimumCount = sampledPixelCount <= 1 ? 1 : 2;
            if (dominantColor.Value < minimumCount)
            {
                return false;
            }

            Color candidateBackgroundColor = Color.FromArgb(dominantColor.Key);
            // A near-black dominant color is treated as rope, not background, like the black guard
            // in IsRopeBackgroundPixel but with a tighter limit.
            if (candidateBackgroundColor.R <= 8 && candidateBackgroundColor.G <= 8 && candidateBackgroundColor.B <= 8)
            {
                return false;
            }

            // The candidate comes from an opaque ARGB key with alpha 255, so only the chroma-key
            // and near-white tests can accept it here.
            if (!IsLikelyRopeBackgroundKeyColor(candidateBackgroundColor))
            {
                return false;
            }

            if (!HasEnoughRopeForegroundAfterBackgroundRemoval(bitmap, candidateBackgroundColor))
            {
                return false;
            }

            backgroundColor = candidateBackgroundColor;
            return true;
        }

        /// <summary>
        /// Clamps the point into the bitmap and counts each coordinate at most once, recorded in
        /// sampledPoints, so a coordinate reached twice casts a single vote.
        /// </summary>
        private void AddRopeSampleColorOnce(Bitmap bitmap, int x, int y, Dictionary<int, int> colors, ref int pixelCount, HashSet<Point> sampledPoints)
        {
            if (bitmap == null || sampledPoints == null)
            {
                return;
            }

            x = Math.Max(0, Math.Min(bitmap.Width - 1, x));
            y = Math.Max(0, Math.Min(bitmap.Height - 1, y));

            Point key = new Point(x, y);
            if (!sampledPoints.Add(key))
            {
                return;
            }

            AddRopeSampleColor(bitmap, x, y, colors, ref pixelCount);
        }

        /// <summary>
        /// Fully transparent samples are neither counted nor added to pixelCount. The colour key
        /// forces alpha to 255, so a half-transparent white and an opaque white count as the same
        /// colour.
        /// </summary>
        private void AddRopeSampleColor(Bitmap bitmap, int x, int y, Dictionary<int, int> colors, ref int pixelCount)
        {
            if (bitmap == null || colors == null)
            {
                return;
            }

            x = Math.Max(0, Math.Min(bitmap.Width - 1, x));
            y = Math.Max(0, Math.Min(bitmap.Height - 1, y));

            Color sample = bitmap.GetPixel(x, y);
            if (sample.A == 0)
            {
                return;
            }

            Color opaqueSample = Color.FromArgb(sample.R, sample.G, sample.B);
            int colorKey = opaqueSample.ToArgb();

            int count;
            colors.TryGetValue(colorKey, out count);
            colors[colorKey] = count + 1;
            pixelCount++;
        }

        /// <summary>
        /// Counts non-transparent pixels and those that would survive background removal. At least
        /// max(2, visible/20) foreground pixels, roughly 5%, are required; for example, 400 visible
        /// pixels need 20. An image with no visible pixels fails.
        /// </summary>
        private bool HasEnoughRopeForegroundAfterBackgroundRemoval(Bitmap bitmap, Color background)
        {
            int visiblePixelCount = 0;
            int foregroundPixelCount = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    if (pixel.A == 0)
                    {
                        continue;
                    }

                    visiblePixelCount++;
                    if (!IsRopeBackgroundPixel(pixel, background))
                    {
                        foregroundPixelCount++;
                    }
                }
            }

            if (visiblePixelCount <= 0)
            {
                return false;
            }

            int minimumForegroundPixels = Math.Max(2, visiblePixelCount / 20);
            return foregroundPixelCount >= minimumForegroundPixels;
        }

        /// <summary>
        /// Fully transparent pixels always count as background. Pixels with every channel at or
        /// below RopeForegroundBlackGuard always count as rope. Others are background when their
        /// squared RGB distance is within the tolerance squared, using 96 for chroma-key
        /// backgrounds. For example, against (0,255,0) the pixel (40,200,50) gives
        /// 1600+3025+2500=7125 ≤ 9216, so it is background unless caught by the black guard. Pixel
        /// alpha plays no part in the distance.
        /// </summary>
        private bool IsRopeBackgroundPixel(Color pixel, Color background)
        {
            if (pixel.A == 0)
            {
                return true;
            }

            if (pixel.R <= RopeForegroundBlackGuard
                && pixel.G <= RopeForegroundBlackGuard
                && pixel.B <= RopeForegroundBlackGuard)
            {
                return false;
            }

            int diffR = pixel.R - background.R;
            int diffG = pixel.G - background.G;
            int diffB = pixel.B - background.B;
            int distanceSquared = diffR * diffR + diffG * diffG + diffB * diffB;
            int tolerance = IsLikelyRopeChromaKeyColor(background)
                ? 96
                : RopeBackgroundTolerance;
            return distanceSquared <= tolerance * tolerance;
        }

        /// <summary>
        /// Accepts as a keyable background a fully transparent colour, a chroma-key colour, or a
        /// near-white colour with every channel at 245 or above. Anything else, such as mid grey,
        /// is rejected.
        /// </summary>
        private bool IsLikelyRopeBackgroundKeyColor(Color color)
        {
            if (color.A == 0)
            {
                return true;
            }

            if (IsLikelyRopeChromaKeyColor(color))
            {
                return true;
            }

            if (color.R >= 245 && color.G >= 245 && color.B >= 245)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The brightest channel must be at least 180 and exceed the dimmest by at least 110. The
        /// colour must then be green-dominant with R and B ≤120, blue-dominant with R and G ≤140,
        /// or magenta with R and B ≥180 and G ≤120. For example, (255,0,255) passes as magenta,
        /// while (200,150,90) has a spread of exactly 110 but fits no hue test.
        /// </summary>
        private bool IsLikelyRopeChromaKeyColor(Color color)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            if (max < 180 || (max - min) < 110)
            {
                return false;
            }

            bool greenScreen = color.G == max && color.R <= 120 && color.B <= 120;
            bool blueScreen = color.B == max && color.R <= 140 && color.G <= 140;
            bool magentaScreen = color.R >= 180 && color.B >= 180 && color.G <= 120;
            return greenScreen || blueScreen || magentaScreen;
        }

        /// <summary>
        /// Keys starting with "cursor_" lose the prefix, so "cursor_hand" looks up "hand"; any
        /// other key maps to "normal". A missing or null map entry falls back to _gifNormal, and
        /// then to _gif1.
        /// </summary>
        private Image GetCursorGif()
        {
            string cursorKey = GetCursorGifKey();
            if (cursorKey.StartsWith("cursor_", StringComparison.Ordinal))
            {
                cursorKey = cursorKey.Substring("cursor_".Length);
            }
            else
            {
                cursorKey = "normal";
            }

            if (_cursorGifMap.ContainsKey(cursorKey) && _cursorGifMap[cursorKey] != null)
            {
                return _cursorGifMap[cursorKey];
            }

            return _gifNormal != null ? _gifNormal : _gif1;
        }

        /// <summary>
        /// Returns the snapshot from CaptureCursorSnapshot when one is valid, so every shape test
        /// in a frame reads the same cursor handle. Otherwise it queries the live cursor.
        /// </summary>
        private CURSORINFO GetCurrentCursorInfo()
        {
            if (_cursorSnapshotValid)
            {
                return _cursorSnapshot;
            }

            CURSORINFO ci = new CURSORINFO();
            ci.cbSize = Marshal.SizeOf(ci);
            GetCursorInfo(out ci);
            return ci;
        }

        /// <summary>
        /// Records the cursor state and point used by the shape and window tests. Clearing
        /// _frameCursorGifKey makes the cursor GIF key be worked out again for this new snapshot.
        /// </summary>
        private void CaptureCursorSnapshot(Point cursorPoint)
        {
            _cursorSnapshot.cbSize = Marshal.SizeOf(typeof(CURSORINFO));
            GetCursorInfo(out _cursorSnapshot);
            _cursorSnapshotValid = true;
            _cursorSnapshotPoint = cursorPoint;
            _frameCursorGifKey = null;
        }

        /// <summary>
        /// Uses the snapshot point when valid, otherwise the live cursor position. The class name
        /// is cached per window handle, so repeated calls over the same window skip GetClassName.
        /// An empty name is never served from the cache. No window under the point, or any
        /// exception, gives "".
        /// </summary>
        private string GetWindowClassNameUnderCursor()
        {
            try
            {
                Point pt = _cursorSnapshotValid ? _cursorSnapshotPoint : new Point();
                if (!_cursorSnapshotValid)
                {
                    GetCursorPos(ref pt);
                }
                IntPtr hwnd = WindowFromPoint(pt);

                if (hwnd == IntPtr.Zero)
                {
                    return "";
                }

                if (hwnd == _cachedWindowClassHandle && !string.IsNullOrEmpty(_cachedWindowClassName))
                {
                    return _cachedWindowClassName;
                }

                // Longer class names are truncated.
                StringBuilder cls = new StringBuilder(256);
                GetClassName(hwnd, cls, cls.Capacity);
                _cachedWindowClassHandle = hwnd;
                _cachedWindowClassName = cls.ToString();
                return _cachedWindowClassName;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Each of these shape tests compares the current handle with the shared WinForms cursor
        /// handle, so it is true only when the showing cursor is that exact handle.
        /// </summary>
        private bool IsDefaultCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.Default.Handle;
        }

        private bool IsHelpCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.Help.Handle;
        }

        private bool IsCrossCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.Cross.Handle;
        }

        private bool IsWaitCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.WaitCursor.Handle;
        }

        private bool IsAppStartingCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.AppStarting.Handle;
        }

        private bool IsSizeNSCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.SizeNS.Handle;
        }

        private bool IsSizeWECursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.SizeWE.Handle;
        }

        private bool IsSizeNWSECursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.SizeNWSE.Handle;
        }

        private bool IsSizeNESWCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.SizeNESW.Handle;
        }

        private bool IsNoCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.No.Handle;
        }

        private bool IsIBeamCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.IBeam.Handle;
        }

        private bool IsHandCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return AppCursors.IsHandCursorHandle(ci.hCursor);
        }

        /// <summary>
        /// This also matches the vertical and horizontal resize handles, overlapping IsSizeNSCursor
        /// and IsSizeWECursor.
        /// </summary>
        private bool IsDragCursor()
        {
            CURSORINFO ci = GetCurrentCursorInfo();
            return ci.hCursor == Cursors.SizeAll.Handle
                || ci.hCursor == Cursors.SizeNS.Handle
                || ci.hCursor == Cursors.SizeWE.Handle;
        }

        /// <summary>
        /// The hand cursor wins outright, and every listed standard shape rules out hand-like.
        /// Anything else counts as hand-like only when the window class under the cursor contains
        /// one of the listed substrings, compared case-sensitively, and the cursor is not the
        /// default arrow. A custom pointer over such a window therefore reads as hand-like.
        /// </summary>
        private bool IsHandLikeCursor()
        {
            if (IsHandCursor())
            {
                return true;
            }

            if (IsIBeamCursor())
            {
                return false;
            }

            if (IsWaitCursor())
            {
                return false;
            }

            if (IsAppStartingCursor())
            {
                return false;
            }

            if (IsNoCursor())
            {
                return false;
            }

            if (IsCrossCursor())
            {
                return false;
            }

            if (IsSizeNSCursor())
            {
                return false;
            }

            if (IsSizeWECursor())
            {
                return false;
            }

            if (IsSizeNWSECursor())
            {
                return false;
            }

            if (IsSizeNESWCursor())
            {
                return false;
            }

            if (IsDragCursor())
            {
                return false;
            }

            string clsName = GetWindowClassNameUnderCursor();
            bool isHyperlink = clsName.Contains("Chrome")
                || clsName.Contains("Mozilla")
                || clsName.Contains("Edge")
                || clsName.Contains("Internet Explorer")
                || clsName.Contains("ApplicationFrame")
                || clsName.Contains("WindowsForms")
                || clsName.Contains("HwndWrapper");

            if (isHyperlink && !IsDefaultCursor())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detects the rising edge of the middle mouse button. The button state is tracked even
        /// while hit input is disabled, so enabling it with the button already held does not fire.
        /// </summary>
        private void CheckMouseHitInput()
        {
            if (!hitInputEnabled)
            {
                _wasMouseDown = (MouseButtons & MouseButtons.Middle) == MouseButtons.Middle;
                return;
            }

            bool isMouseDown = (MouseButtons & MouseButtons.Middle) == MouseButtons.Middle;

            if (isMouseDown && !_wasMouseDown)
            {
                // Two calls apply two independently random kicks. The displacement and velocity
                // changes add together, and the hit animation is restarted twice.
                TriggerHitEffect();
                TriggerHitEffect();
            }

            _wasMouseDown = isMouseDown;
        }

        /// <summary>
        /// When a hit GIF exists, it switches to it and clears dizziness, movement history,
        /// bottom-range time and the GIF state. It then kicks the pendant's rope node if the rope
        /// arrays exist and the index lies in 1..length-1; node 0 is never kicked.
        /// </summary>
        private void TriggerHitEffect()
        {
            if (_gifHit != null)
            {
                _isHitPlaying = true;
                isDizzy = false;
                dizzyTimer = 0;
                moveDistances.Clear();
                SetGifState(0);
                timeInBottomRange = 0f;
                SetActiveGif("hit");
            }

            if (ropeX == null || ropeY == null || ropeOldX == null || ropeOldY == null || ropeVX == null || ropeVY == null)
            {
                return;
            }

            int hitNode = GetPendantPointIndex();
            if (hitNode <= 0 || hitNode >= ropeX.Length)
            {
                return;
            }

            int horizontalDirection = 1;
            // Random.Next excludes its upper bound, so the displacement is 15–29, the impulse
            // 120–219 and the lift -300–159.
            float displacement = _hitRandom.Next(15, 30);
            float impulse = _hitRandom.Next(120, 220);
            float lift = _hitRandom.Next(-300, 160);

            // The new velocity is (position - old position) / step. Moving x by d and old x back
            // by impulse·step raises vx by d/step + impulse; for example, an impulse of 150 adds
            // 150 plus d/step. Shifting old y changes vy by exactly lift.
            ropeX[hitNode] += horizontalDirection * displacement;
            ropeOldX[hitNode] -= horizontalDirection * impulse * FixedPhysicsStep;
            ropeOldY[hitNode] -= lift * FixedPhysicsStep;
            ropeVX[hitNode] = (ropeX[hitNode] - ropeOldX[hitNode]) / FixedPhysicsStep;
            ropeVY[hitNode] = (ropeY[hitNode] - ropeOldY[hitNode]) / FixedPhysicsStep;
            // The ball state is copied from the kicked node so the pendant and the rope agree
            // right away.
            ballX = ropeX[hitNode];
            ballY = ropeY[hitNode];
            velX = ropeVX[hitNode];
            velY = ropeVY[hitNode];
        }

        /// <summary>
        /// Does nothing for an unknown key, a null config or image, or zero frames. Otherwise it
        /// rewinds the frame counters and selects frame 0 on the image itself.
        /// </summary>
        private void ResetGifToFirstFrame(string key)
        {
            if (!_gifConfigs.ContainsKey(key))
            {
                return;
            }

            GifConfig config = _gifConfigs[key];
            if (config == null || config.GifImage == null || config.FrameCount <= 0)
            {
                return;
            }

            config.CurrentFrame = 0;
            config.FrameElapsedMs = 0;
            SelectGifFrameSafe(config.GifImage, 0);
        }

        /// <summary>
        /// The size is saved to settings only outside preview mode, so previews never overwrite it.
        /// The overlay canvas is then resized and scaled frames are preloaded for the new size.
        /// </summary>
        private void trackBarSize_ValueChanged(object sender, EventArgs e)
        {
            _imageSize = trackBarSize.Value;
            imagesizenub.Text = _imageSize.ToString();
            if (!previewMode)
            {
                Properties.Settings.Default.ImageSize = _imageSize;
                Properties.Settings.Default.Save();
            }

            EnsureOverlayCanvasSize();
            PreloadScaledGifFrames();
        }

        /// <summary>
        /// With a texture, the trackbar sets the segment count, the length follows from the texture
        /// height, and the rope nodes are resized; nothing is saved in this branch. Without a
        /// texture, the value is the length itself and is saved outside preview mode. Both branches
        /// derive segmentLength, for example 120 / 10 segments = 12.
        /// </summary>
        private void trackBarRope_ValueChanged(object sender, EventArgs e)
        {
            if (ropeSegmentImage != null)
            {
                ropeSegmentCount = Math.Max(0, trackBarRope.Value);
                ApplyRopeTextureLength();
                UpdateRopeLengthLabel();
                segmentLength = REST_LEN / GetPendulumSegmentCount();
                EnsureRopeNodesMatchSegmentCount();
                EnsureOverlayCanvasSize();
                return;
            }

            REST_LEN = trackBarRope.Value;
            UpdateRopeLengthLabel();
            if (!previewMode)
            {
                Properties.Settings.Default.RopeLength = (int)REST_LEN;
                Properties.Settings.Default.Save();
            }

            segmentLength = REST_LEN / GetPendulumSegmentCount();
        }

        /// <summary>
        /// Clears the Escape press counter when the timer elapses.
        /// </summary>
        private void _escResetTimer_Tick(object sender, EventArgs e)
        {
            _escCount = 0;
        }

        /// <summary>
        /// The first registration for a key wins and later calls are ignored. Frames come from a
        /// registered APNG if there is one, otherwise from the GIF time dimension along with its
        /// delays, otherwise a single frame. A failure while counting frames also gives one frame.
        /// Looping defers to GetConfiguredGifLoop, with the loop argument as its default.
        /// </summary>
        private void InitGifConfig(string key, Image gifImg, bool loop)
        {
            if (gifImg == null)
            {
                return;
            }

            if (_gifConfigs.ContainsKey(key))
            {
                return;
            }

            int frameCount = 1;
            List<int> frameDelaysMs = null;
            ApngAnimation apngAnimation = GetApngAnimation(gifImg);
            try
            {
                if (apngAnimation != null && apngAnimation.Frames.Count > 0)
                {
                    frameCount = apngAnimation.Frames.Count;
                }
                else if (gifImg.RawFormat.Equals(ImageFormat.Gif))
                {
                    frameCount = gifImg.GetFrameCount(FrameDimension.Time);
                    frameDelaysMs = ReadGifFrameDelaysMs(gifImg, frameCount);
                    if (frameCount <= 0)
                    {
                        frameCount = 1;
                    }
                }
            }
            catch
            {
                frameCount = 1;
            }

            _gifConfigs[key] = new GifConfig
            {
                CurrentFrame = 0,
                FrameElapsedMs = 0,
                FrameCount = frameCount,
                FrameDelaysMs = frameDelaysMs,
                Loop = GetConfiguredGifLoop(key, loop),
                GifImage = gifImg,
                ApngAnimation = apngAnimation,
                ScaledFrames = new Dictionary<int, Bitmap>()
            };
        }

        /// <summary>
        /// Reads the delay property as 4-byte integers in units of 10 ms. A zero or negative value
        /// uses GIF_FRAME_DELAY, and any other is scaled to milliseconds with a 10 ms floor; for
        /// example, raw 5 gives 50 ms. When there are fewer values than frames, the last delay is
        /// repeated, so [50,80] for four frames becomes [50,80,80,80]. A missing property throws
        /// inside the try and gives null.
        /// </summary>
        private List<int> ReadGifFrameDelaysMs(Image gifImg, int frameCount)
        {
            if (gifImg == null || frameCount <= 0)
            {
                return null;
            }

            try
            {
                PropertyItem delayProperty = gifImg.GetPropertyItem(0x5100);
                if (delayProperty == null || delayProperty.Value == null || delayProperty.Value.Length < 4)
                {
                    return null;
                }

                List<int> delays = new List<int>();
                int delayCount = Math.Min(frameCount, delayProperty.Value.Length / 4);
                for (int i = 0; i < delayCount; i++)
                {
                    int rawTenMsDelay = BitConverter.ToInt32(delayProperty.Value, i * 4);
                    if (rawTenMsDelay <= 0)
                    {
                        delays.Add(GIF_FRAME_DELAY);
                    }
                    else
                    {
                        delays.Add(Math.Max(10, rawTenMsDelay * 10));
                    }
                }

                while (delays.Count < frameCount)
                {
                    delays.Add(delays.Count > 0 ? delays[delays.Count - 1] : GIF_FRAME_DELAY);
                }

                return delays.Count > 0 ? delays : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up the image instance in _apngAnimationsByImage; a null image or an unregistered
        /// one returns null.
        /// </summary>
        private ApngAnimation GetApngAnimation(Image image)
        {
            ApngAnimation animation;
            if (image != null && _apngAnimationsByImage.TryGetValue(image, out animation))
            {
                return animation;
            }

            return null;
        }

        private bool IsApngConfig(GifConfig config)
        {
            return config != null
                && config.ApngAnimation != null
                && config.ApngAnimation.Frames.Count > 0;
        }

        /// <summary>
        /// For APNG configs, the index is clamped into the frame list, so index 7 of 5 frames
        /// returns frame 4. A null frame bitmap, or a non-APNG config, returns fallback.
        /// </summary>
        private Image GetAnimationFrameSource(GifConfig config, Image fallback, int frameIndex)
        {
            if (IsApngConfig(config))
            {
                int apngFrameIndex = Math.Max(0, Math.Min(frameIndex, config.ApngAnimation.Frames.Count - 1));
                ApngAnimationFrame apngFrame = config.ApngAnimation.Frames[apngFrameIndex];
                if (apngFrame != null && apngFrame.Bitmap != null)
                {
                    return apngFrame.Bitmap;
                }
            }

            return fallback;
        }
    }
}
