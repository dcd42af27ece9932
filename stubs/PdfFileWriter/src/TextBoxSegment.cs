// Part of the PdfFileWriter stand-in (see PdfFileWriter.csproj): a run of text in one font, size and colour.
using System.Drawing;

namespace PdfFileWriter
{
    internal class TextBoxSegment
    {
        internal PdfFont Font { get; private set; }
        internal double FontSize { get; private set; }
        internal Color Color { get; private set; }
        internal string Text { get; private set; }
        internal double Width { get; set; }

        internal TextBoxSegment(PdfFont Font, double FontSize, Color Color, string Text)
        {
            this.Font = Font;
            this.FontSize = FontSize;
            this.Color = Color;
            this.Text = Text;
        }
    }
}
