// Stand-in for PdfFileWriter's PdfImageControl (see PdfFileWriter.csproj). The image is handed to PDFsharp
// losslessly (PNG), so the JPEG quality and resampling these ask for are kept but change nothing.
namespace PdfFileWriter
{
    public class PdfImageControl
    {
        public double Resolution { get; set; }
        public int ImageQuality { get; set; } = -1;
    }
}
