using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A row of a free chart result with its cells.
    /// </summary>
    [Serializable]
    public class FreeChartRow
    {
        public string IID { get; set; }
        public string ChartIID { get; set; }
        public string BackColor { get; set; }
        public string Border { get; set; }
        public string BorderColor { get; set; }
        public string FontColor { get; set; }
        public string Format { get; set; }
        public int RowHeight { get; set; }
        public HAlignment HAlign { get; set; }
        public VAlignment VAlign { get; set; }
        public int Indent { get; set; }
        public int Bold { get; set; }
        public int Italic { get; set; }
        public int UnderLine { get; set; }
        public int FontSize { get; set; }
        public int OrderIndex { get; set; }
        public int Visible { get; set; }
        public FreeChartCell[] FCells { get; set; }
    }
}
