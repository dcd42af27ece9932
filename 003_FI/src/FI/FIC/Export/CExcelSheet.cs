/*
 * Holds one worksheet's content as plain collections that callers fill in place: a row-by-row
 * matrix of CExcelCellData, a list of shared strings, merge-cell references, column widths in list
 * order and row heights keyed by row index.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;

namespace FI.FIC.Export
{
    internal class CExcelSheet
    {

        /// <summary>
        /// Created with the sheet and exposed only through a getter, so it is never null and can't
        /// be replaced, only filled.
        /// </summary>
        private List<List<CExcelCellData>> _DataMatrix = new List<List<CExcelCellData>>();
        /// <summary>
        /// sheet值数据
        /// </summary>
        public List<List<CExcelCellData>> DataMatrix
        {
            get { return _DataMatrix; }
        }

        /// <summary>
        /// Described as deduplicated, but nothing here enforces uniqueness, so whoever adds strings
        /// must check first.
        /// </summary>
        private List<string> _SharedStrings = new List<string>();
        /// <summary>
        /// 共享字符（去重之后）
        /// </summary>
        public List<string> SharedStrings
        {
            get { return _SharedStrings; }
        }

        private List<string> _MergeCellReferenceList = new List<string>();
        /// <summary>
        /// 合并单元格引用信息
        /// </summary>
        public List<string> MergeCellReferenceList
        {
            get { return _MergeCellReferenceList; }
        }

        private List<DoubleValue> _WidthList = new List<DoubleValue>();
        /// <summary>
        /// 活动列宽度集合
        /// </summary>
        public List<DoubleValue> WidthList
        {
            get { return _WidthList; }
        }
        private Dictionary<int, DoubleValue> _RowHeightList = new Dictionary<int, DoubleValue>();
        /// <summary>
        /// 行高集合
        /// </summary>
        public Dictionary<int, DoubleValue> RowHeightList
        {
            get { return _RowHeightList; }
        }
    }
}
