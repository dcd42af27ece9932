// Stand-in for PdfFileWriter's DrawStyle (see PdfFileWriter.csproj): the text decorations 003_FI uses.
namespace PdfFileWriter
{
    public enum DrawStyle
    {
        Normal
    }
}
