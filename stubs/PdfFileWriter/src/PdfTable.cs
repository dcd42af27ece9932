// Stand-in for PdfFileWriter's PdfTable (see PdfFileWriter.csproj): draws rows of cells down TableArea, page after
// page. The header row (when any header cell has a value) is drawn at the start, and on each new page when
// HeaderOnEachPage. A row that does not fit above TableArea's bottom, or one drawn with NewPage, starts a new page
// of the same size; TableEndEvent and TableStartEvent are raised around each page's part of the table.
using System;
using System.Drawing;

namespace PdfFileWriter
{
    public class PdfTable
    {
        public PdfDocument Document { get; private set; }
        public PdfPage Page { get; private set; }
        public PdfContents Contents { get; private set; }
        public PdfRectangle TableArea { get; set; }
        public PdfTableBorder Borders { get; } = new PdfTableBorder();
        public bool HeaderOnEachPage { get; set; }
        public double MinRowHeight { get; set; }
        public PdfTableStyle DefaultCellStyle { get; private set; }
        public PdfTableStyle DefaultHeaderStyle { get; private set; }
        /// <summary>A new copy of DefaultCellStyle.</summary>
        public PdfTableStyle CellStyle { get { return new PdfTableStyle(DefaultCellStyle); } }
        /// <summary>A new copy of DefaultHeaderStyle.</summary>
        public PdfTableStyle HeaderStyle { get { return new PdfTableStyle(DefaultHeaderStyle); } }
        public PdfTableCell[] Header { get; private set; }
        public PdfTableCell[] Cell { get; private set; }
        public event PdfTableStart TableStartEvent;
        public event PdfTableEnd TableEndEvent;
        public event PdfTableCustomDrawCell CustomDrawCellEvent;

        private double[] ColumnWidth;
        private bool Started;
        private double RowTop;
        private int RowsOnPage;

        public PdfTable(PdfPage Page, PdfContents Contents, PdfFont Font = null, double FontSize = 9.0)
        {
            Document = Page.Document;
            this.Page = Page;
            this.Contents = Contents;
            DefaultCellStyle = new PdfTableStyle(Font, FontSize);
            DefaultHeaderStyle = new PdfTableStyle(Font, FontSize) { Alignment = ContentAlignment.MiddleCenter };
            TableArea = new PdfRectangle(72, 72, Document.PageWidth - 72, Document.PageHeight - 72);
        }

        /// <summary>Sets the columns; their widths are scaled together to fill TableArea's width.</summary>
        public void SetColumnWidth(params double[] ColumnWidth)
        {
            double total = 0;
            foreach (double w in ColumnWidth)
            {
                total += w;
            }
            this.ColumnWidth = new double[ColumnWidth.Length];
            Header = new PdfTableCell[ColumnWidth.Length];
            Cell = new PdfTableCell[ColumnWidth.Length];
            for (int i = 0; i < ColumnWidth.Length; i++)
            {
                this.ColumnWidth[i] = total > 0 ? ColumnWidth[i] * TableArea.Width / total : 0;
                Header[i] = new PdfTableCell(this, i, DefaultHeaderStyle);
                Cell[i] = new PdfTableCell(this, i, DefaultCellStyle);
            }
        }

        public void DrawRow(bool NewPage = false)
        {
            if (ColumnWidth == null)
            {
                throw new InvalidOperationException("SetColumnWidth must be called before DrawRow.");
            }
            if (!Started)
            {
                StartPage(true);
            }
            double height = RowHeight(Cell);
            if (RowsOnPage > 0 && (NewPage || RowTop - height < TableArea.Bottom))
            {
                TableEndEvent?.Invoke(this, RowTop);
                Page = new PdfPage(Document);
                Contents = new PdfContents(Page);
                StartPage(HeaderOnEachPage);
            }
            DrawCells(Cell, height);
            RowsOnPage++;
        }

        public void Close()
        {
            if (!Started)
            {
                StartPage(true);
            }
            TableEndEvent?.Invoke(this, RowTop);
        }

        private void StartPage(bool WithHeader)
        {
            Started = true;
            RowTop = TableArea.Top;
            RowsOnPage = 0;
            TableStartEvent?.Invoke(this, RowTop);
            if (WithHeader && Array.Exists(Header, h => h.Value != null))
            {
                DrawCells(Header, RowHeight(Header));
            }
        }

