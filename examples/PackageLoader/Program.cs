using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SimpleMousePendantLoader
{
    /// <summary>
    /// Exports a packaged loader: copies the built loader and appends the options, images and
    /// cursor pack given on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Needs the loader and output paths, then whole option/value pairs; an odd count means
            // an option without its value.
            if (args.Length < 2 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: PackageLoader <loader.exe> <output.exe> [--title T] [--description D] [--link-text T] [--link-url U] [--link-icon FILE] [--pendant FILE] [--slot NAME=FILE]... [--cursor-pack ZIP] [--image-size N] [--rope-length N] [--rope-segments N] [--rope-color RRGGBB] [--gravity N] [--spring-k N] [--spring-damp N] [--mass N]");
                return 2;
            }

            // The defaults are the ones Form1PreviewOptions.Load gives a file without these elements.
            ExportOptions options = new ExportOptions()
            {
                SelectedFiles = new Dictionary<string, string>(),
                WindowTitle = "",
                Description = "",
                LinkBiliText = "",
                LinkBiliUrl = "",
                LinkXText = "",
                LinkXUrl = "",
                LinkDownloadText = "",
                LinkDownloadUrl = "",
                CursorPackArchivePath = "",
                ImageSize = 48,
                RopeLength = 100,
                RopeSegments = 6,
                RopeColorHex = "464646",
                CursorAnchorRatioX = 0.5f,
                CursorAnchorRatioY = 0.5f,
                CursorAnchorSettingsXml = "",
                PendantAnchorRatioX = 0.5f,
                PendantAnchorRatioY = 0.5f,
                UsePendantAnchorRatio = true,
                AnimationLoopEnabled = true,
                AnimationLoopSettingsXml = "",
                Gravity = 11000m,
                SpringK = 760m,
                SpringDamp = 28m,
                MassBall = 19.2m
            };

            // Starts at 2 to skip the two paths and steps by 2 over option/value pairs. The
            // even-count check above keeps args[i + 1] in range. A repeated option or slot
            // overwrites the earlier value.
            for (int i = 2; i < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--title": options.WindowTitle = value; break;
                    case "--description": options.Description = value; break;
                    case "--link-text": options.LinkXText = value; break;
                    case "--link-url": options.LinkXUrl = value; break;
                    // pictureBox3 is the slot of the X link's icon.
                    case "--link-icon": options.SelectedFiles["pictureBox3"] = Path.GetFullPath(value); break;
                    // The pendant is the "_1" slot, so "--slot _1=FILE" sets the same entry.
                    case "--pendant": options.SelectedFiles["_1"] = Path.GetFullPath(value); break;
                    case "--slot":
                        // Splits at the first '=', so a slot name cannot contain '=' but the file
                        // path may.
                        int split = value.IndexOf('=');
                        options.SelectedFiles[value.Substring(0, split)] = Path.GetFullPath(value.Substring(split + 1));
                        break;
                    case "--cursor-pack": options.CursorPackArchivePath = Path.GetFullPath(value); break;
                    // The invariant culture makes "19.2" parse the same under any locale. A bad
                    // number throws instead of printing the usage text.
                    case "--image-size": options.ImageSize = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--rope-length": options.RopeLength = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--rope-segments": options.RopeSegments = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--rope-color": options.RopeColorHex = value; break;
                    case "--gravity": options.Gravity = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--spring-k": options.SpringK = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--spring-damp": options.SpringDamp = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--mass": options.MassBall = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    default:
                        Console.Error.WriteLine("unknown option: " + args[i]);
                        return 2;
                }
            }

            // Files are resolved against the current directory now, so the package records
            // absolute paths.
            string outputPath = Path.GetFullPath(args[1]);
            // The package is appended to the copy, so the built loader stays unchanged. An
            // existing output file is overwritten.
            File.Copy(args[0], outputPath, true);
            // The exe's config (runtime and, under Mono, the Windows API dllmap) goes along with it.
            if (File.Exists(args[0] + ".config"))
            {
                File.Copy(args[0] + ".config", outputPath + ".config", true);
            }

            // Runs only after the copy, since it appends to the file at outputPath.
            ExportedLoaderPackage.AppendToExecutable(outputPath, ExportedLoaderPackage.CreateRuntimeOptions(options));
            Console.WriteLine("Packaged loader: " + outputPath);
            return 0;
        }
    }
}
