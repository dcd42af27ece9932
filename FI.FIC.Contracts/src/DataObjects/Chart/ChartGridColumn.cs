using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A column of a grid chart result.
    /// </summary>
    [Serializable]
    public class ChartGridColumn
    {
        public string IID { get; set; }
        public string Caption { get; set; }
        public string KeyCaption { get; set; }
        public string FieldName { get; set; }
        public string ExpressionFieldName { get; set; }
        public ChartXYZFlag Type { get; set; }
        public ColumnHorizontalAlignment Alignment { get; set; }
        public DBDataType DBDataType { get; set; }
        public string Format { get; set; }
        public string UseTimeZone { get; set; }
        public bool Visible { get; set; }
        public decimal Width { get; set; }
        public int CanFilter { get; set; }
        public string ZValue { get; set; }
        public int ClockFormat { get; set; }
        public string ColumnBackColor { get; set; }
        public int IsURL { get; set; }
        public string HyperlinkDisplayText { get; set; }
        public bool TotalColumn { get; set; }
        public int Sort { get; set; }
        public int OrderIndex { get; set; }
    }
}
