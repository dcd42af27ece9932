using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Export
{
    
    /// <summary>
    /// One cell's value and all of its style parts, expressed with Open XML value types; unset
    /// members stay null.
    /// </summary>
    internal class CExcelCellData
    {
        /// <summary>
        /// 单元格值
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 单元格值类型
        /// </summary>
        public EnumValue<CellValues> DataType { get; set; }
        /// <summary>
        /// 单元格字体格式
        /// </summary>
        public CellFont CFont { get; set; }
        /// <summary>
        /// 单元格格式id
        /// </summary>
        public UInt32Value NumberFormatId { get; set; }
        /// <summary>
        /// 是否应用单元格格式代码
        /// </summary>
        public BooleanValue ApplyNumberFormat { get; set; }
        /// <summary>
        /// 单元格格式代码
        /// </summary>
        public StringValue FormatCode { get; set; }
        /// <summary>
        /// 单元格边线
        /// </summary>
        public CellBorder CBorder { get; set; }
        /// <summary>
        /// 对齐方式
        /// </summary>
        public CellAlignment CAlignment { get; set; }
        /// <summary>
        /// 单元格底图颜色填充
        /// </summary>
        public CellFill CFill { get; set; }
    }
}
