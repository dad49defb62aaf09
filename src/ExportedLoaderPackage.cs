/*
 * Packs preview settings and the files they name into a ZIP archive appended to an executable, and
 * later recovers them from the running executable. On export the settings are cloned, each
 * referenced file becomes an entry, its path in the clone is rewritten to the entry name, and the
 * clone is saved as XML inside the archive. The file then ends with the archive bytes, their
 * 8-byte length and an 8-byte marker. On load the footer locates the archive, which is extracted
 * to a per-package folder, and entry names are turned back into absolute paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    internal static class ExportedLoaderPackage
    {
        private const string OptionsEntryName = "preview.xml";
        private const string CursorPackEntryName = "cursor/EmbeddedCursorPack.zip";
        private const string ApplicationIconEntryName = "runtime/GeneratedAppIcon.ico";
        /// <summary>
        /// Eight ASCII bytes that end each appended package; the reader checks them before using
        /// the length stored in front of them.
        /// </summary>
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("SCPMPKG1");

        /// <summary>
        /// Writes, at the end of the file, the archive bytes, then their length as an Int64 in the
        /// machine's byte order, then Magic. Another call appends a second package, and the reader
        /// only sees the last one because it works back from the end.
        /// </summary>
        public static void AppendToExecutable(string executablePath, Form1PreviewOptions options)
        {
            if (string.IsNullOrWhiteSpace(executablePath))
            {
                throw new ArgumentException("Output path is empty.", "executablePath");
            }

            byte[] packageBytes = CreatePackage(options);
            using (FileStream output = new FileStream(
                executablePath,
                FileMode.Append,
                FileAccess.Write,
                FileShare.None))
            {
                output.Write(packageBytes, 0, packageBytes.Length);
                // The length sits after the archive so the reader can count back from the end:
                // archive start = file length - 16 - archive length.
                byte[] lengthBytes = BitConverter.GetBytes((long)packageBytes.Length);
                output.Write(lengthBytes, 0, lengthBytes.Length);
                output.Write(Magic, 0, Magic.Length);
            }
        }

        /// <summary>
        /// Returns true with options filled only when the running executable carries a package that
        /// contains preview.xml; any exception during reading, extraction or parsing yields false
        /// with options null.
        /// </summary>
        public static bool TryLoadFromCurrentExecutable(out Form1PreviewOptions options)
        {
            options = null;

            try
            {
                string executablePath = Application.ExecutablePath;
                if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
                {
                    return false;
                }

                byte[] packageBytes;
                if (!TryReadAppendedPackage(executablePath, out packageBytes))
                {
                    return false;
                }

                // The folder name depends on the package hash, so reruns of the same executable
                // reuse one folder while a changed package gets a new one.
                string extractFolder = GetExtractFolder(executablePath, packageBytes);
                ExtractPackage(packageBytes, extractFolder);

                string optionsPath = Path.Combine(extractFolder, OptionsEntryName);
                if (!File.Exists(optionsPath))
                {
                    return false;
                }

                options = Form1PreviewOptions.Load(optionsPath);
                // Options saved in the package hold archive-relative entry names; this turns them
                // into paths inside extractFolder before the caller sees them.
                ResolveRuntimePaths(options, extractFolder);
                return true;
            }
            catch
            {
                options = null;
                return false;
            }
        }

        /// <summary>
        /// Copies the export settings field by field, with a fresh copy of the selected-file map
        /// (empty if null), the application icon path set empty, UseSystemFonts forced true, and
        /// the preview window location left at false, 0, 0.
        /// </summary>
        internal static Form1PreviewOptions CreateRuntimeOptions(ExportOptions exportOptions)
        {
            return new Form1PreviewOptions()
            {
                SelectedFiles = CopySelectedFiles(exportOptions.SelectedFiles),
                WindowTitle = exportOptions.WindowTitle,
                Description = exportOptions.Description,
                LinkBiliText = exportOptions.LinkBiliText,
                LinkBiliUrl = exportOptions.LinkBiliUrl,
                LinkXText = exportOptions.LinkXText,
                LinkXUrl = exportOptions.LinkXUrl,
                LinkDownloadText = exportOptions.LinkDownloadText,
                LinkDownloadUrl = exportOptions.LinkDownloadUrl,
                CursorPackArchivePath = exportOptions.CursorPackArchivePath,
                ApplicationIconPath = "",
                UseSystemFonts = true,
                ImageSize = exportOptions.ImageSize,
                RopeLength = exportOptions.RopeLength,
                RopeSegments = exportOptions.RopeSegments,
                RopeColorHex = exportOptions.RopeColorHex,
                RopeAnchorOffsetX = exportOptions.RopeAnchorOffsetX,
                RopeAnchorOffsetY = exportOptions.RopeAnchorOffsetY,
                CursorAnchorRatioX = exportOptions.CursorAnchorRatioX,
                CursorAnchorRatioY = exportOptions.CursorAnchorRatioY,
                UseCursorAnchorRatio = exportOptions.UseCursorAnchorRatio,
                CursorAnchorSettingsXml = exportOptions.CursorAnchorSettingsXml,
                PendantAnchorOffsetX = exportOptions.PendantAnchorOffsetX,
                PendantAnchorOffsetY = exportOptions.PendantAnchorOffsetY,
                PendantAnchorRatioX = exportOptions.PendantAnchorRatioX,
                PendantAnchorRatioY = exportOptions.PendantAnchorRatioY,
                UsePendantAnchorRatio = exportOptions.UsePendantAnchorRatio,
                AnimationLoopEnabled = exportOptions.AnimationLoopEnabled,
                AnimationLoopSettingsXml = exportOptions.AnimationLoopSettingsXml,
                Gravity = exportOptions.Gravity,
                SpringK = exportOptions.SpringK,
                SpringDamp = exportOptions.SpringDamp,
                MassBall = exportOptions.MassBall
            };
        }

        /// <summary>
        /// Works on a clone because the Pack methods rewrite file paths to entry names; the
        /// caller's options keep their original paths.
        /// </summary>
        private static byte[] CreatePackage(Form1PreviewOptions options)
        {
            Form1PreviewOptions packageOptions = CloneOptionsForPackage(options);
            using (MemoryStream memory = new MemoryStream())
            {
                // leaveOpen is true so the memory stream stays usable after the archive is
                // disposed, which is when the archive's central directory is written; ToArray
                // therefore runs after this block.
                using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    // Options are packed last so the saved XML already holds the entry names
                    // written by the three steps before.
                    PackSelectedFiles(archive, packageOptions);
                    PackCursorPack(archive, packageOptions);
                    PackApplicationIcon(archive, packageOptions);
                    PackOptions(archive, packageOptions);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Serializes the options to a uniquely named temporary XML file through Save, copies it
        /// into the preview.xml entry, then tries to delete the temporary file and ignores any
        /// failure.
        /// </summary>
        private static void PackOptions(ZipArchive archive, Form1PreviewOptions options)
        {
            ZipArchiveEntry optionsEntry = archive.CreateEntry(OptionsEntryName, CompressionLevel.Optimal);
            using (Stream output = optionsEntry.Open())
            {
                // Save creates the SimpleMousePendantLoader folder under the temp path if needed;
                // the GUID in N format gives each export its own file name.
                string tempPath = Path.Combine(
                    Path.GetTempPath(),
                    "SimpleMousePendantLoader",
                    Guid.NewGuid().ToString("N") + ".xml");
                options.Save(tempPath);

                using (FileStream input = new FileStream(
                    tempPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read))
                {
                    input.CopyTo(output);
                }

                try
                {
                    File.Delete(tempPath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stores each existing selected file as an entry and replaces the map with one from key to
        /// entry name; keys whose path is blank or absent on disk keep that path (null becomes
        /// empty) and are not packed.
        /// </summary>
        private static void PackSelectedFiles(ZipArchive archive, Form1PreviewOptions options)
        {
            if (options.SelectedFiles == null)
            {
                return;
            }

            Dictionary<string, string> packedPaths = new Dictionary<string, string>();
            int index = 0;
            foreach (KeyValuePair<string, string> pair in options.SelectedFiles)
            {
                string sourcePath = pair.Value;
                if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
                {
                    packedPaths[pair.Key] = sourcePath ?? "";
                    continue;
                }

                string extension = Path.GetExtension(sourcePath);
                // index counts only packed files and prefixes each name, so keys that sanitize to
                // the same text still get distinct entries; key Idle Cursor with source
                // C:\img\a.png as the first packed file becomes assets/000_Idle_Cursor.png.
                string entryName = "assets/" + index.ToString("000") + "_" + SanitizeEntryName(pair.Key) + extension;
                archive.CreateEntryFromFile(sourcePath, entryName, CompressionLevel.Optimal);
                packedPaths[pair.Key] = entryName;
                index++;
            }

            options.SelectedFiles = packedPaths;
        }

        /// <summary>
        /// Copies the cursor pack archive into a fixed entry and points the option at it; a blank
        /// or missing path leaves the option unchanged.
        /// </summary>
        private static void PackCursorPack(ZipArchive archive, Form1PreviewOptions options)
        {
            if (options == null ||
                string.IsNullOrWhiteSpace(options.CursorPackArchivePath) ||
                !File.Exists(options.CursorPackArchivePath))
            {
                return;
            }

            archive.CreateEntryFromFile(
                options.CursorPackArchivePath,
                CursorPackEntryName,
                CompressionLevel.Optimal);
            options.CursorPackArchivePath = CursorPackEntryName;
        }

        /// <summary>
        /// Same as PackCursorPack for the application icon. CreateRuntimeOptions sets this path
        /// empty, so nothing is stored here unless the path is set afterwards.
        /// </summary>
        private static void PackApplicationIcon(ZipArchive archive, Form1PreviewOptions options)
        {
            if (options == null ||
                string.IsNullOrWhiteSpace(options.ApplicationIconPath) ||
                !File.Exists(options.ApplicationIconPath))
            {
                return;
            }

            archive.CreateEntryFromFile(
                options.ApplicationIconPath,
                ApplicationIconEntryName,
                CompressionLevel.Optimal);
            options.ApplicationIconPath = ApplicationIconEntryName;
        }

        /// <summary>
        /// Reads the 16-byte footer, checks its last eight bytes against Magic and reads the
        /// package just before it. False when the file is shorter than the footer, the marker
        /// differs, the length is not positive, exceeds int.MaxValue or reaches before the file
        /// start, or one Read returns too few bytes. Example: a 51,016-byte file with length 1,000
        /// gives offset 51,016 - 16 - 1,000 = 50,000.
        /// </summary>
        private static bool TryReadAppendedPackage(string executablePath, out byte[] packageBytes)
        {
            packageBytes = null;
            const int lengthSize = 8;
            const int footerSize = 8 + 8;

            using (FileStream stream = new FileStream(
                executablePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite))
            {
                if (stream.Length < footerSize)
                {
                    return false;
                }

                stream.Seek(-footerSize, SeekOrigin.End);
                byte[] footer = new byte[footerSize];
                if (stream.Read(footer, 0, footer.Length) != footer.Length)
                {
                    return false;
                }

                for (int i = 0; i < Magic.Length; i++)
                {
                    if (footer[lengthSize + i] != Magic[i])
                    {
                        return false;
                    }
                }

                long packageLength = BitConverter.ToInt64(footer, 0);
                long packageOffset = stream.Length - footerSize - packageLength;
                if (packageLength <= 0 || packageOffset < 0 || packageLength > int.MaxValue)
                {
                    return false;
                }

                packageBytes = new byte[(int)packageLength];
                stream.Seek(packageOffset, SeekOrigin.Begin);
                return stream.Read(packageBytes, 0, packageBytes.Length) == packageBytes.Length;
            }
        }

        /// <summary>
        /// Unpacks every file entry into extractFolder, overwriting existing files; entries with an
        /// empty Name, which are directory entries, are skipped, as are entries whose full
        /// destination does not start with the extract folder plus a separator.
        /// </summary>
        private static void ExtractPackage(byte[] packageBytes, string extractFolder)
        {
            Directory.CreateDirectory(extractFolder);
            using (MemoryStream memory = new MemoryStream(packageBytes))
            using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;
                    }

                    string destination = Path.GetFullPath(Path.Combine(extractFolder, entry.FullName));
                    // The trailing separator keeps a sibling folder such as Pkg2 from passing the
                    // prefix test for Pkg; case is ignored in the comparison.
                    string root = EnsureTrailingSeparator(Path.GetFullPath(extractFolder));
                    if (!destination.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                }
            }
        }

        /// <summary>
        /// Rewrites every selected-file value and the cursor pack and icon paths through
        /// ResolvePackagePath; keys are copied to a list first because setting values while
        /// enumerating Keys would invalidate the enumeration.
        /// </summary>
        private static void ResolveRuntimePaths(Form1PreviewOptions options, string extractFolder)
        {
            if (options == null)
            {
                return;
            }

            if (options.SelectedFiles != null)
            {
                List<string> keys = new List<string>(options.SelectedFiles.Keys);
                foreach (string key in keys)
                {
                    options.SelectedFiles[key] = ResolvePackagePath(options.SelectedFiles[key], extractFolder);
                }
            }

            options.CursorPackArchivePath = ResolvePackagePath(options.CursorPackArchivePath, extractFolder);
            options.ApplicationIconPath = ResolvePackagePath(options.ApplicationIconPath, extractFolder);
        }

        /// <summary>
        /// Blank paths become empty (null included) and rooted paths come back unchanged, which
        /// covers selected files that kept their original absolute path; relative entry names are
        /// joined to the folder with '/' turned into the platform separator, so assets/000_Idle.png
        /// lands in the folder's assets subfolder.
        /// </summary>
        private static string ResolvePackagePath(string path, string extractFolder)
        {
            if (string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path))
            {
                return path ?? "";
            }

            return Path.Combine(extractFolder, path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Returns LocalApplicationData (or the temp path if that is blank)
        /// \SimpleMousePendantLoader\ExportedPackages\&lt;exe name&gt;_&lt;hash&gt;, where hash is
        /// the first 16 hex digits, lowercased, of the SHA-256 of the package bytes; Demo.exe gives
        /// Demo_ followed by those 16 digits.
        /// </summary>
        private static string GetExtractFolder(string executablePath, byte[] packageBytes)
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(localAppData))
            {
                localAppData = Path.GetTempPath();
            }

            string hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(packageBytes))
                    .Replace("-", "")
                    .Substring(0, 16)
                    .ToLowerInvariant();
            }

            string name = Path.GetFileNameWithoutExtension(executablePath);
            return Path.Combine(
                localAppData,
                "SimpleMousePendantLoader",
                "ExportedPackages",
                name + "_" + hash);
        }

        /// <summary>
        /// Keeps letters, digits, '_' and '-' and replaces every other character with '_', so the
        /// length is unchanged: a.b c becomes a_b_c. Null or whitespace-only text becomes file.
        /// </summary>
        private static string SanitizeEntryName(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "file";
            }

            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-')
                {
                    builder.Append(ch);
                }
                else
                {
                    builder.Append('_');
                }
            }

            return builder.ToString();
        }

        private static string EnsureTrailingSeparator(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return path;
            }

            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Always returns a new dictionary, empty for null input, so later changes to the copy
        /// leave the source map alone.
        /// </summary>
        private static Dictionary<string, string> CopySelectedFiles(Dictionary<string, string> source)
        {
            return source == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(source);
        }

        /// <summary>
        /// Copies each property, including the preview window location that CreateRuntimeOptions
        /// leaves out; SelectedFiles gets its own copy while the rest are strings or value types.
        /// </summary>
        private static Form1PreviewOptions CloneOptionsForPackage(Form1PreviewOptions source)
        {
            return new Form1PreviewOptions()
            {
                SelectedFiles = CopySelectedFiles(source.SelectedFiles),
                WindowTitle = source.WindowTitle,
                Description = source.Description,
                LinkBiliText = source.LinkBiliText,
                LinkBiliUrl = source.LinkBiliUrl,
                LinkXText = source.LinkXText,
                LinkXUrl = source.LinkXUrl,
                LinkDownloadText = source.LinkDownloadText,
                LinkDownloadUrl = source.LinkDownloadUrl,
                CursorPackArchivePath = source.CursorPackArchivePath,
                ApplicationIconPath = source.ApplicationIconPath,
                UseSystemFonts = source.UseSystemFonts,
                ImageSize = source.ImageSize,
                RopeLength = source.RopeLength,
                RopeSegments = source.RopeSegments,
                RopeColorHex = source.RopeColorHex,
                RopeAnchorOffsetX = source.RopeAnchorOffsetX,
                RopeAnchorOffsetY = source.RopeAnchorOffsetY,
                CursorAnchorRatioX = source.CursorAnchorRatioX,
                CursorAnchorRatioY = source.CursorAnchorRatioY,
                UseCursorAnchorRatio = source.UseCursorAnchorRatio,
                CursorAnchorSettingsXml = source.CursorAnchorSettingsXml,
                PendantAnchorOffsetX = source.PendantAnchorOffsetX,
                PendantAnchorOffsetY = source.PendantAnchorOffsetY,
                PendantAnchorRatioX = source.PendantAnchorRatioX,
                PendantAnchorRatioY = source.PendantAnchorRatioY,
                UsePendantAnchorRatio = source.UsePendantAnchorRatio,
                AnimationLoopEnabled = source.AnimationLoopEnabled,
                AnimationLoopSettingsXml = source.AnimationLoopSettingsXml,
                Gravity = source.Gravity,
                SpringK = source.SpringK,
                SpringDamp = source.SpringDamp,
                MassBall = source.MassBall,
                HasPreviewWindowLocation = source.HasPreviewWindowLocation,
                PreviewWindowLeft = source.PreviewWindowLeft,
                PreviewWindowTop = source.PreviewWindowTop
            };
        }
    }
}
