using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A column of a free chart result.
    /// </summary>
    [Serializable]
    public class FreeChartColumn
    {
        public string IID { get; set; }
        public string ChartIID { get; set; }
        public string BackColor { get; set; }
        public string Border { get; set; }
        public string BorderColor { get; set; }
        public string FontColor { get; set; }
        public string Format { get; set; }
        public int ColumnWidth { get; set; }
        public HAlignment HAlign { get; set; }
        public VAlignment VAlign { get; set; }
        public int Indent { get; set; }
        public int Bold { get; set; }
        public int Italic { get; set; }
        public int UnderLine { get; set; }
        public int FontSize { get; set; }
        public string LinkPath { get; set; }
        public int OrderIndex { get; set; }
        public int Visible { get; set; }
    }
}
