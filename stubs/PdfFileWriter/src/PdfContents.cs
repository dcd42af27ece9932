// Stand-in for PdfFileWriter's PdfContents (see PdfFileWriter.csproj): draws on one page through PDFsharp's
// XGraphics. Positions are PdfFileWriter's: points from the bottom left of the page, Y upwards.
using System.Drawing;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    public class PdfContents
    {
        internal PdfPage Page { get; private set; }
        private XGraphics Gfx;

        public PdfContents(PdfPage Page)
        {
            this.Page = Page;
            Gfx = XGraphics.FromPdfPage(Page.Page);
            Page.Document.OpenContents.Add(this);
        }

        /// <summary>
        /// Positions come in as points, not in the document's user units as they would in
        /// PdfFileWriter. A point value just has its Y flipped, so on a 792-high page PosY 72
        /// becomes 720 from the top.
        /// </summary>
        private double Y(double PosY)
        {
            return Page.Document.PageHeight - PosY;
        }

        internal static XColor ToXColor(Color Color)
        {
            return XColor.FromArgb(Color.A, Color.R, Color.G, Color.B);
        }

        public void DrawLine(double X1, double Y1, double X2, double Y2, PdfTableBorderStyle Style)
        {
            if (Style != null && Style.Display)
            {
                Gfx.DrawLine(new XPen(ToXColor(Style.Color), Style.Width), X1, Y(Y1), X2, Y(Y2));
            }
        }

        public void DrawImage(PdfImage Image, double OrigX, double OrigY, double Width, double Height)
        {
            Gfx.DrawImage(Image.Image, OrigX, Y(OrigY + Height), Width, Height);
        }

        /// <summary>
        /// Draws the lines of TextBox from LineNumber on, the first with its top at PosYTop, while they stay above
        /// PosYBottom; PosYTop moves down past each line drawn. Returns the number of the first line not drawn.
        /// </summary>
        public int DrawText(double PosX, ref double PosYTop, double PosYBottom, int LineNumber, double LineExtraSpace,
            double ParagraphExtraSpace, TextBoxJustify Justify, TextBox TextBox, PdfPage Page = null)
        {
            var lines = TextBox.Lines;
            for (; LineNumber < lines.Count; LineNumber++)
            {
                TextBoxLine line = lines[LineNumber];
                if (PosYTop - line.LineSpacing < PosYBottom)
                {
                    break;
                }
                double x = PosX + TextBox.FirstLineIndentOf(LineNumber);
                // Only Center and Right move a line. Any other Justify, FitToWidth included, is
                // drawn left-aligned at the indent, whereas PdfFileWriter stretches FitToWidth
                // lines across the box width.
                if (Justify == TextBoxJustify.Center)
                {
                    x = PosX + (TextBox.BoxWidth - line.Width) / 2;
                }
                else if (Justify == TextBoxJustify.Right)
                {
                    x = PosX + TextBox.BoxWidth - line.Width;
                }
                DrawLine(line, x, PosYTop - line.Ascent);
                PosYTop -= line.LineSpacing + LineExtraSpace + (line.EndOfParagraph ? ParagraphExtraSpace : 0);
            }
            return LineNumber;
        }

        internal void DrawLine(TextBoxLine Line, double PosX, double BaseLine)
        {
            foreach (TextBoxSegment seg in Line.Segments)
            {
                XFont font = seg.Font.GetXFont(seg.FontSize, PdfFont.NeedsUnicode(seg.Text));
                Gfx.DrawString(seg.Text, font, new XSolidBrush(ToXColor(seg.Color)), PosX, Y(BaseLine));
                PosX += seg.Width;
            }
        }

        internal void FillRectangle(Color Color, double Left, double Bottom, double Width, double Height)
        {
            Gfx.DrawRectangle(new XSolidBrush(ToXColor(Color)), Left, Y(Bottom + Height), Width, Height);
        }

        internal void DrawRectangle(PdfTableBorderStyle Style, double Left, double Bottom, double Width, double Height)
        {
            if (Style != null && Style.Display)
            {
                Gfx.DrawRectangle(new XPen(ToXColor(Style.Color), Style.Width), Left, Y(Bottom + Height), Width, Height);
            }
        }

        internal void Close()
        {
            if (Gfx != null)
            {
                Gfx.Dispose();
                Gfx = null;
            }
        }
    }
}
