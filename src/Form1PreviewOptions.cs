/*
 * Holds a flat set of settings plus a key-to-path map and round-trips them through an XML file.
 * Save writes a PreviewOptions root with a SelectedFiles list of keyed File elements and one text
 * element per property, numbers in the invariant culture; Load reads that layout back. A missing
 * or malformed value never makes Load fail: each property reader falls back to a default given at
 * its call, while a missing file or malformed XML still throws from XmlDocument.Load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SimpleMousePendantLoader
{
    internal sealed class Form1PreviewOptions
    {
        /// <summary>
        /// Key to file path; in options saved inside a package the values are archive entry names
        /// such as assets/000_x.png, or the original path for files that were not packed.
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
        public string ApplicationIconPath { get; set; }
        public bool UseSystemFonts { get; set; }
        public int ImageSize { get; set; }
        public int RopeLength { get; set; }
        public int RopeSegments { get; set; }
        public string RopeColorHex { get; set; }
        public int RopeAnchorOffsetX { get; set; }
        public int RopeAnchorOffsetY { get; set; }
        public float CursorAnchorRatioX { get; set; }
        public float CursorAnchorRatioY { get; set; }
        public bool UseCursorAnchorRatio { get; set; }
        /// <summary>
        /// Kept as one string and written as the element's inner text, so any XML it holds is
        /// escaped in the file rather than nested.
        /// </summary>
        public string CursorAnchorSettingsXml { get; set; }
        public int PendantAnchorOffsetX { get; set; }
        public int PendantAnchorOffsetY { get; set; }
        public float PendantAnchorRatioX { get; set; }
        public float PendantAnchorRatioY { get; set; }
        public bool UsePendantAnchorRatio { get; set; }
        public bool AnimationLoopEnabled { get; set; }
        public string AnimationLoopSettingsXml { get; set; }
        /// <summary>
        /// Written with the invariant culture and read with NumberStyles.Float, so a value like
        /// 19.2 uses a dot whatever the user's locale.
        /// </summary>
        public decimal Gravity { get; set; }
        public decimal SpringK { get; set; }
        public decimal SpringDamp { get; set; }
        public decimal MassBall { get; set; }
        public bool HasPreviewWindowLocation { get; set; }
        public int PreviewWindowLeft { get; set; }
        public int PreviewWindowTop { get; set; }

        /// <summary>
        /// Builds a PreviewOptions document with a SelectedFiles element of File children (Key
        /// attribute, path as text) followed by one element per property in a fixed order, creates
        /// the target folder if the path names one, and writes the file, replacing an existing one.
        /// </summary>
        public void Save(string path)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("PreviewOptions");
            doc.AppendChild(root);

            XmlElement selectedFiles = doc.CreateElement("SelectedFiles");
            root.AppendChild(selectedFiles);
            if (SelectedFiles != null)
            {
                foreach (KeyValuePair<string, string> pair in SelectedFiles)
                {
                    XmlElement file = doc.CreateElement("File");
                    // A whitespace-only key is written here, but Load drops it, so such an entry
                    // does not survive a round trip.
                    file.SetAttribute("Key", pair.Key ?? "");
                    file.InnerText = pair.Value ?? "";
                    selectedFiles.AppendChild(file);
                }
            }

            WriteString(doc, root, "WindowTitle", WindowTitle);
            WriteString(doc, root, "Description", Description);
            WriteString(doc, root, "LinkBiliText", LinkBiliText);
            WriteString(doc, root, "LinkBiliUrl", LinkBiliUrl);
            WriteString(doc, root, "LinkXText", LinkXText);
            WriteString(doc, root, "LinkXUrl", LinkXUrl);
            WriteString(doc, root, "LinkDownloadText", LinkDownloadText);
            WriteString(doc, root, "LinkDownloadUrl", LinkDownloadUrl);
            WriteString(doc, root, "CursorPackArchivePath", CursorPackArchivePath);
            WriteString(doc, root, "ApplicationIconPath", ApplicationIconPath);
            // Booleans are written as lowercase true/false, which ReadBool matches ignoring case.
            WriteString(doc, root, "UseSystemFonts", UseSystemFonts ? "true" : "false");
            // The invariant culture lets a file saved under one locale parse under another.
            WriteString(doc, root, "ImageSize", ImageSize.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "RopeLength", RopeLength.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "RopeSegments", RopeSegments.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "RopeColorHex", RopeColorHex);
            WriteString(doc, root, "RopeAnchorOffsetX", RopeAnchorOffsetX.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "RopeAnchorOffsetY", RopeAnchorOffsetY.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "CursorAnchorRatioX", CursorAnchorRatioX.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "CursorAnchorRatioY", CursorAnchorRatioY.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "UseCursorAnchorRatio", UseCursorAnchorRatio ? "true" : "false");
            WriteString(doc, root, "CursorAnchorSettingsXml", CursorAnchorSettingsXml);
            WriteString(doc, root, "PendantAnchorOffsetX", PendantAnchorOffsetX.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "PendantAnchorOffsetY", PendantAnchorOffsetY.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "PendantAnchorRatioX", PendantAnchorRatioX.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "PendantAnchorRatioY", PendantAnchorRatioY.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "UsePendantAnchorRatio", UsePendantAnchorRatio ? "true" : "false");
            WriteString(doc, root, "AnimationLoopEnabled", AnimationLoopEnabled ? "true" : "false");
            WriteString(doc, root, "AnimationLoopSettingsXml", AnimationLoopSettingsXml);
            WriteString(doc, root, "Gravity", Gravity.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "SpringK", SpringK.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "SpringDamp", SpringDamp.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "MassBall", MassBall.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "HasPreviewWindowLocation", HasPreviewWindowLocation ? "true" : "false");
            WriteString(doc, root, "PreviewWindowLeft", PreviewWindowLeft.ToString(CultureInfo.InvariantCulture));
            WriteString(doc, root, "PreviewWindowTop", PreviewWindowTop.ToString(CultureInfo.InvariantCulture));

            // GetDirectoryName is empty for a bare file name, in which case nothing is created and
            // the file goes to the current directory.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }
            doc.Save(path);
        }

        /// <summary>
        /// Reads the document written by Save into a new instance; each missing or unparsable value
        /// falls back to the default passed at its call, so a missing ImageSize gives 48 and a
        /// RopeLength of abc gives 100.
        /// </summary>
        public static Form1PreviewOptions Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            Form1PreviewOptions options = new Form1PreviewOptions();
            // Created before the root check so SelectedFiles is never null, even on the early
            // return.
            options.SelectedFiles = new Dictionary<string, string>();

            // With no root element only SelectedFiles is set; every other property keeps its type
            // default (0, false, null), not the fallbacks below.
            if (root == null)
            {
                return options;
            }

            // XPath relative to the root element, selecting the File children of SelectedFiles.
            XmlNodeList fileNodes = root.SelectNodes("SelectedFiles/File");
            foreach (XmlNode fileNode in fileNodes)
            {
                XmlElement fileElement = fileNode as XmlElement;
                if (fileElement == null)
                {
                    continue;
                }

                string key = fileElement.GetAttribute("Key");
                // Empty or whitespace keys are dropped, a repeated key keeps its last value, and
                // values are taken as text, never null.
                if (!string.IsNullOrWhiteSpace(key))
                {
                    options.SelectedFiles[key] = fileElement.InnerText ?? "";
                }
            }

            options.WindowTitle = ReadString(root, "WindowTitle", "");
            options.Description = ReadString(root, "Description", "");
            options.LinkBiliText = ReadString(root, "LinkBiliText", "");
            options.LinkBiliUrl = ReadString(root, "LinkBiliUrl", "");
            options.LinkXText = ReadString(root, "LinkXText", "");
            options.LinkXUrl = ReadString(root, "LinkXUrl", "");
            options.LinkDownloadText = ReadString(root, "LinkDownloadText", "");
            options.LinkDownloadUrl = ReadString(root, "LinkDownloadUrl", "");
            options.CursorPackArchivePath = ReadString(root, "CursorPackArchivePath", "");
            options.ApplicationIconPath = ReadString(root, "ApplicationIconPath", "");
            options.UseSystemFonts = ReadBool(root, "UseSystemFonts", false);
            options.ImageSize = ReadInt(root, "ImageSize", 48);
            options.RopeLength = ReadInt(root, "RopeLength", 100);
            options.RopeSegments = ReadInt(root, "RopeSegments", 6);
            options.RopeColorHex = ReadString(root, "RopeColorHex", "464646");
            options.RopeAnchorOffsetX = ReadInt(root, "RopeAnchorOffsetX", 0);
            options.RopeAnchorOffsetY = ReadInt(root, "RopeAnchorOffsetY", 0);
            options.CursorAnchorRatioX = ReadFloat(root, "CursorAnchorRatioX", 0.5f);
            options.CursorAnchorRatioY = ReadFloat(root, "CursorAnchorRatioY", 0.5f);
            options.UseCursorAnchorRatio = ReadBool(root, "UseCursorAnchorRatio", false);
            options.CursorAnchorSettingsXml = ReadString(root, "CursorAnchorSettingsXml", "");
            options.PendantAnchorOffsetX = ReadInt(root, "PendantAnchorOffsetX", 0);
            options.PendantAnchorOffsetY = ReadInt(root, "PendantAnchorOffsetY", 0);
            options.PendantAnchorRatioX = ReadFloat(root, "PendantAnchorRatioX", 0.5f);
            options.PendantAnchorRatioY = ReadFloat(root, "PendantAnchorRatioY", 0.5f);
            // These two flags default to true when the element is missing; a present element with
            // any text other than true still reads as false.
            options.UsePendantAnchorRatio = ReadBool(root, "UsePendantAnchorRatio", true);
            options.AnimationLoopEnabled = ReadBool(root, "AnimationLoopEnabled", true);
            options.AnimationLoopSettingsXml = ReadString(root, "AnimationLoopSettingsXml", "");
            options.Gravity = ReadDecimal(root, "Gravity", 11000m);
            options.SpringK = ReadDecimal(root, "SpringK", 760m);
            options.SpringDamp = ReadDecimal(root, "SpringDamp", 28m);
            options.MassBall = ReadDecimal(root, "MassBall", 19.2m);
            options.HasPreviewWindowLocation = ReadBool(root, "HasPreviewWindowLocation", false);
            options.PreviewWindowLeft = ReadInt(root, "PreviewWindowLeft", 0);
            options.PreviewWindowTop = ReadInt(root, "PreviewWindowTop", 0);

            return options;
        }

        /// <summary>
        /// Adds one child element named name with value as text; null becomes an empty element,
        /// which ReadString later returns as an empty string and the numeric readers treat as
        /// unparsable.
        /// </summary>
        private static void WriteString(XmlDocument doc, XmlElement root, string name, string value)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = value ?? "";
            root.AppendChild(element);
        }

        /// <summary>
        /// SelectSingleNode with a bare name finds the first child element of that name; the
        /// default is used only when it is absent, and an empty element yields an empty string.
        /// </summary>
        private static string ReadString(XmlElement root, string name, string defaultValue)
        {
            XmlNode node = root.SelectSingleNode(name);
            if (node == null)
            {
                return defaultValue;
            }
            return node.InnerText;
        }

        /// <summary>
        /// Looks for the text true in any case; an absent element uses defaultValue, but a present
        /// one with other text, such as 1 or yes, is false even when defaultValue is true.
        /// </summary>
        private static bool ReadBool(XmlElement root, string name, bool defaultValue)
        {
            string text = ReadString(root, name, defaultValue ? "true" : "false");
            return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An empty string for a missing element makes TryParse fail so defaultValue is returned;
        /// text outside the Int32 range, like 3000000000, also falls back.
        /// </summary>
        private static int ReadInt(XmlElement root, string name, int defaultValue)
        {
            int result;
            if (!int.TryParse(ReadString(root, name, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// NumberStyles.Float accepts surrounding whitespace, a leading sign, a decimal point and
        /// an exponent but no thousands separators, so 1,5 falls back to defaultValue while 1.5e0
        /// parses as 1.5.
        /// </summary>
        private static float ReadFloat(XmlElement root, string name, float defaultValue)
        {
            float result;
            if (!float.TryParse(ReadString(root, name, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Same rule as ReadFloat for decimals; exponent text such as 1.1e4 gives 11000, and a
        /// value too large for decimal falls back to defaultValue.
        /// </summary>
        private static decimal ReadDecimal(XmlElement root, string name, decimal defaultValue)
        {
            decimal result;
            if (!decimal.TryParse(ReadString(root, name, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return defaultValue;
            }
            return result;
        }
    }
}
