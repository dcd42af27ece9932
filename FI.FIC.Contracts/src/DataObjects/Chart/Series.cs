using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A series of a chart result.
    /// </summary>
    [Serializable]
    public class Series
    {
        public string IID { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public ChartXYZFlag Type { get; set; }
        public FigureType ColumnOrLine { get; set; }
        public int YAxisType { get; set; }
        public bool IsTarget { get; set; }
        public bool Visible { get; set; }
        public bool MultipleColors { get; set; }
        public string Color { get; set; }
        public DisplayData[] Values { get; set; }
    }
}
