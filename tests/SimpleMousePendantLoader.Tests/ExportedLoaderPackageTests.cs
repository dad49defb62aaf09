/*
 * Tests ExportedLoaderPackage on temporary files. CreateRuntimeOptions and AppendToExecutable
 * write a package after a program's bytes. The private TryReadAppendedPackage, ExtractPackage and
 * ResolveRuntimePaths are then invoked by reflection in that order, the same path the running
 * loader takes on its own file. Other tests check that damaged footers are refused and that
 * extraction stays inside its folder. Each test gets its own temporary folder, which Dispose
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// TryLoadFromCurrentExecutable reads the running program's own file, so these tests take the
    /// same steps on a file of their own, calling the private steps by name.
    /// </summary>
    public sealed class ExportedLoaderPackageTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so tests never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SmplTests_" + Guid.NewGuid().ToString("N"));

        public ExportedLoaderPackageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AppendedPackage_ReadsBackWithFilesAtAbsolutePaths()
        {
            byte[] program = new byte[5000];
            // A fixed seed gives repeatable bytes for checking that the program prefix survives
            // unchanged.
            new Random(1).NextBytes(program);
            string executable = WriteFile("loader.exe", program);
            string pendant = WriteFile("pendant.png", new byte[] { 1, 2, 3, 4 });
            string hit = WriteFile("hit face.gif", new byte[] { 5, 6, 7 });
            string cursorPack = WriteFile("cursors.zip", new byte[] { 8, 9 });
            // Never created, to show how a file that is missing at export is handled.
            string missing = Path.Combine(folder, "gone.png");

            ExportOptions export = new ExportOptions();
            export.SelectedFiles = new Dictionary<string, string>();
            export.SelectedFiles["_1"] = pendant;
            export.SelectedFiles["hit face"] = hit;
            export.SelectedFiles["normal"] = missing;
            export.CursorPackArchivePath = cursorPack;
            export.WindowTitle = "Packaged";
            export.ImageSize = 72;
            Form1PreviewOptions options = ExportedLoaderPackage.CreateRuntimeOptions(export);
            ExportedLoaderPackage.AppendToExecutable(executable, options);

            // The program in front is untouched and the caller's options keep the source paths.
            byte[] written = File.ReadAllBytes(executable);
            // The package is only appended: the first 5000 bytes still equal the original program.
            Assert.Equal(program, Copy(written, 0, program.Length));
            Assert.Equal(pendant, options.SelectedFiles["_1"]);

            string extractFolder = Path.Combine(folder, "extract");
            Form1PreviewOptions loaded = LoadPackage(executable, extractFolder);

            Assert.Equal("Packaged", loaded.WindowTitle);
            Assert.Equal(72, loaded.ImageSize);
            Assert.True(loaded.UseSystemFonts);
            Assert.Equal("", loaded.ApplicationIconPath);
            AssertSameFile(pendant, loaded.SelectedFiles["_1"], extractFolder);
            AssertSameFile(hit, loaded.SelectedFiles["hit face"], extractFolder);
            AssertSameFile(cursorPack, loaded.CursorPackArchivePath, extractFolder);
            // A file missing at export keeps its original path.
            Assert.Equal(missing, loaded.SelectedFiles["normal"]);
        }

        [Fact]
        public void ReadAppendedPackage_RefusesFilesWithoutAnIntactFooter()
        {
            // Zero bytes have no valid footer, and a 3-byte file is too short to hold one.
            Assert.False(TryRead(WriteFile("plain.exe", new byte[4096])));
            Assert.False(TryRead(WriteFile("tiny.exe", new byte[] { 1, 2, 3 })));

            string executable = WriteFile("loader.exe", new byte[100]);
            Form1PreviewOptions options = new Form1PreviewOptions();
            options.SelectedFiles = new Dictionary<string, string>();
            // Even an empty set of files gives a package that reads back.
            ExportedLoaderPackage.AppendToExecutable(executable, options);
            Assert.True(TryRead(executable));
            byte[] good = File.ReadAllBytes(executable);

            byte[] badMagic = Copy(good, 0, good.Length);
            // Flipping the last byte breaks the footer's marker at the very end of the file.
            badMagic[badMagic.Length - 1] ^= 0xFF;
            Assert.False(TryRead(WriteFile("magic.exe", badMagic)));

            // A length reaching back past the start of the file, and a zero length.
            byte[] tooLong = Copy(good, 0, good.Length);
            // The long 16 bytes from the end is read as the package length. Setting it to the
            // whole file's length would put the package start before the file begins.
            BitConverter.GetBytes((long)good.Length).CopyTo(tooLong, good.Length - 16);
            Assert.False(TryRead(WriteFile("long.exe", tooLong)));
            byte[] zero = Copy(good, 0, good.Length);
            BitConverter.GetBytes(0L).CopyTo(zero, good.Length - 16);
            Assert.False(TryRead(WriteFile("zero.exe", zero)));
        }

        [Fact]
        public void ExtractPackage_WritesNothingOutsideItsFolder()
        {
            MemoryStream memory = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                AddEntry(archive, "assets/inside.txt");
                // A relative path climbing out of the extract folder must not be written.
                AddEntry(archive, "../evil.txt");
                // A sibling whose name starts with the extract folder's name.
                AddEntry(archive, "../extract_x/evil.txt");
            }

            string extractFolder = Path.Combine(folder, "extract");
            Invoke("ExtractPackage", memory.ToArray(), extractFolder);

            Assert.True(File.Exists(Path.Combine(extractFolder, "assets", "inside.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "evil.txt")));
            // A check that only compares string prefixes would accept "extract_x", because it
            // starts with "extract".
            Assert.False(Directory.Exists(Path.Combine(folder, "extract_x")));
        }

        private static Form1PreviewOptions LoadPackage(string executable, string extractFolder)
        {
            // MethodInfo.Invoke writes the out parameter back into this array, so arguments[1]
            // holds the read package afterwards.
            object[] arguments = new object[] { executable, null };
            Assert.True((bool)Invoke("TryReadAppendedPackage", arguments));
            // The package read from the file is unpacked into the extract folder.
            Invoke("ExtractPackage", arguments[1], extractFolder);
            // The runtime options travel in the package as preview.xml.
            Form1PreviewOptions options = Form1PreviewOptions.Load(Path.Combine(extractFolder, "preview.xml"));
            // Turns the package-relative file paths into absolute paths under the extract folder.
            Invoke("ResolveRuntimePaths", options, extractFolder);
            return options;
        }

        private static bool TryRead(string executable)
        {
            // The null fills the out parameter slot; the value read is discarded.
            return (bool)Invoke("TryReadAppendedPackage", executable, null);
        }

        private static object Invoke(string name, params object[] arguments)
        {
            // Only private static methods are looked up, so a wrong name gives a null method and
            // the Invoke call throws.
            MethodInfo method = typeof(ExportedLoaderPackage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, arguments);
        }

        private static void AssertSameFile(string source, string extracted, string extractFolder)
        {
            // The path is passed as the failure message, so a failing assertion shows which path
            // was not absolute.
            Assert.True(Path.IsPathRooted(extracted), extracted);
            Assert.StartsWith(extractFolder, extracted);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(extracted));
        }

        private static void AddEntry(ZipArchive archive, string name)
        {
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
            {
                writer.Write(name);
            }
        }

        private string WriteFile(string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static byte[] Copy(byte[] source, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(source, offset, result, 0, count);
            return result;
        }
    }
}
