/*
 * Supplies the application's pixel font and applies it across forms and menus. The first Create
 * call loads font files embedded in the assembly and from a Fonts folder beside the executable. It
 * puts them in a private GDI+ collection, also registers them with GDI for this process, and then
 * picks a family. Fonts are built in pixel units and multiplied by a scale, 2 by default. The
 * Apply overloads walk a control tree or a ToolStrip's items, children first, giving each a scaled
 * font in the same style and white text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    internal static class AppFonts
    {
        /// <summary>
        /// The preferred family. If no private font has this name, the first private family is
        /// used; an installed font of this name is looked for only when there are no private fonts
        /// at all.
        /// </summary>
        public const string FamilyName = "Fusion Pixel 10px Mono zh_hans";
        /// <summary>
        /// Default size in pixels before scaling, so Create(FontStyle.Regular) gives a 20-pixel
        /// font.
        /// </summary>
        public const float Size = 10f;
        public const float Scale = 2f;

        /// <summary>
        /// Makes the GDI registration visible to this process only.
        /// </summary>
        private const int FR_PRIVATE = 0x10;
        /// <summary>
        /// The fonts used to build Font objects; the collection lives as long as the process.
        /// </summary>
        private static readonly PrivateFontCollection PrivateFonts = new PrivateFontCollection();
        /// <summary>
        /// Memory passed to AddMemoryFont and AddFontMemResourceEx has to stay valid while those
        /// fonts are in use, so the blocks are kept here and nothing frees them.
        /// </summary>
        private static readonly List<IntPtr> FontMemoryBlocks = new List<IntPtr>();
        private static readonly List<IntPtr> FontResourceHandles = new List<IntPtr>();
        private static FontFamily fusionFamily;
        private static bool loaded;

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, out uint pcFonts);

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern int AddFontResourceEx(string lpszFilename, uint fl, IntPtr pdv);

        public static Font Create(FontStyle style)
        {
            return Create(style, Size);
        }

        public static Font Create(FontStyle style, float size)
        {
            return Create(style, size, Scale);
        }

        /// <summary>
        /// A size or scale at or below zero falls back to 10 or 1. For example, size 12 with scale
        /// 2 gives 24 pixels. If no family was found, the font is requested by name.
        /// </summary>
        public static Font Create(FontStyle style, float size, float scale)
        {
            EnsureLoaded();
            style = GetAvailableStyle(fusionFamily, style);
            if (size <= 0f)
                size = Size;
            if (scale <= 0f)
                scale = 1f;
            size *= scale;
            if (fusionFamily != null)
                return new Font(fusionFamily, size, style, GraphicsUnit.Pixel);
            return new Font(FamilyName, size, style, GraphicsUnit.Pixel);
        }

        public static void Apply(Control root)
        {
            Apply(root, Scale);
        }

        /// <summary>
        /// Reuses each control's current size number as a pixel size, whatever unit the old font
        /// had, and multiplies it. Calling this twice on the same tree scales twice: 10 becomes 20,
        /// then 40. The controls listed by name keep their size through scale 1.
        /// </summary>
        public static void Apply(Control root, float defaultScale)
        {
            if (root == null)
                return;
            FontStyle style = root.Font == null ? FontStyle.Regular : root.Font.Style;
            float size = root.Font == null ? Size : root.Font.Size;
            float scale = string.Equals(root.Name, "numRopeAnchorOffsetX", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(root.Name, "numRopeAnchorOffsetY", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(root.Name, "numPendantAnchorOffsetX", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(root.Name, "numPendantAnchorOffsetY", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(root.Name, "txtProductionList", StringComparison.OrdinalIgnoreCase) ? 1f : defaultScale;
            // Children go first: one with no font of its own still reads this control's unscaled
            // font, not the scaled one set below.
            foreach (Control child in root.Controls)
                Apply(child, defaultScale);
            root.Font = Create(style, size, scale);
            // ScrollBar is left out of the colour change.
            if (!(root is ScrollBar))
                root.ForeColor = Color.White;
        }

        /// <summary>
        /// Items always get the default scale; the control-name exceptions do not apply here.
        /// </summary>
        public static void Apply(ToolStrip strip)
        {
            if (strip == null)
                return;
            FontStyle style = strip.Font == null ? FontStyle.Regular : strip.Font.Style;
            float size = strip.Font == null ? Size : strip.Font.Size;
            // Items go first, so one with no font of its own reads the strip's unscaled font.
            foreach (ToolStripItem item in strip.Items)
                Apply(item);
            strip.Font = Create(style, size);
            strip.ForeColor = Color.White;
        }

        private static void Apply(ToolStripItem item)
        {
            if (item == null)
                return;
            FontStyle style = item.Font == null ? FontStyle.Regular : item.Font.Style;
            float size = item.Font == null ? Size : item.Font.Size;
            // Drop-down items are walked recursively so nested menu entries get the font too.
            ToolStripDropDownItem menuItem = item as ToolStripDropDownItem;
            if (menuItem != null)
            {
                foreach (ToolStripItem child in menuItem.DropDownItems)
                    Apply(child);
            }
            item.Font = Create(style, size);
            item.ForeColor = Color.White;
        }

        /// <summary>
        /// The flag is set before loading, so loading runs once even if it finds nothing. Later
        /// calls reuse whatever family was found, possibly null.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (loaded)
                return;
            loaded = true;
            LoadEmbeddedFontFiles();
            LoadFontFiles();
            fusionFamily = FindPrivateFusionFamily();
            if (fusionFamily == null)
                fusionFamily = FindInstalledFusionFamily();
        }

        /// <summary>
        /// Each .ttf or .otf file is added both to the GDI+ collection and to GDI. The GDI result
        /// is not checked, and an exception ends the loop for the remaining files.
        /// </summary>
        private static void LoadFontFiles()
        {
            try
            {
                string fontsDir = Path.Combine(Application.StartupPath, "Fonts");
                if (!Directory.Exists(fontsDir))
                    return;
                string[] files = Directory.GetFiles(fontsDir);
                foreach (string file in files)
                {
                    string ext = Path.GetExtension(file);
                    if (!string.Equals(ext, ".ttf", StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(ext, ".otf", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    PrivateFonts.AddFontFile(file);
                    AddFontResourceEx(file, FR_PRIVATE, IntPtr.Zero);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resources whose names end in .ttf or .otf are read fully, and a stream that ends early
        /// is skipped. Each font is copied into unmanaged memory that both GDI+ and GDI read from.
        /// </summary>
        private static void LoadEmbeddedFontFiles()
        {
            try
            {
                Assembly assembly = typeof(AppFonts).Assembly;
                string[] names = assembly.GetManifestResourceNames();
                foreach (string name in names)
                {
                    if (!name.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) &&
                        !name.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    {
                        if (stream == null || stream.Length <= 0)
                            continue;
                        byte[] data = new byte[stream.Length];
                        int offset = 0;
                        while (offset < data.Length)
                        {
                            int read = stream.Read(data, offset, data.Length - offset);
                            if (read <= 0)
                                break;
                            offset += read;
                        }
                        if (offset != data.Length)
                            continue;

                        IntPtr buffer = Marshal.AllocCoTaskMem(data.Length);
                        Marshal.Copy(data, 0, buffer, data.Length);
                        PrivateFonts.AddMemoryFont(buffer, data.Length);
                        FontMemoryBlocks.Add(buffer);

                        uint count;
                        IntPtr handle = AddFontMemResourceEx(buffer, (uint)data.Length, IntPtr.Zero, out count);
                        if (handle != IntPtr.Zero)
                            FontResourceHandles.Add(handle);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Falls back to the first private family when none is named FamilyName; returns null only
        /// when the collection is empty.
        /// </summary>
        private static FontFamily FindPrivateFusionFamily()
        {
            foreach (FontFamily family in PrivateFonts.Families)
            {
                if (IsFusionFamily(family))
                    return family;
            }
            return PrivateFonts.Families.Length > 0 ? PrivateFonts.Families[0] : null;
        }

        /// <summary>
        /// Returns a new FontFamily built by name so it stays usable after the collection is
        /// disposed.
        /// </summary>
        private static FontFamily FindInstalledFusionFamily()
        {
            try
            {
                using (InstalledFontCollection installed = new InstalledFontCollection())
                {
                    foreach (FontFamily family in installed.Families)
                    {
                        if (IsFusionFamily(family))
                            return new FontFamily(family.Name);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private static bool IsFusionFamily(FontFamily family)
        {
            return family != null && string.Equals(family.Name, FamilyName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps the requested style when it is available or when no family was found. Otherwise it
        /// tries Regular, and if even that is missing it returns the request unchanged.
        /// </summary>
        private static FontStyle GetAvailableStyle(FontFamily family, FontStyle style)
        {
            if (family == null || family.IsStyleAvailable(style))
                return style;
            if (family.IsStyleAvailable(FontStyle.Regular))
                return FontStyle.Regular;
            return style;
        }
    }
}
