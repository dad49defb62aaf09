/*
 * Drives a Form1 that is built from a generated zip cursor pack through its install and restore
 * click handlers by reflection. It then reads HKCU registry values to check the scheme name, the
 * installed file contents, the cursor size, and that a second press at the same size brings back
 * the user's scheme. The sandbox field is initialised before the constructor body runs, so it
 * snapshots the real registry before the constructor writes a known user scheme. It restores that
 * snapshot on Dispose. The pack files differ byte for byte, so comparing contents shows which pack
 * file ended up in which slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SimpleMousePendantLoader.Tests
{
    /// <summary>
    /// The cursor pack buttons of a packaged loader, pressed through their click handlers. They
    /// write HKCU\Control Panel\Cursors (Mono keeps it under ~/.mono/registry); LoaderSandbox puts
    /// the user's values back afterwards and keeps the installed files in a temp folder.
    /// </summary>
    public sealed class CursorPackTests : IDisposable
    {
        // Each registry value and the pack cursor it takes, as Windows names them.
        private static readonly string[] RegistryToPack = new string[]
        {
            "Arrow=Normal", "Help=Help", "AppStarting=Working", "Wait=Busy", "Crosshair=Precision",
            "Precisionhair=Precision", "IBeam=Text", "NWPen=Handwriting", "No=Unavailable",
            "SizeNS=Vertical", "SizeWE=Horizontal", "SizeNWSE=Diagonal1", "SizeNESW=Diagonal2",
            "SizeAll=Move", "UpArrow=Alternate", "Hand=Link", "Person=Person", "Pin=Pin"
        };

        /// <summary>
        /// The order expected for the comma-separated slots of the scheme under Control
        /// Panel\Cursors\Schemes: 17 names, with Pin before Person.
        /// </summary>
        private static readonly string[] SchemeOrder = new string[]
        {
            "Normal", "Help", "Working", "Busy", "Precision", "Text", "Handwriting", "Unavailable",
            "Vertical", "Horizontal", "Diagonal1", "Diagonal2", "Move", "Alternate", "Link", "Pin", "Person"
        };

        /// <summary>
        /// Created before the constructor body, so the user's values are saved before that body
        /// deletes them.
        /// </summary>
        private readonly LoaderSandbox sandbox = new LoaderSandbox();

        public CursorPackTests()
        {
            // The user's scheme before any press: two cursors of their own at size 40.
            using (RegistryKey cursors = Registry.CurrentUser.CreateSubKey(@"Control Panel\Cursors"))
            {
                // Starts every test from exactly the scheme written below, with no stray values.
                foreach (string name in cursors.GetValueNames())
                {
                    cursors.DeleteValue(name);
                }

                // The empty name is the key's default value, which holds the scheme name.
                cursors.SetValue("", "User Scheme");
                cursors.SetValue("Arrow", "/user/arrow.cur");
                cursors.SetValue("Hand", "/user/hand.cur");
                // Stored as a DWord, so ReadValue returns an int that compares equal to 40.
                cursors.SetValue("CursorBaseSize", 40, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            sandbox.Dispose();
        }

        [Fact]
        public void InstallButton_InstallsThePackAndASecondPressAtTheSameSizeRestoresTheScheme()
        {
            // A pack with a file named exactly after each cursor.
            using (Form1 form = CreateLoader(WritePack(SchemeOrder.Select(name => name + ".cur").ToArray())))
            {
                SetCursorSize(form, 48);
                PressInstall(form);

                // The scheme name expected is the window title "Pack Test" with its space turned
                // into an underscore.
                Assert.Equal("Pack_Test", ReadCursorValue(""));
                foreach (string pair in RegistryToPack)
                {
                    string[] names = pair.Split('=');
                    string path = ReadCursorValue(names[0]);
                    // Installed copies live under LocalAppData, which the sandbox points into its
                    // temp folder.
                    Assert.StartsWith(sandbox.LocalAppData, path);
                    Assert.Equal(CursorFile(names[1] + ".cur"), File.ReadAllBytes(path));
                }

                string[] slots = ((string)ReadValue(@"Control Panel\Cursors\Schemes", "Pack_Test")).Split(',');
                // Each slot path must hold the bytes of the pack file named at the same position
                // in SchemeOrder.
                Assert.Equal(SchemeOrder.Select(name => CursorFile(name + ".cur")), slots.Select(File.ReadAllBytes));
                Assert.Equal(48, ReadValue(@"Control Panel\Cursors", "CursorBaseSize"));
                // Base size 48 is expected to map to accessibility size 2; the size-only test
                // expects 64 to map to 3.
                Assert.Equal(2, ReadValue(@"Software\Microsoft\Accessibility", "CursorSize"));

                // The pack is on at 48 and the track bar still says 48, so this press restores the
                // user's scheme.
                PressInstall(form);

                Assert.Equal("User Scheme", ReadCursorValue(""));
                Assert.Equal("/user/arrow.cur", ReadCursorValue("Arrow"));
                Assert.Equal("/user/hand.cur", ReadCursorValue("Hand"));
                // Help had no user value, so it comes back as an empty string.
                Assert.Equal("", ReadCursorValue("Help"));
                Assert.Equal(40, ReadValue(@"Control Panel\Cursors", "CursorBaseSize"));
                // The track bar follows the restored size of 40.
                Assert.Equal(40, Reflect.Get<TrackBar>(form, "trackBarCursorSize").Value);
            }
        }

        [Fact]
        public void RestoreButton_WritesTheWindowsDefaultSchemeAndTheNextPressInstallsAgain()
        {
            using (Form1 form = CreateLoader(WritePack("Normal.cur")))
            {
                PressInstall(form);

                // The restore handler shows a message box. PressClosingMessageBoxes closes it so
                // the modal does not block the test.
                List<string> boxes = PressClosingMessageBoxes(() => Reflect.Call(form, "btnRestoreDefaultCursor_Click", null, EventArgs.Empty));

                // The only box's caption is the localised restoreDefaultCursor text, with the
                // given fallback.
                Assert.Equal(Localization.Text("loader.restoreDefaultCursor", "恢复默认"), Assert.Single(boxes));
                Assert.Equal("Windows Default", ReadCursorValue(""));
                Assert.EndsWith(Path.Combine("Cursors", "aero_arrow.cur"), ReadCursorValue("Arrow"));
                Assert.Equal("", ReadCursorValue("IBeam"));
                string[] slots = ((string)ReadValue(@"Control Panel\Cursors\Schemes", "Windows Default")).Split(',');
                // Slot 0 is the arrow. Slots 4 and 5 are Precision and Text in SchemeOrder, which
                // the default scheme leaves empty.
                Assert.Equal(17, slots.Length);
                Assert.EndsWith("aero_arrow.cur", slots[0]);
                Assert.Equal("", slots[4] + slots[5]);

                // The pack is no longer on, so the button installs it rather than restoring.
                PressInstall(form);
                Assert.Equal("Pack_Test", ReadCursorValue(""));
            }
        }

        [Fact]
        public void InstallButton_AtAnotherSizeChangesOnlyTheSize()
        {
            using (Form1 form = CreateLoader(WritePack("Normal.cur")))
            {
                PressInstall(form);
                // Kept so the size-only press can be shown to leave the installed files alone.
                string arrow = ReadCursorValue("Arrow");

                SetCursorSize(form, 64);
                PressInstall(form);
                Assert.Equal("Pack_Test", ReadCursorValue(""));
                Assert.Equal(arrow, ReadCursorValue("Arrow"));
                Assert.Equal(64, ReadValue(@"Control Panel\Cursors", "CursorBaseSize"));
                Assert.Equal(3, ReadValue(@"Software\Microsoft\Accessibility", "CursorSize"));

                // The pack is now on at 64 and the size is still 64, so this press restores.
                PressInstall(form);
                Assert.Equal("User Scheme", ReadCursorValue(""));
            }
        }

        [Fact]
        public void InstallButton_IgnoresAPressWithinTwoSecondsOfTheLast()
        {
            using (Form1 form = CreateLoader(WritePack("Normal.cur")))
            {
                PressInstall(form);
                // The switch animation has ended, but the cooldown has not.
                Reflect.Call(form, "EndCursorSwitchAnimation");
                // A direct click without rewinding the cooldown timestamp. Had it been honoured,
                // it would have restored "User Scheme".
                Reflect.Call(form, "btnInstallCursorPack_Click", null, EventArgs.Empty);

                Assert.Equal("Pack_Test", ReadCursorValue(""));
            }
        }

        [Fact]
        public void ALaterStart_RestoresTheSchemeSavedAtInstall()
        {
            // The same archive path is given to both starts, so the second start sees an unchanged
            // pack.
            string pack = WritePack("Normal.cur");
            using (Form1 form = CreateLoader(pack))
            {
                SetCursorSize(form, 48);
                PressInstall(form);
            }

            // The new start finds its pack on at 48, so the press at 48 restores.
            using (Form1 form = CreateLoader(pack))
            {
                PressInstall(form);

                Assert.Equal("User Scheme", ReadCursorValue(""));
                Assert.Equal("/user/arrow.cur", ReadCursorValue("Arrow"));
                Assert.Equal(40, ReadValue(@"Control Panel\Cursors", "CursorBaseSize"));
            }
        }

        [Fact]
        public void ALaterStartWithAChangedPack_InstallsItAndStillRestoresTheUsersScheme()
        {
            using (Form1 form = CreateLoader(WritePack("Normal.cur")))
            {
                PressInstall(form);
            }

            using (Form1 form = CreateLoader(WritePack("Normal Select.cur")))
            {
                // The pack differs from the one installed before, so this press installs rather
                // than restores.
                PressInstall(form);
                Assert.Equal(CursorFile("Normal Select.cur"), File.ReadAllBytes(ReadCursorValue("Arrow")));

                // Restores the scheme saved when the first pack went on, not the first pack
                // itself.
                PressInstall(form);
                Assert.Equal("User Scheme", ReadCursorValue(""));
                Assert.Equal("/user/arrow.cur", ReadCursorValue("Arrow"));
            }
        }

        [Fact]
        public void Install_FindsCursorsByNameAndFillsTheMissingOnesWithNormal()
        {
            // An exact name wins over an earlier partial one; other extensions are not cursors.
            using (Form1 form = CreateLoader(WritePack("Text Select.cur", "Text.cur", "Normal Select.cur", "Busy.ANI", "Help.png")))
            {
                PressInstall(form);

                string arrow = ReadCursorValue("Arrow");
                // No file is named exactly Normal, so the Arrow slot takes the partial match
                // "Normal Select".
                Assert.Equal(CursorFile("Normal Select.cur"), File.ReadAllBytes(arrow));
                Assert.Equal(CursorFile("Text.cur"), File.ReadAllBytes(ReadCursorValue("IBeam")));
                // The upper-case .ANI extension is accepted, and the installed name ends in
                // lower-case ".ani".
                Assert.EndsWith("Busy.ani", ReadCursorValue("Wait"));
                // Help.png is not a cursor and Person has no file, so both take the Arrow's
                // installed file.
                Assert.Equal(arrow, ReadCursorValue("Help"));
                Assert.Equal(arrow, ReadCursorValue("Person"));
            }
        }

        [Fact]
        public void Install_APackWithoutCursorsFailsAndLeavesTheSchemeAlone()
        {
            // Neither .txt nor .png counts as a cursor, so the pack has none.
            using (Form1 form = CreateLoader(WritePack("readme.txt", "Normal.png")))
            {
                List<string> boxes = PressClosingMessageBoxes(() => PressInstall(form));

                Assert.Equal(Localization.Text("loader.cursorPackInstallFailedTitle", "安装光标包失败"), Assert.Single(boxes));
                Assert.Equal("User Scheme", ReadCursorValue(""));
                Assert.Equal("/user/arrow.cur", ReadCursorValue("Arrow"));
            }
        }

        private Form1 CreateLoader(string pack)
        {
            // A loader built straight from preview options, with no pendant files and only the
            // cursor pack set.
            Form1PreviewOptions options = new Form1PreviewOptions();
            options.SelectedFiles = new Dictionary<string, string>();
            options.WindowTitle = "Pack Test";
            options.CursorPackArchivePath = pack;
            options.ImageSize = 72;
            return new Form1(options, false);
        }

        private static void SetCursorSize(Form1 form, int size)
        {
            // The click handlers read this track bar value as the target cursor size.
            Reflect.Get<TrackBar>(form, "trackBarCursorSize").Value = size;
        }

        /// <summary>
        /// Clicks the install button as a user would once the switch animation has played and the
        /// two-second cooldown since the last press has passed.
        /// </summary>
        private static void PressInstall(Form1 form)
        {
            // Stopwatch.Frequency is ticks per second, so this timestamp is exactly two seconds in
            // the past and the cooldown counts as over.
            Reflect.Set(form, "cursorPackToggleLastTimestamp", Stopwatch.GetTimestamp() - 2 * Stopwatch.Frequency);
            Reflect.Call(form, "EndCursorSwitchAnimation");
            Reflect.Call(form, "btnInstallCursorPack_Click", null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action and closes each message box it shows (under Mono a modal Form), and
        /// returns their captions.
        /// </summary>
        private static List<string> PressClosingMessageBoxes(Action press)
        {
            List<string> captions = new List<string>();
            // A Windows Forms timer ticks on the UI message loop. A modal box pumps that loop, so
            // the ticks keep firing while press() is blocked inside the box.
            using (Timer closer = new Timer())
            {
                closer.Interval = 50;
                closer.Tick += (sender, e) =>
                {
                    // ToArray takes a snapshot first, because closing a form changes
                    // Application.OpenForms while it is being walked.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        captions.Add(open.Text);
                        open.Close();
                    }
                };
                closer.Start();
                press();
            }

            return captions;
        }

        private static string ReadCursorValue(string name)
        {
            return (string)ReadValue(@"Control Panel\Cursors", name);
        }

        private static object ReadValue(string key, string name)
        {
            using (RegistryKey opened = Registry.CurrentUser.OpenSubKey(key))
            {
                // A missing key reads as null instead of throwing.
                return opened == null ? null : opened.GetValue(name);
            }
        }

        private string WritePack(params string[] entryNames)
        {
            // A unique name inside the sandbox folder, so each pack is a fresh archive that is
            // deleted with the sandbox.
            string path = Path.Combine(sandbox.Folder, Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string name in entryNames)
                {
                    byte[] bytes = CursorFile(name);
                    // Every entry sits under a cursors/ folder in the archive, so the loader must
                    // find cursors below the root.
                    using (Stream entry = archive.CreateEntry("cursors/" + name).Open())
                    {
                        entry.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// A one-image .cur header (32 px wide) followed by the file's name, so every file differs.
        /// </summary>
        internal static byte[] CursorFile(string name)
        {
            byte[] text = Encoding.UTF8.GetBytes(name);
            byte[] bytes = new byte[22 + text.Length];
            // An ICO/CUR header: type 2 marks a cursor and the count at offset 4 is 1. The entry
            // at 6 gives a 32x32 image. Offset 14 holds the image size and offset 18 its offset,
            // 22. For "Normal.cur" that makes a 32-byte file whose image data is the 10 name
            // bytes.
            bytes[2] = 2;
            bytes[4] = 1;
            bytes[6] = 32;
            bytes[7] = 32;
            BitConverter.GetBytes(text.Length).CopyTo(bytes, 14);
            BitConverter.GetBytes(22).CopyTo(bytes, 18);
            text.CopyTo(bytes, 22);
            return bytes;
        }
    }

    /// <summary>
    /// Keeps a loader's side effects in the test: Mono answers LocalApplicationData from
    /// XDG_DATA_HOME, so installed packs, snapshots and extracted packages land in a temp folder,
    /// and the HKCU cursor keys get their values back when it is disposed.
    /// </summary>
    internal sealed class LoaderSandbox : IDisposable
    {
        /// <summary>
        /// A key that did not exist at the start is recorded as null, and Dispose deletes it with
        /// its subkeys.
        /// </summary>
        private static readonly string[] Keys = new string[]
        {
            @"Control Panel\Cursors\Schemes", @"Control Panel\Cursors", @"Software\Microsoft\Accessibility"
        };

        /// <summary>
        /// For each key, the name, data and kind of every value, so values are written back with
        /// their original kinds.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<string, object, RegistryValueKind>>> saved =
            new Dictionary<string, List<Tuple<string, object, RegistryValueKind>>>();
        /// <summary>
        /// Read at field initialisation, before the constructor overwrites the variable, so Dispose
        /// can put it back.
        /// </summary>
        private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LoaderSandbox()
        {
            // Lets the tests call Localization.Text for the loader's captions.
            Localization.InitializeForLoader();
            Folder = Path.Combine(Path.GetTempPath(), "SmplTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            // If the runtime does not follow XDG_DATA_HOME, the variable is put back and the test
            // stops before any loader writes into the real LocalAppData.
            if (!LocalAppData.StartsWith(Folder))
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                throw new InvalidOperationException("LocalApplicationData cannot be moved here: " + LocalAppData);
            }

            foreach (string name in Keys)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(name))
                {
                    saved[name] = key == null ? null : key.GetValueNames()
                        .Select(value => Tuple.Create(value, key.GetValue(value, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(value)))
                        .ToList();
                }
            }
        }

        public string Folder { get; private set; }

        public string LocalAppData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }

        public void Dispose()
        {
            foreach (string name in Keys)
            {
                if (saved[name] == null)
                {
                    // The false argument lets a key the tests never created be skipped without an
                    // exception.
                    Registry.CurrentUser.DeleteSubKeyTree(name, false);
                    continue;
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(name))
                {
                    // Values added by the tests are removed before the saved ones are written
                    // back.
                    foreach (string value in key.GetValueNames())
                    {
                        key.DeleteValue(value);
                    }

                    foreach (Tuple<string, object, RegistryValueKind> value in saved[name])
                    {
                        key.SetValue(value.Item1, value.Item2, value.Item3);
                    }

                    // Mono writes its registry files a few seconds later, which a test host that
                    // is stopped at once never reaches.
                    key.Flush();
                }
            }

            // Runs only after the registry is restored, then removes every installed pack,
            // snapshot and extracted file.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Directory.Delete(Folder, true);
        }
    }
}
