// Stand-in for PdfFileWriter's PdfTableBorder (see PdfFileWriter.csproj): the lines drawn around and between the
// cells of a PdfTable (a thin black grid unless set otherwise).
using System.Drawing;

namespace PdfFileWriter
{
    public class PdfTableBorder
    {
        internal PdfTableBorderStyle Line { get; private set; } = new PdfTableBorderStyle(0.5, Color.Black);

        public void SetAllBorders(double Width, Color Color)
        {
            Line = new PdfTableBorderStyle(Width, Color);
        }

        public void ClearAllBorders()
        {
            Line = new PdfTableBorderStyle(0, Color.Black);
        }
    }
}
