/*
 * Checks the XML file format of Form1PreviewOptions. A full Save then Load under German culture
 * must return every public property unchanged, an empty root must give the defaults, and
 * unreadable values must fall back. The round trip compares properties by reflection, so a
 * property added later is covered without editing the test, while SelectedFiles is compared entry
 * by entry. Each instance writes to its own temp folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    public sealed class Form1PreviewOptionsTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID folder per test instance keeps the files of different tests apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SmplTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Deleting a folder that no test created would throw, so it is checked first.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SaveThenLoad_GivesBackEveryValueUnderAnyCulture()
        {
            // Every value differs from Load's default, so an element that Save forgets shows up.
            Form1PreviewOptions saved = new Form1PreviewOptions();
            saved.SelectedFiles = new Dictionary<string, string>();
            saved.SelectedFiles["normal"] = "/images/normal.png";
            // The <, & and > must be escaped by Save and restored by Load.
            saved.SelectedFiles["hit"] = "/images/a <&> b.gif";
            saved.WindowTitle = "Title";
            // An embedded newline must come back as part of the text.
            saved.Description = "Line one\nline two";
            saved.LinkBiliText = "Bili";
            saved.LinkBiliUrl = "https://example.com/bili?a=1&b=2";
            saved.LinkXText = "X";
            saved.LinkXUrl = "https://example.com/x";
            saved.LinkDownloadText = "Download";
            saved.LinkDownloadUrl = "https://example.com/download";
            saved.CursorPackArchivePath = "/packs/cursors.zip";
            saved.ApplicationIconPath = "/icons/app.ico";
            saved.UseSystemFonts = true;
            saved.ImageSize = 64;
            saved.RopeLength = 140;
            saved.RopeSegments = 9;
            saved.RopeColorHex = "A0B0C0";
            // Negative offsets here, and ratios with fractional parts below, check that signs and
            // decimal points survive.
            saved.RopeAnchorOffsetX = -3;
            saved.RopeAnchorOffsetY = 4;
            saved.CursorAnchorRatioX = 0.25f;
            saved.CursorAnchorRatioY = 0.75f;
            saved.UseCursorAnchorRatio = true;
            saved.CursorAnchorSettingsXml = "<Cursor Name=\"Arrow\" />";
            saved.PendantAnchorOffsetX = 5;
            saved.PendantAnchorOffsetY = -6;
            saved.PendantAnchorRatioX = 0.125f;
            saved.PendantAnchorRatioY = 0.875f;
            saved.UsePendantAnchorRatio = false;
            saved.AnimationLoopEnabled = false;
            saved.AnimationLoopSettingsXml = "<Loop Frames=\"3\" />";
            // Decimals with fraction digits: a culture-sensitive write under de-DE would give
            // "12345,5".
            saved.Gravity = 12345.5m;
            saved.SpringK = 800.25m;
            saved.SpringDamp = 30.5m;
            saved.MassBall = 21.75m;
            saved.HasPreviewWindowLocation = true;
            // A negative coordinate must come back with its sign.
            saved.PreviewWindowLeft = -1200;
            saved.PreviewWindowTop = 300;

            // A new folder: Save creates it. German writes 19,2 where the file needs 19.2.
            string path = Path.Combine(folder, "nested", "preview.xml");
            Form1PreviewOptions loaded;
            // Captured so that finally restores it even if Save or Load throws; otherwise later
            // tests on this thread would run under German culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Save must create the missing nested folder itself.
                saved.Save(path);
                loaded = Form1PreviewOptions.Load(path);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Assert.Equal compares the two dictionaries entry by entry, whereas Equals on a
            // Dictionary compares references, so this property is skipped in the loop.
            Assert.Equal(saved.SelectedFiles, loaded.SelectedFiles);
            // GetProperties without flags returns public properties only, so private state is not
            // compared.
            foreach (PropertyInfo property in typeof(Form1PreviewOptions).GetProperties())
            {
                if (property.Name != "SelectedFiles")
                {
                    object expected = property.GetValue(saved);
                    object actual = property.GetValue(loaded);
                    // Static object.Equals handles null values and compares boxed floats, bools,
                    // decimals and strings by value; the message names the property that differed.
                    Assert.True(Equals(expected, actual), property.Name + ": saved " + expected + ", loaded " + actual);
                }
            }
        }

        [Fact]
        public void Load_MissingElementsTakeTheDefaults()
        {
            // The root has no children, so each asserted value is Load's default.
            Form1PreviewOptions options = LoadXml("<PreviewOptions />");

            Assert.Empty(options.SelectedFiles);
            Assert.Equal("", options.WindowTitle);
            Assert.Equal("", options.CursorPackArchivePath);
            Assert.False(options.UseSystemFonts);
            Assert.Equal(48, options.ImageSize);
            Assert.Equal(100, options.RopeLength);
            Assert.Equal(6, options.RopeSegments);
            Assert.Equal("464646", options.RopeColorHex);
            Assert.Equal(0, options.RopeAnchorOffsetX);
            Assert.Equal(0.5f, options.CursorAnchorRatioX);
            Assert.Equal(0.5f, options.CursorAnchorRatioY);
            Assert.False(options.UseCursorAnchorRatio);
            Assert.Equal(0.5f, options.PendantAnchorRatioX);
            Assert.Equal(0.5f, options.PendantAnchorRatioY);
            Assert.True(options.UsePendantAnchorRatio);
            Assert.True(options.AnimationLoopEnabled);
            Assert.Equal(11000m, options.Gravity);
            Assert.Equal(760m, options.SpringK);
            Assert.Equal(28m, options.SpringDamp);
            Assert.Equal(19.2m, options.MassBall);
            Assert.False(options.HasPreviewWindowLocation);
        }

        [Fact]
        public void Load_UnreadableValuesFallBackAndOnlyTrueIsTrue()
        {
            // Fragments: the blank key " " is dropped; "hit" appears twice and the later file
            // wins; "big" and an empty ratio are not numbers; "1,5" is not read as a decimal, so
            // Gravity falls back to 11000 rather than 1.5 or 15.
            Form1PreviewOptions options = LoadXml(
                "<PreviewOptions>" +
                "<SelectedFiles><File Key=\" \">/blank.png</File><File Key=\"hit\">/first.png</File><File Key=\"hit\">/last.png</File></SelectedFiles>" +
                "<ImageSize>big</ImageSize><CursorAnchorRatioX></CursorAnchorRatioX><Gravity>1,5</Gravity>" +
                "<UseSystemFonts>yes</UseSystemFonts><AnimationLoopEnabled>1</AnimationLoopEnabled><UseCursorAnchorRatio>TRUE</UseCursorAnchorRatio>" +
                "</PreviewOptions>");

            Assert.Equal(new Dictionary<string, string> { { "hit", "/last.png" } }, options.SelectedFiles);
            // The unreadable size and ratio return to their defaults of 48 and 0.5.
            Assert.Equal(48, options.ImageSize);
            Assert.Equal(0.5f, options.CursorAnchorRatioX);
            Assert.Equal(11000m, options.Gravity);
            // "yes" and "1" give false, even for AnimationLoopEnabled, whose default is true, so
            // an unreadable flag becomes false rather than its default; "TRUE" shows that the
            // match ignores case.
            Assert.False(options.UseSystemFonts);
            Assert.False(options.AnimationLoopEnabled);
            Assert.True(options.UseCursorAnchorRatio);
        }

        private Form1PreviewOptions LoadXml(string xml)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "preview.xml");
            File.WriteAllText(path, xml);
            return Form1PreviewOptions.Load(path);
        }
    }
}
