using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A cell of a free chart result.
    /// </summary>
    [Serializable]
    public class FreeChartCell
    {
        public string IID { get; set; }
        public string ChartIID { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public int RowSpan { get; set; }
        public int ColSpan { get; set; }
        public FreeChartCellType CellType { get; set; }
        public FreeChartCellCalcType CellCalcType { get; set; }
        public string CellValue { get; set; }
        public string ValueType { get; set; }
        public string BackColor { get; set; }
        public string Border { get; set; }
        public string BorderColor { get; set; }
        public string FontColor { get; set; }
        public string Format { get; set; }
        public HAlignment HAlign { get; set; }
        public VAlignment VAlign { get; set; }
        public int Indent { get; set; }
        public int Bold { get; set; }
        public int Italic { get; set; }
        public int UnderLine { get; set; }
        public int FontSize { get; set; }
        public FreeChartDisplayData Data { get; set; }
    }
}
