// Stand-in for PdfFileWriter's PdfPage (see PdfFileWriter.csproj): adds a page of the document's size.
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    public class PdfPage
    {
        internal PdfDocument Document { get; private set; }
        internal PdfSharp.Pdf.PdfPage Page { get; private set; }

        public PdfPage(PdfDocument Document)
        {
            this.Document = Document;
            Page = Document.Pdf.AddPage();
            Page.Width = XUnit.FromPoint(Document.PageWidth);
            Page.Height = XUnit.FromPoint(Document.PageHeight);
        }
    }
}
