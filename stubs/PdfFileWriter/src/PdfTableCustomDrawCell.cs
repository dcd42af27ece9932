// Stand-in for PdfFileWriter's PdfTableCustomDrawCell (see PdfFileWriter.csproj): raised for a cell whose style asks
// for it, once its frame is placed and its background drawn; returning true means the handler drew the value.
namespace PdfFileWriter
{
    public delegate bool PdfTableCustomDrawCell(PdfTable Table, PdfTableCell Cell);
}
