// Stand-in for PdfFileWriter's PdfTableEnd (see PdfFileWriter.csproj): raised as the table ends on a page, with the
// bottom of its last row there.
namespace PdfFileWriter
{
    public delegate void PdfTableEnd(PdfTable Table, double TableEndPos);
}
