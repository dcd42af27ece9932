// Stand-in for PdfFileWriter's PdfRectangle (see PdfFileWriter.csproj): a rectangle in page units, origin at the
// bottom left of the page, Y upwards.
namespace PdfFileWriter
{
    public class PdfRectangle
    {
        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Width { get { return Right - Left; } }
        public double Height { get { return Top - Bottom; } }

        public PdfRectangle(double Left, double Bottom, double Right, double Top)
        {
            this.Left = Left;
            this.Bottom = Bottom;
            this.Right = Right;
            this.Top = Top;
        }
    }
}
