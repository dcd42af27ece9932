// Stand-in for PdfFileWriter's PaperType (see PdfFileWriter.csproj): the paper sizes 003_FI asks for.
namespace PdfFileWriter
{
    public enum PaperType
    {
        /// <summary>8.5 x 11 inches.</summary>
        Letter
    }
}
