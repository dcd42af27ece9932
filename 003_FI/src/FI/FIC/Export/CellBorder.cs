/*
 * Groups the five Open XML border elements, left, right, top, bottom and diagonal, that outline
 * one cell.
 */
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Export
{
    public class CellBorder
    {
        public LeftBorder LeftBorder { get; set; }
        public RightBorder RightBorder { get; set; }
        public TopBorder TopBorder { get; set; }
        public BottomBorder BottomBorder { get; set; }
        public DiagonalBorder DialogalBorder { get; set; }
    }
}
