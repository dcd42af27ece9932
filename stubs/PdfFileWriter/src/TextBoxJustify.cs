// Stand-in for PdfFileWriter's TextBoxJustify (see PdfFileWriter.csproj): how each line of a TextBox sits in its width.
namespace PdfFileWriter
{
    public enum TextBoxJustify
    {
        Left,
        Center,
        Right
    }
}
