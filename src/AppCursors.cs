/*
 * Supplies a hand cursor for the app, preferring the file the user's cursor scheme sets for "Hand"
 * and falling back to the stock WinForms hand. The scheme path is read from the registry, cleaned
 * up and checked by ResolveCursorPath, then loaded through user32. The resulting handle is kept
 * only if its icon bitmaps have a plausible size. The result is built once, on first use, and
 * cached, and IsHandCursorHandle compares a handle against both the stock and the cached hand.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SimpleMousePendantLoader
{
    internal static class AppCursors
    {
        /// <summary>
        /// Win32 load flags: load as a cursor, read from a file path, and use the system default
        /// size when width and height are passed as 0.
        /// </summary>
        private const uint ImageCursor = 2u;
        private const uint LoadFromFile = 16u;
        private const uint LoadDefaultSize = 64u;
        /// <summary>
        /// Upper bound on cursor width in pixels; the height limit is twice this.
        /// </summary>
        private const int MaxCursorDimension = 512;
        /// <summary>
        /// Lazy defers the registry and file work until Hand is first read, so the lookup runs at
        /// most once.
        /// </summary>
        private static readonly Lazy<Cursor> handCursor = new Lazy<Cursor>(LoadHandCursor);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyCursor(IntPtr hCursor);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern int GetObject(IntPtr hgdiobj, int cbBuffer, out BITMAP lpvObject);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            public IntPtr bmBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ICONINFO
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        public static Cursor Hand
        {
            get { return handCursor.Value; }
        }

        /// <summary>
        /// Returns false for a zero handle. Reading Hand here can trigger the one-time load of the
        /// scheme cursor.
        /// </summary>
        public static bool IsHandCursorHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            if (handle == Cursors.Hand.Handle)
            {
                return true;
            }

            Cursor configuredCursor = Hand;
            return configuredCursor != null && handle == configuredCursor.Handle;
        }

        private static Cursor LoadHandCursor()
        {
            return TryLoadCursorFromUserScheme("Hand") ?? Cursors.Hand;
        }

        /// <summary>
        /// Returns null instead of throwing: a missing key or value, an unusable path, a rejected
        /// handle or any exception all end in null.
        /// </summary>
        private static Cursor TryLoadCursorFromUserScheme(string valueName)
        {
            try
            {
                using (RegistryKey cursorKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Cursors"))
                {
                    string cursorPath = ResolveCursorPath(cursorKey == null ? null : cursorKey.GetValue(valueName) as string);
                    if (string.IsNullOrEmpty(cursorPath))
                    {
                        return null;
                    }

                    // Width and height of 0 together with the default-size flag let the system
                    // choose the cursor's size.
                    IntPtr handle = LoadImage(IntPtr.Zero, cursorPath, ImageCursor, 0, 0, LoadFromFile | LoadDefaultSize);
                    if (!IsUsableCursorHandle(handle))
                    {
                        // Frees a rejected handle so it is not leaked. A zero handle is skipped.
                        DestroyCursorIfNeeded(handle);
                        return null;
                    }

                    return new Cursor(handle);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Turns a registry value into an existing .cur or .ani path, or null. For example, the
        /// value "\"arrow.cur,1\"" is trimmed of quotes, cut at the comma to "arrow.cur", and then
        /// looked up under the Windows Cursors folder.
        /// </summary>
        private static string ResolveCursorPath(string rawPath)
        {
            if (string.IsNullOrWhiteSpace(rawPath))
            {
                return null;
            }

            string expanded = Environment.ExpandEnvironmentVariables(rawPath.Trim().Trim('"'));
            if (string.IsNullOrWhiteSpace(expanded))
            {
                return null;
            }

            // The comma split runs only when the whole string is not already an existing file, so
            // real paths that contain commas are left intact.
            if (!File.Exists(expanded) && expanded.Contains(","))
            {
                expanded = expanded.Split(',')[0].Trim().Trim('"');
            }

            if (!Path.IsPathRooted(expanded))
            {
                // Relative names are resolved against the Windows Cursors folder. If no file
                // exists there, the name stays unchanged and fails the existence check below.
                string cursorsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Cursors");
                string rooted = Path.Combine(cursorsFolder, expanded);
                if (File.Exists(rooted))
                {
                    expanded = rooted;
                }
            }

            if (!File.Exists(expanded))
            {
                return null;
            }

            string extension = Path.GetExtension(expanded);
            bool isCursorFile = string.Equals(extension, ".cur", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".ani", StringComparison.OrdinalIgnoreCase);
            if (!isCursorFile)
            {
                return null;
            }

            return expanded;
        }

        /// <summary>
        /// Accepts a handle only if GetIconInfo succeeds and the color bitmap, or the mask bitmap
        /// when there is no color bitmap, has a reasonable size.
        /// </summary>
        private static bool IsUsableCursorHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            ICONINFO iconInfo;
            if (!GetIconInfo(handle, out iconInfo))
            {
                return false;
            }

            try
            {
                Size size;
                if (TryGetBitmapSize(iconInfo.hbmColor, out size))
                {
                    return IsReasonableCursorSize(size);
                }

                if (TryGetBitmapSize(iconInfo.hbmMask, out size))
                {
                    return IsReasonableCursorSize(size);
                }

                return false;
            }
            finally
            {
                DeleteObjectIfNeeded(iconInfo.hbmColor);
                DeleteObjectIfNeeded(iconInfo.hbmMask);
            }
        }

        /// <summary>
        /// Returns false with Size.Empty when the handle is zero or GetObject reports 0 bytes
        /// written.
        /// </summary>
        private static bool TryGetBitmapSize(IntPtr bitmapHandle, out Size size)
        {
            size = Size.Empty;
            if (bitmapHandle == IntPtr.Zero)
            {
                return false;
            }

            BITMAP bitmap;
            if (GetObject(bitmapHandle, Marshal.SizeOf(typeof(BITMAP)), out bitmap) == 0)
            {
                return false;
            }

            size = new Size(bitmap.bmWidth, bitmap.bmHeight);
            return true;
        }

        /// <summary>
        /// The height allowance is doubled because a monochrome cursor's mask bitmap stacks the AND
        /// and XOR masks. A 32x32 cursor therefore reports a 32x64 mask, which passes.
        /// </summary>
        private static bool IsReasonableCursorSize(Size size)
        {
            return size.Width > 0
                && size.Height > 0
                && size.Width <= MaxCursorDimension
                && size.Height <= MaxCursorDimension * 2;
        }

        private static void DeleteObjectIfNeeded(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                DeleteObject(handle);
            }
        }

        private static void DestroyCursorIfNeeded(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                DestroyCursor(handle);
            }
        }
    }
}
