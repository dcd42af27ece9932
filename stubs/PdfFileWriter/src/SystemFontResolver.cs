// Part of the PdfFileWriter stand-in (see PdfFileWriter.csproj), not of PdfFileWriter's own API: PDFsharp's core
// build finds no fonts by itself outside Windows, so there this resolver asks fontconfig (fc-match) for the font
// file nearest to the asked family and style, as the system would substitute it. Under Windows PDFsharp's own
// Windows font lookup is used.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace PdfFileWriter
{
    internal sealed class SystemFontResolver : IFontResolver
    {
        private static readonly object Lock = new object();
        private static bool Installed;

        internal static void Install()
        {
            lock (Lock)
            {
                if (Installed)
                {
                    return;
                }
                Installed = true;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                }
                else if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new SystemFontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string pattern = familyName + (bold ? ":bold" : "") + (italic ? ":italic" : "");
            string[] match = FcMatch(pattern);
            if (match == null)
            {
                string file = FallbackFile();
                return file == null ? null : new FontResolverInfo(file, bold, italic);
            }
            int weight, slant;
            int.TryParse(match[1], out weight);
            int.TryParse(match[2], out slant);
            // fontconfig weights: 200 is bold; slants: 100 italic, 110 oblique.
            return new FontResolverInfo(match[0], bold && weight < 200, italic && slant == 0);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }

        private static string[] FcMatch(string pattern)
        {
            try
            {
                var psi = new ProcessStartInfo("fc-match", "-f \"%{file}|%{weight}|%{slant}\" \"" + pattern.Replace("\"", "") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    string[] parts = output.Split('|');
                    if (p.ExitCode == 0 && parts.Length == 3 && File.Exists(parts[0])
                        && (parts[0].EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || parts[0].EndsWith(".otf", StringComparison.OrdinalIgnoreCase)))
                    {
                        return parts;
                    }
                }
            }
            catch (Exception)
            {
                // no fontconfig here: fall back to any TrueType font
            }
            return null;
        }

        private static string FallbackFile()
        {
            foreach (string dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts" })
            {
                if (Directory.Exists(dir))
                {
                    string file = Directory.GetFiles(dir, "*.ttf", SearchOption.AllDirectories).OrderBy(f => f.Length).FirstOrDefault();
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }
}
