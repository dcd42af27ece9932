/*
 * Cell value and styling for chart export; it implements IOpenXmlExcelStyleAndData and adds a
 * merged-cell position string.
 */
namespace FI.FIC.Export
{
    internal class ChartFormatedData : IOpenXmlExcelStyleAndData
    {
        public ChartFormatedData()
        {
            // Each new instance starts with FormatType set to CellFormatType.CSharp, and callers
            // may change it afterwards.
            FormatType = CellFormatType.CSharp;
        }

        public CellAlignment CAlignment { get; set; }
        public CellBorder CBorder { get; set; }
        public CellFill CFill { get; set; }
        public CellFont CFont { get; set; }
        public CellDataType DataType { get; set; }
        public string FormatCode { get; set; }
        public CellFormatType FormatType { get; set; }
        public object Value { get; set; }


        public string MergedCellsPosition { get; set; }

    }
}
