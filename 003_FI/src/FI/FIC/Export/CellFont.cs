/*
 * Groups a cell's font settings: name, size, bold flag and foreground color as a string.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Export
{
    public class CellFont
    {
        public string FontName { get; set; }
        public DoubleValue FontSize { get; set; }
        public BooleanValue IsBold { get; set; }
        public string ForeColor { get; set; }
    }
}
