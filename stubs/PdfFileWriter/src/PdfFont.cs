// Stand-in for PdfFileWriter's PdfFont (see PdfFileWriter.csproj): a font family and style, handed to PDFsharp as
// XFonts. Text that Windows-1252 can hold is written with WinAnsi encoding (readable in the file), other text with
// PDFsharp's Unicode (Identity-H) encoding.
using System;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfFileWriter
{
    public class PdfFont
    {
        private static readonly XGraphics Measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        private readonly string FamilyName;
        private readonly XFontStyleEx Style;
        private readonly Dictionary<string, XFont> Fonts = new Dictionary<string, XFont>();
        private readonly Dictionary<string, double> Widths = new Dictionary<string, double>();

        private PdfFont(string FamilyName, XFontStyleEx Style)
        {
            this.FamilyName = FamilyName;
            this.Style = Style;
        }

        public static PdfFont CreatePdfFont(PdfDocument Document, string FontFamilyName, FontStyle FontStyle, bool EmbeddedFont = true)
        {
            // Document and EmbeddedFont are ignored here and the font is never tied to the
            // document. PdfFileWriter adds the font to the document's resources, and there
            // EmbeddedFont decides whether the font is embedded.
            XFontStyleEx style = XFontStyleEx.Regular;
            if ((FontStyle & FontStyle.Bold) != 0)
            {
                style |= XFontStyleEx.Bold;
            }
            if ((FontStyle & FontStyle.Italic) != 0)
            {
                style |= XFontStyleEx.Italic;
            }
            return new PdfFont(FontFamilyName, style);
        }

        /// <summary>Width of Text at FontSize, in points: the sum of its characters' widths, as TextBox measures.</summary>
        public double TextWidth(double FontSize, string Text)
        {
            // The widths here, and LineSpacing below, are in points whatever the document's
            // UnitOfMeasure. PdfFileWriter gives them in the document's user units.
            double width = 0;
            if (Text != null)
            {
                foreach (char c in Text)
                {
                    width += CharWidth(FontSize, c);
                }
            }
            return width;
        }

        internal double CharWidth(double FontSize, char Char)
        {
            string key = FontSize.ToString("R") + "/" + Char;
            lock (Widths)
            {
                double width;
                if (!Widths.TryGetValue(key, out width))
                {
                    string text = Char.ToString();
                    lock (Measure)
                    {
                        width = Measure.MeasureString(text, GetXFont(FontSize, NeedsUnicode(text))).Width;
                    }
                    Widths.Add(key, width);
                }
                return width;
            }
        }

        /// <summary>Distance between the baselines of two lines at FontSize, in points.</summary>
        public double LineSpacing(double FontSize)
        {
            return GetXFont(FontSize, false).GetHeight();
        }

        internal double Ascent(double FontSize)
        {
            XFont font = GetXFont(FontSize, false);
            return FontSize * font.Metrics.Ascent / font.Metrics.UnitsPerEm;
        }

        internal XFont GetXFont(double FontSize, bool Unicode)
        {
            string key = FontSize.ToString("R") + (Unicode ? "U" : "A");
            lock (Fonts)
            {
                XFont font;
                if (!Fonts.TryGetValue(key, out font))
                {
                    font = new XFont(FamilyName, FontSize, Style, new XPdfFontOptions(Unicode ? PdfFontEncoding.Unicode : PdfFontEncoding.WinAnsi));
                    Fonts.Add(key, font);
                }
                return font;
            }
        }

        private static readonly string Cp1252Extra = "€‚ƒ„…†‡ˆ‰Š‹ŒŽ‘’“”•–—˜™š›œžŸ";

        internal static bool NeedsUnicode(string Text)
        {
            foreach (char c in Text)
            {
                if (c > 0xFF && Cp1252Extra.IndexOf(c) < 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
