// Stand-in for PdfFileWriter's PdfTableStart (see PdfFileWriter.csproj): raised as the table starts on a page,
// with the top of its area there.
namespace PdfFileWriter
{
    public delegate void PdfTableStart(PdfTable Table, double TableStartPos);
}
