// Stand-in for PdfFileWriter's PdfTableStyle (see PdfFileWriter.csproj): how a PdfTable cell is drawn.
using System.Drawing;

namespace PdfFileWriter
{
    public class PdfTableStyle
    {
        public PdfFont Font { get; set; }
        public double FontSize { get; set; }
        public double MinHeight { get; set; }
        /// <summary>Where the value sits in the cell; with MultiLineText its lines follow TextBoxTextJustify.</summary>
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleLeft;
        /// <summary>Whether a text value is broken into lines at the cell's width.</summary>
        public bool MultiLineText { get; set; }
        public TextBoxJustify TextBoxTextJustify { get; set; } = TextBoxJustify.Left;
        public Color BackgroundColor { get; set; } = Color.Empty;
        public Color ForegroundColor { get; set; } = Color.Black;
        /// <summary>Whether the table's CustomDrawCellEvent is raised for a cell of this style.</summary>
        public bool RaiseCustomDrawCellEvent { get; set; }
        /// <summary>Space between the cell's frame and its client area: left and right, top and bottom.</summary>
        internal double MarginHor { get; set; } = 3;
        internal double MarginVer { get; set; } = 2;

        public PdfTableStyle(PdfFont Font = null, double FontSize = 9.0)
        {
            this.Font = Font;
            this.FontSize = FontSize;
        }

        public PdfTableStyle(PdfTableStyle Other)
        {
            Font = Other.Font;
            FontSize = Other.FontSize;
            MinHeight = Other.MinHeight;
            Alignment = Other.Alignment;
            MultiLineText = Other.MultiLineText;
            TextBoxTextJustify = Other.TextBoxTextJustify;
            BackgroundColor = Other.BackgroundColor;
            ForegroundColor = Other.ForegroundColor;
            RaiseCustomDrawCellEvent = Other.RaiseCustomDrawCellEvent;
            MarginHor = Other.MarginHor;
            MarginVer = Other.MarginVer;
        }
    }
}
