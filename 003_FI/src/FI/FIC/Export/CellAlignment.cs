/*
 * Wraps an Open XML Alignment element so it can be carried per cell.
 */
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Export
{
    public class CellAlignment
    {
        public Alignment Align { get; set; }
    }
}
