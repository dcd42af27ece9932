/*
 * Captures a chart's state at a drill-down: the chart, its X, Z and Y values, the selected ones,
 * pivot values, the drilled cell and alert message references.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DrillDownParameter
    {
        public BaseChartStructure ChartItem { get; set; }
        public Dictionary<string, string> XValues { get; set; }
        public Dictionary<string, string> ZValues { get; set; }
        public string SelectedXValue { get; set; }
        public string SelectedZValue { get; set; }
        public Dictionary<string, string> YSValues { get; set; }
        public List<PivotValue> PivotValues { get; set; }
        /// <summary>
        /// A second list of the same type as PivotValues; the two are independent properties.
        /// </summary>
        public List<PivotValue> CopyPivotValues { get; set; }
        public string SelectedY { get; set; }
        public string DrilldownCellIID { get; set; }
        /// <summary>
        /// An int rather than a bool.
        /// </summary>
        public int IsAlert { get; set; }
        public string MessageID { get; set; }
        public string MessagePoolIID { get; set; }
    }
}
