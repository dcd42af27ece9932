/*
 * Holds a cell's background fill color as a string.
 */
namespace FI.FIC.Export
{
    public class CellFill
    {
        public string FillColor { get; set; }
    }
}
