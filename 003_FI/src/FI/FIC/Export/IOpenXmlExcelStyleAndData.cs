/*
 * Describes one cell's value together with its data type, format, font, border, alignment, fill
 * and merge position.
 */
namespace FI.FIC.Export
{
    public interface IOpenXmlExcelStyleAndData
    {
        /// <summary>
        /// Value is typed as object, so its kind is carried separately in DataType.
        /// </summary>
        object Value { get; set; }
        CellDataType DataType { get; set; }
        CellFont CFont { get; set; }
        CellFormatType FormatType { get; set; }
        string FormatCode { get; set; }
        CellBorder CBorder { get; set; }
        CellAlignment CAlignment { get; set; }
        CellFill CFill { get; set; }
        string MergedCellsPosition { get; set; }
    }
}
