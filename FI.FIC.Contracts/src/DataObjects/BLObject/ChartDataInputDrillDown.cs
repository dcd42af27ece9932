/*
 * Bundles one drill-down request: the user, the chosen X and Z hierarchy parameters, the source
 * chart's state and the drill-down to follow. Unlike most types here, it has no
 * FICDataTransferObject base.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartDataInputDrillDown
    {
        public string UserIID { get; set; }
        public Chart.HierarchyParameter SelectedX { get; set; }
        public Chart.HierarchyParameter SelectedZ { get; set; }
        public DrillDownParameter OriginalChartData { get; set; }
        public ChartDrillDown DrillDown { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
