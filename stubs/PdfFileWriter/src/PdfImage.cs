// Stand-in for PdfFileWriter's PdfImage (see PdfFileWriter.csproj): a System.Drawing image handed to PDFsharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    public class PdfImage
    {
        internal XImage Image { get; private set; }

        public PdfImage(PdfDocument Document, Image Image, PdfImageControl ImageControl = null)
        {
            var ms = new MemoryStream();
            Image.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            this.Image = XImage.FromStream(ms);
        }

        /// <summary>
        /// The largest rectangle of the image's proportions inside a Width by Height box, placed in the box as
        /// Alignment says; the box's bottom left is (0, 0).
        /// </summary>
        public PdfRectangle ImageSizePosition(double Width, double Height, ContentAlignment Alignment)
        {
            double scale = Math.Min(Width / Image.PixelWidth, Height / Image.PixelHeight);
            double w = Image.PixelWidth * scale;
            double h = Image.PixelHeight * scale;
            double left = 0;
            double bottom = 0;
            if (Alignment == ContentAlignment.TopCenter || Alignment == ContentAlignment.MiddleCenter || Alignment == ContentAlignment.BottomCenter)
            {
                left = (Width - w) / 2;
            }
            else if (Alignment == ContentAlignment.TopRight || Alignment == ContentAlignment.MiddleRight || Alignment == ContentAlignment.BottomRight)
            {
                left = Width - w;
            }
            if (Alignment == ContentAlignment.TopLeft || Alignment == ContentAlignment.TopCenter || Alignment == ContentAlignment.TopRight)
            {
                bottom = Height - h;
            }
            else if (Alignment == ContentAlignment.MiddleLeft || Alignment == ContentAlignment.MiddleCenter || Alignment == ContentAlignment.MiddleRight)
            {
                bottom = (Height - h) / 2;
            }
            return new PdfRectangle(left, bottom, left + w, bottom + h);
        }
    }
}
