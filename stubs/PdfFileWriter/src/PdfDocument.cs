// Stand-in for PdfFileWriter's PdfDocument (see PdfFileWriter.csproj): a PDFsharp document whose pages all have the
// size given here; CreateFile writes it to the stream given here.
using System;
using System.Collections.Generic;
using System.IO;

namespace PdfFileWriter
{
    public class PdfDocument : IDisposable
    {
        internal PdfSharp.Pdf.PdfDocument Pdf { get; private set; }
        internal double PageWidth { get; private set; }
        internal double PageHeight { get; private set; }
        internal List<PdfContents> OpenContents { get; } = new List<PdfContents>();
        private readonly Stream Output;

        /// <summary>
        /// Width and Height are kept as points whatever UnitOfMeasure says. The stub ignores
        /// UnitOfMeasure, while PdfFileWriter reads them in that unit and scales every later
        /// position by it.
        /// </summary>
        public PdfDocument(double Width, double Height, UnitOfMeasure UnitOfMeasure, Stream Stream)
        {
            SystemFontResolver.Install();
            Pdf = new PdfSharp.Pdf.PdfDocument();
            PageWidth = Width;
            PageHeight = Height;
            Output = Stream;
        }

        public PdfDocument(PaperType PaperType, bool Landscape, UnitOfMeasure UnitOfMeasure, Stream Stream)
            : this(Landscape ? 792 : 612, Landscape ? 612 : 792, UnitOfMeasure, Stream)
        {
        }

        public void CreateFile()
        {
            CloseContents();
            if (Pdf.PageCount == 0)
            {
                new PdfPage(this);
            }
            Pdf.Save(Output, false);
            Output.Flush();
        }

        public void Dispose()
        {
            if (Pdf != null)
            {
                CloseContents();
                Pdf.Dispose();
                Pdf = null;
            }
        }

        private void CloseContents()
        {
            foreach (PdfContents contents in OpenContents)
            {
                contents.Close();
            }
            OpenContents.Clear();
        }
    }
}
