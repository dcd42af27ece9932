// Stand-in for PdfFileWriter's PdfTableBorderStyle (see PdfFileWriter.csproj): the width and colour of one line.
using System.Drawing;

namespace PdfFileWriter
{
    public class PdfTableBorderStyle
    {
        public double Width { get; set; }
        public Color Color { get; set; }
        public bool Display { get { return Width > 0; } }

        public PdfTableBorderStyle(double Width, Color Color)
        {
            this.Width = Width;
            this.Color = Color;
        }
    }
}
