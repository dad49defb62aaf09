/*
 * Each test builds everything it needs inside the sandbox folder and reads it back from there. The
 * exported test copies the built program, writes a one-entry cursor zip and two small PNGs, and
 * appends a package made from ExportOptions. It then reaches ExportedLoaderPackage's private steps
 * by reflection to unpack that package, opens Form1 on the result and checks its texts, images,
 * size and buttons. The plain test opens Form1 with no options as the baseline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// A loader exported onto a copy of the built program starts with what was exported. The
    /// package is read back by the steps TryLoadFromCurrentExecutable takes on its own file.
    /// </summary>
    public sealed class PackagedLoaderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own
        /// sandbox folder. Dispose, which xUnit calls after the test, releases it.
        /// </summary>
        private readonly LoaderSandbox sandbox = new LoaderSandbox();

        public void Dispose()
        {
            sandbox.Dispose();
        }

        [Fact]
        public void ExportedLoader_StartsWithItsTitleDescriptionLinkPendantAndCursorPack()
        {
            string loader = Path.Combine(sandbox.Folder, "My Loader.exe");
            // The package is appended to a copy, so the assembly the tests are running from stays
            // as built.
            File.Copy(typeof(Form1).Assembly.Location, loader);
            string pack = Path.Combine(sandbox.Folder, "cursors.zip");
            // The zip's path goes into CursorPackArchivePath. The exported test expects
            // btnInstallCursorPack to be visible, while the plain test, which has no pack, expects
            // it hidden.
            using (ZipArchive archive = ZipFile.Open(pack, ZipArchiveMode.Create))
            {
                byte[] cursor = CursorPackTests.CursorFile("Normal.cur");
                using (Stream entry = archive.CreateEntry("Normal.cur").Open())
                {
                    entry.Write(cursor, 0, cursor.Length);
                }
            }

            ExportOptions export = new ExportOptions();
            export.SelectedFiles = new Dictionary<string, string>();
            // The pendant image is 24×36 so that the later size check on _gif1 shows this exact
            // file reached the form.
            export.SelectedFiles["_1"] = WriteImage("pendant.png", 24, 36);
            export.SelectedFiles["pictureBox4"] = WriteImage("channel.png", 8, 8);
            export.WindowTitle = "My Pendant";
            export.Description = "Hangs from the pointer.";
            export.LinkBiliText = "My channel";
            export.LinkBiliUrl = "https://example.com/channel";
            export.CursorPackArchivePath = pack;
            // ImageSize 72 must come back in both _imageSize and trackBarSize's value. RopeLength
            // is set but not checked here.
            export.ImageSize = 72;
            export.RopeLength = 100;
            ExportedLoaderPackage.AppendToExecutable(loader, ExportedLoaderPackage.CreateRuntimeOptions(export));

            using (Form1 form = new Form1(LoadAsTheLoaderWould(loader), false))
            {
                // Show raises the form's Load and makes the form visible. A control's Visible
                // reads false while its form is hidden, so the Visible asserts depend on this
                // call.
                form.Show();

                Assert.Equal("My Pendant", form.Text);
                Assert.Equal("Hangs from the pointer.", Reflect.Get<TextBox>(form, "txtCursorOnlyDescription").Text);
                LinkLabel channel = Reflect.Get<LinkLabel>(form, "linkLabel2");
                Assert.True(channel.Visible);
                Assert.Equal("My channel", channel.Text);
                Assert.Equal("https://example.com/channel", Reflect.Get<string>(form, "previewLinkBiliUrl"));
                Assert.NotNull(Reflect.Get<PictureBox>(form, "pictureBox4").Image);
                Assert.False(Reflect.Get<LinkLabel>(form, "linkLabel1").Visible);
                Assert.Equal(new Size(24, 36), Reflect.Get<Image>(form, "_gif1").Size);
                Assert.Equal(72, Reflect.Get<int>(form, "_imageSize"));
                Assert.Equal(72, Reflect.Get<TrackBar>(form, "trackBarSize").Value);
                Assert.True(Reflect.Get<Button>(form, "btnInstallCursorPack").Visible);
            }
        }

        [Fact]
        public void PlainLoader_KeepsTheDesignerTextsAndShowsNoCursorPackButton()
        {
            using (Form1 form = new Form1())
            {
                form.Show();

                Assert.Equal(Localization.Text("loader.windowTitle", "Cursor Pendant Loader"), form.Text);
                Assert.Equal("x.com", Reflect.Get<LinkLabel>(form, "linkLabel1").Text);
                Assert.True(Reflect.Get<LinkLabel>(form, "linkLabel2").Visible);
                Assert.Equal("bilibili", Reflect.Get<LinkLabel>(form, "linkLabel2").Text);
                Assert.False(Reflect.Get<Button>(form, "btnInstallCursorPack").Visible);
            }
        }

        /// <summary>
        /// TryLoadFromCurrentExecutable's steps, on the given file instead of the running one.
        /// </summary>
        private static Form1PreviewOptions LoadAsTheLoaderWould(string executable)
        {
            // read[1] is the out parameter's slot. MethodInfo.Invoke copies the out value back
            // into the array, and that package object is then handed to GetExtractFolder and
            // ExtractPackage.
            object[] read = new object[] { executable, null };
            Assert.True((bool)Invoke("TryReadAppendedPackage", read));
            string extractFolder = (string)Invoke("GetExtractFolder", executable, read[1]);
            Invoke("ExtractPackage", read[1], extractFolder);
            Form1PreviewOptions options = Form1PreviewOptions.Load(Path.Combine(extractFolder, "preview.xml"));
            // Paths read from preview.xml are resolved against the extract folder only after Load.
            Invoke("ResolveRuntimePaths", options, extractFolder);
            return options;
        }

        private static object Invoke(string name, params object[] arguments)
        {
            // Unlike Reflect.Call, a missing name gives null here, and an exception thrown inside
            // the method arrives wrapped in TargetInvocationException.
            MethodInfo method = typeof(ExportedLoaderPackage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, arguments);
        }

        private string WriteImage(string name, int width, int height)
        {
            string path = Path.Combine(sandbox.Folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // A new Bitmap starts fully transparent, so the saved PNG has one red pixel at the
                // given size.
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.Save(path, ImageFormat.Png);
            }

            return path;
        }
    }
}
