/*
 * Carries a sheet ready for export: a matrix of IOpenXmlExcelStyleAndData cells, plus column
 * widths and row heights keyed by row index.
 */
using System.Collections.Generic;

namespace FI.FIC.Export
{
    public class COpenXmlExcelSheet
    {
        /// <summary>
        /// Unlike the width and height collections, this has a setter and no initializer, so it
        /// stays null until assigned.
        /// </summary>
        public List<List<IOpenXmlExcelStyleAndData>> DataMatrix { get; set; }
        private List<double> _WidthList = new List<double>();
        /// <summary>
        /// 活动列宽度集合
        /// </summary>
        public List<double> WidthList
        {
            get { return _WidthList; }
        }
        private Dictionary<int, double> _RowHeightList = new Dictionary<int, double>();
        /// <summary>
        /// 行高集合
        /// </summary>
        public Dictionary<int, double> RowHeightList
        {
            get { return _RowHeightList; }
        }
    }
}
