/*
 * Arguments for loading one chart pivot's data: the chart, the drill-down and whether this chart
 * was reached by drilling down. They also include the pivot's caption, IID and data table IID,
 * search conditions, the user and the source chart's DrillDownParameter.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class LoadChartPivotDataArgument
    {
        public BaseChartStructure BaseItem { get; set; }
        public ChartDrillDown DrillDown { get; set; }
        public bool IsDrilldownChart { get; set; }
        public string PivotCaption { get; set; }
        public string PivotIID { get; set; }
        public string PivotDataTableIID { get; set; }
        public List<SearchValues> SearchCondition { get; set; }
        public string UserIID { get; set; }
        public DrillDownParameter OriginalChartData { get; set; }
    }
}