        private double RowHeight(PdfTableCell[] Cells)
        {
            double height = MinRowHeight;
            foreach (PdfTableCell cell in Cells)
            {
                double content = 0;
                TextBox box = CellText(cell, ColumnWidth[cell.Index] - 2 * cell.Style.MarginHor);
                if (box != null)
                {
                    foreach (TextBoxLine line in box.Lines)
                    {
                        content += line.LineSpacing;
                    }
                }
                height = Math.Max(height, Math.Max(cell.Style.MinHeight, content + 2 * cell.Style.MarginVer));
            }
            return height;
        }

        private TextBox CellText(PdfTableCell Cell, double ClientWidth)
        {
            // Every Value is drawn as its ToString text in this stub, so an image or TextBox value
            // prints its type name. PdfFileWriter draws such values as images or text boxes inside
            // the cell.
            string text = Cell.Value == null ? null : Cell.Value.ToString();
            if (string.IsNullOrEmpty(text) || ClientWidth <= 0)
            {
                return null;
            }
            PdfTableStyle style = Cell.Style;
            var box = new TextBox(style.MultiLineText ? ClientWidth : double.MaxValue);
            box.AddText(style.Font ?? DefaultCellStyle.Font, style.FontSize, DrawStyle.Normal, style.ForegroundColor,
                style.MultiLineText ? text : text.Replace("\r", "").Replace('\n', ' '));
            return box;
        }

        private void DrawCells(PdfTableCell[] Cells, double Height)
        {
            double left = TableArea.Left;
            foreach (PdfTableCell cell in Cells)
            {
                cell.FrameLeft = left;
                cell.FrameWidth = ColumnWidth[cell.Index];
                cell.FrameTop = RowTop;
                cell.FrameBottom = RowTop - Height;
                left += cell.FrameWidth;
                PdfTableStyle style = cell.Style;
                if (style.BackgroundColor.A != 0 && cell.FrameWidth > 0)
                {
                    Contents.FillRectangle(style.BackgroundColor, cell.FrameLeft, cell.FrameBottom, cell.FrameWidth, Height);
                }
                bool drawn = style.RaiseCustomDrawCellEvent && CustomDrawCellEvent != null && CustomDrawCellEvent(this, cell);
                TextBox box = drawn ? null : CellText(cell, cell.ClientRight - cell.ClientLeft);
                if (box != null)
                {
                    DrawCellText(cell, box);
                }
                if (cell.FrameWidth > 0)
                {
                    // Each cell gets a full rectangle in the one Borders.Line style, so
                    // neighbouring cells draw their shared edges twice. PdfFileWriter keeps
                    // separate styles for the top, bottom, header and column lines.
                    Contents.DrawRectangle(Borders.Line, cell.FrameLeft, cell.FrameBottom, cell.FrameWidth, Height);
                }
            }
            RowTop -= Height;
        }

        private void DrawCellText(PdfTableCell Cell, TextBox Box)
        {
            PdfTableStyle style = Cell.Style;
            string align = style.Alignment.ToString();
            double textHeight = 0;
            foreach (TextBoxLine line in Box.Lines)
            {
                textHeight += line.LineSpacing;
            }
            double clientHeight = Cell.ClientTop - Cell.ClientBottom;
            double top = Cell.ClientTop;
            if (align.StartsWith("Middle"))
            {
                top -= (clientHeight - textHeight) / 2;
            }
            else if (align.StartsWith("Bottom"))
            {
                top = Cell.ClientBottom + textHeight;
            }
            TextBoxJustify justify = style.MultiLineText ? style.TextBoxTextJustify
                : align.EndsWith("Center") ? TextBoxJustify.Center : align.EndsWith("Right") ? TextBoxJustify.Right : TextBoxJustify.Left;
            double clientWidth = Cell.ClientRight - Cell.ClientLeft;
            foreach (TextBoxLine line in Box.Lines)
            {
                double x = Cell.ClientLeft;
                if (justify == TextBoxJustify.Center)
                {
                    x += (clientWidth - line.Width) / 2;
                }
                else if (justify == TextBoxJustify.Right)
                {
                    x += clientWidth - line.Width;
                }
                Contents.DrawLine(line, x, top - line.Ascent);
                top -= line.LineSpacing;
            }
        }
    }
}
