// Stand-in for PdfFileWriter's PdfTableCell (see PdfFileWriter.csproj): one cell of a PdfTable's header or row.
// The frame and client positions are those of the row last drawn.
namespace PdfFileWriter
{
    public class PdfTableCell
    {
        public PdfTable Parent { get; private set; }
        public int Index { get; private set; }
        public object Value { get; set; }
        public PdfTableStyle Style { get; set; }
        public double FrameLeft { get; internal set; }
        public double FrameWidth { get; internal set; }
        public double FrameTop { get; internal set; }
        public double FrameBottom { get; internal set; }
        public double ClientLeft { get { return FrameLeft + Style.MarginHor; } }
        public double ClientRight { get { return FrameLeft + FrameWidth - Style.MarginHor; } }
        public double ClientTop { get { return FrameTop - Style.MarginVer; } }
        public double ClientBottom { get { return FrameBottom + Style.MarginVer; } }

        internal PdfTableCell(PdfTable Parent, int Index, PdfTableStyle Style)
        {
            this.Parent = Parent;
            this.Index = Index;
            this.Style = Style;
        }
    }
}
