// Stand-in for PdfFileWriter's UnitOfMeasure (see PdfFileWriter.csproj): 003_FI measures in points only.
namespace PdfFileWriter
{
    public enum UnitOfMeasure
    {
        Point
    }
}
